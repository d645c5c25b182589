// Stand-in for NetDimension.NanUI.Formium (web-view window) and its RequireUIThread extension: a
// Form that shows its current URL instead of rendering the page. Loading a URL raises the load
// handlers' events on the UI thread once the window handle exists; scripts and page calls go
// through PageConsole.
using System;
using System.Drawing;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.Handler;
using Chromium.Remote;
using Chromium.WebBrowser;
using NetDimension.NanUI.JSBridge;

namespace NetDimension.NanUI
{
    /// <summary>A window hosting a web page.</summary>
    public class Formium : Form
    {
        private readonly Label urlLabel = new Label { Dock = DockStyle.Top, AutoEllipsis = true, BackColor = Color.Transparent };
        private readonly object loadLock = new object();
        private string url;
        private string pendingUrl;

        /// <summary>A window with no page yet.</summary>
        public Formium()
        {
            Chromium = new BrowserCore(this);
            Context = new CfrV8Context(this);
            Controls.Add(urlLabel);
            PageConsole.Open(this);
        }

        /// <summary>A window that loads url once its handle exists; the stand-in always shows the page, so isEnabledNanUI (true at every call) changes nothing.</summary>
        public Formium(string url, bool isEnabledNanUI) : this()
        {
            LoadUrl(url);
        }

        /// <summary>The browser of the window.</summary>
        public BrowserCore Chromium { get; }

        /// <summary>The page's global object, where C# functions are registered.</summary>
        public JSObject GlobalObject { get; } = new JSObject();

        /// <summary>The page's script context; page calls and posted tasks run in it.</summary>
        internal CfrV8Context Context { get; }

        /// <summary>The URL loaded last.</summary>
        internal string Url
        {
            get { lock (loadLock) { return url; } }
        }

        /// <summary>The browser's load handler.</summary>
        public CfxLoadHandler LoadHandler => Chromium.LoadHandler;

        /// <summary>The browser's keyboard handler.</summary>
        public CfxKeyboardHandler KeyboardHandler => Chromium.KeyboardHandler;

        /// <summary>The page's resource events.</summary>
        public CfxRequestHandler RequestHandler { get; } = new CfxRequestHandler();

        /// <summary>The page's context menu events.</summary>
        public CfxContextMenuHandler ContextMenuHandler { get; } = new CfxContextMenuHandler();

        /// <summary>The page's new-window events.</summary>
        public CfxLifeSpanHandler LifeSpanHandler { get; } = new CfxLifeSpanHandler();

        /// <summary>The page's drag events.</summary>
        public CfxDragHandler DragHandler { get; } = new CfxDragHandler();

        /// <summary>The image shown behind the page (the window's background image).</summary>
        public Image SplashImage
        {
            get => BackgroundImage;
            set => BackgroundImage = value;
        }

        /// <summary>How the splash image is laid out.</summary>
        public ImageLayout SplashImageLayout
        {
            get => BackgroundImageLayout;
            set => BackgroundImageLayout = value;
        }

        /// <summary>The colour behind the page.</summary>
        public Color SplashBackColor
        {
            get => BackColor;
            set => BackColor = value;
        }

        /// <summary>The width of the window's border around the page.</summary>
        public int BorderSize
        {
            get => Padding.All;
            set => Padding = new Padding(value);
        }

        /// <summary>True from a load's OnLoadStart until its OnLoadEnd.</summary>
        public bool IsLoading { get; private set; }

        /// <summary>Loads url: posted to the UI thread when the handle exists, otherwise when it is created (a later call before then replaces the URL).</summary>
        public void LoadUrl(string url)
        {
            lock (loadLock)
            {
                this.url = url;
                if (!IsHandleCreated)
                {
                    pendingUrl = url;
                    return;
                }
            }
            BeginInvoke(new Action(() => Navigate(url)));
        }

        /// <summary>Runs a script in the page: the stand-in records and prints it as js[Window] script.</summary>
        public void ExecuteJavascript(string script)
        {
            PageConsole.Print("js[" + GetType().Name + "] " + script);
        }

        /// <summary>Starts the load that waited for the handle.</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            string waiting;
            lock (loadLock)
            {
                waiting = pendingUrl;
                pendingUrl = null;
            }
            if (waiting != null)
            {
                BeginInvoke(new Action(() => Navigate(waiting)));
            }
        }

        /// <summary>One page load on the UI thread: OnLoadStart, the title (the URL's last segment), OnLoadEnd.</summary>
        private void Navigate(string target)
        {
            urlLabel.Text = target;
            IsLoading = true;
            PageConsole.Print("load[" + GetType().Name + "] " + target);
            LoadHandler.RaiseLoadStart(new CfxOnLoadStartEventArgs());
            var path = target.Split('?', '#')[0].TrimEnd('/');
            Chromium.DisplayHandler.RaiseTitleChange(new CfxOnTitleChangeEventArgs { Title = path.Substring(path.LastIndexOf('/') + 1) });
            IsLoading = false;
            LoadHandler.RaiseLoadEnd(new CfxOnLoadEndEventArgs { Browser = Chromium.Browser });
        }
    }

    /// <summary>UI-thread helpers for controls.</summary>
    public static class ControlExtensions
    {
        /// <summary>Runs action on the control's UI thread and returns when it is done.</summary>
        public static void RequireUIThread(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
