// Stand-in for the browser objects of the NanUI/ChromiumFX web view (BrowserCore, the browser and
// its host): reloading loads the window's URL again, and the developer tools list what the page
// console has printed.
using System.Windows.Forms;
using Chromium.Handler;
using NetDimension.NanUI;
using NetDimension.NanUI.Browser;

namespace Chromium.WebBrowser
{
    /// <summary>The browser of a Formium.</summary>
    public class BrowserCore
    {
        internal BrowserCore(Formium owner)
        {
            Browser = new CfxBrowser(owner);
        }

        /// <summary>Raises OnLoadStart and OnLoadEnd for each page load.</summary>
        public CfxLoadHandler LoadHandler { get; } = new CfxLoadHandler();

        /// <summary>The page's key events.</summary>
        public CfxKeyboardHandler KeyboardHandler { get; } = new CfxKeyboardHandler();

        /// <summary>Raises OnTitleChange for each page load.</summary>
        public CfxDisplayHandler DisplayHandler { get; } = new CfxDisplayHandler();

        /// <summary>The browser's host (zoom).</summary>
        public CfxBrowserHost BrowserHost { get; } = new CfxBrowserHost();

        /// <summary>The browser (reload).</summary>
        public CfxBrowser Browser { get; }

        /// <summary>Opens a window listing every line the page console has printed.</summary>
        public void ShowDevTools()
        {
            var tools = new Form { Text = "DevTools", Width = 600, Height = 400 };
            tools.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = string.Join("\r\n", PageConsole.Lines) });
            tools.Show();
        }
    }
}

namespace NetDimension.NanUI.Browser
{
    /// <summary>The browser showing a window's page.</summary>
    public class CfxBrowser
    {
        private readonly Formium owner;

        internal CfxBrowser(Formium owner)
        {
            this.owner = owner;
        }

        /// <summary>Loads the current URL again.</summary>
        public void Reload()
        {
            owner.LoadUrl(owner.Url);
        }
    }

    /// <summary>The browser's host.</summary>
    public class CfxBrowserHost
    {
        /// <summary>The page zoom (0 = 100%).</summary>
        public double ZoomLevel { get; set; }
    }
}
