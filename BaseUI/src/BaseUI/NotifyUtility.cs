/*
 * Runs the tray icon. Its tooltip shows the app name, user and account type, and its context menu
 * opens the main window, opens settings or quits. It can also blink to draw attention.
 * InitializeNotify must run once after the user is known, because GetText reads GlobalUser; a
 * second call would attach another double-click handler. TwinkleNotify marshals onto the main
 * form's thread, where a 500 ms timer drives Msgtimer_Tick, which swaps between the normal and
 * blank icons. All state lives in static fields.
 */
using BaseControl;
using BaseData;
using evtafen.Properties;
using NetDimension.NanUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BaseUI
{
    public class NotifyUtility
    {
        /// <summary>
        /// Created when the class loads and reused for the life of the process.
        /// </summary>
        static NotifyIcon notify = new NotifyIcon();
        static System.Windows.Forms.Timer msgtimer = null;
        /// <summary>
        /// True while the blank icon is showing; Msgtimer_Tick reads and flips it on every tick.
        /// </summary>
        static bool isVisibleIcon = false;
        public static void InitializeNotify()
        {
            notify.Icon = evtafen.Properties.Resources.evtafen;
            notify.Text = GetText();
            notify.Visible = true;
            ContextMenu();
        }
        /// <summary>
        /// 获取提示内容
        /// </summary>
        static string GetText()
        {
            string str = AppUtility.GetSoftName() + Environment.NewLine + "用户：" + GlobalUser.UserInfo.ViewName + Environment.NewLine + "账户：";
            str += GlobalUser.IsCompUser ? "企业账户" : "个人账户";
            return str;
        }
        /// <summary>
        /// 是否需要图标动态一闪出现
        /// </summary>
        public static void TwinkleNotify(bool isTwinkle)
        {
            SingleForm.MainFrom.Invoke(new Action(() =>
            {
                // Blinking needs both the user setting and the caller's request; in every other
                // case the timer stops and the normal icon is restored, so the icon always ends up
                // visible.
                if (GlobalUser.userConfig.Twinkle && isTwinkle)
                {
                    // The timer is created lazily and its handler is attached once, so repeated
                    // calls do not stack handlers.
                    if (msgtimer == null)
                    {
                        msgtimer = new System.Windows.Forms.Timer();
                        msgtimer.Interval = 500;
                        msgtimer.Tick += Msgtimer_Tick;
                    }
                    // Start only runs when the timer is stopped, so repeated requests do not reset
                    // the blink cycle.
                    if (!msgtimer.Enabled)
                        msgtimer.Start();
                }
                else
                {
                    if (msgtimer != null)
                    {
                        msgtimer.Stop();
                        notify.Icon = Resources.evtafen;
                    }
                }
            }));
        }

        private static void Msgtimer_Tick(object sender, EventArgs e)
        {
            if (isVisibleIcon)
            {
                notify.Icon = Resources.evtafen;
                isVisibleIcon = false;
            }
            else
            {
                notify.Icon = Resources._null;
                isVisibleIcon = true;
            }
        }

        private static void ContextMenu()
        {
            int Width = 130;
            int Height = 30;
            List<MenuModel> data = new List<MenuModel>();
            data.Add(new MenuModel { Name = "打开主界面", _menuType = MenuType.Main });
            data.Add(new MenuModel { Name = "设置", _menuType = MenuType.Set });
            data.Add(new MenuModel { IsSplit = true });
            data.Add(new MenuModel { Name = "退出程序", _menuType = MenuType.Quit });

            // The menu has a fixed size with AutoSize off; its 98-pixel height holds the three
            // 30-pixel items and the 5-pixel separator.
            ContextMenuStrip contMenu = new ContextMenuStrip { AutoSize = false, RenderMode = ToolStripRenderMode.Professional, Renderer = new ToolStripMenuItemColors { SelectedItemBrush = Color.FromArgb(226, 226, 226) }, BackColor = Color.White, TabStop = false, Height = 98, Width = Width, Font = new Font(new FontFamily("Microsoft Yahei"), 12f, FontStyle.Regular, GraphicsUnit.Pixel, 134) };
            foreach (var item in data)
            {
                if (!item.IsSplit)
                {
                    // Tag stores the MenuType that MenuItemClick reads back.
                    ToolStripMenuItem menu = new ToolStripMenuItem(item.Name, null, new EventHandler(MenuItemClick)) { Tag = item._menuType, Height = Height, Alignment = ToolStripItemAlignment.Left, AutoSize = false, Width = Width };
                    contMenu.Items.Add(menu);
                }
                else
                {
                    ToolStripSeparator ts = new ToolStripSeparator { BackColor = System.Drawing.Color.White, AutoSize = false, Width = Width, Height = 5 };
                    contMenu.Items.Add(ts);
                }
            }
            // Double-clicking the icon does the same as the first menu item.
            notify.DoubleClick += (s, e) =>
            {
                SingleForm.ShowMainFrm();
            };
            notify.ContextMenuStrip = contMenu;

        }
        /// <summary>
        /// 菜单类型
        /// </summary>
        enum MenuType
        {
            Main = 0,
            Quit = 1,
            Set = 2,
        }
        class MenuModel
        {
            public string Name { get; set; }
            public MenuType _menuType { get; set; }
            public bool IsSplit { get; set; }
        }
        private static void MenuItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            // The Tag goes through its string name and Enum.Parse, e.g. "Set" becomes
            // MenuType.Set.
            MenuType type = (MenuType)Enum.Parse(typeof(MenuType), item.Tag.ToString());

            switch (type)
            {
                case MenuType.Main:
                    SingleForm.ShowMainFrm();
                    break;
                case MenuType.Set:
                    {
                        ((BaseNanUI)SingleForm.MainFrom).ExecuteJavascript("onOpenGlobalSet()");
                        break;
                    }
                case MenuType.Quit:
                    {
                        GlobalDelegate.Instance.ExitSys(true);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 隐藏通知栏
        /// </summary>
        public static void Hide()
        {
            // Only hides the icon; a blink timer that was started keeps running.
            notify.Visible = false;
        }
    }
}
