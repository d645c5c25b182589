// Stand-in for the ChromiumFX (Chromium, Chromium.Event) types the program names: browser
// settings, command line, extensions, the handlers' event data, and the Win32 message names of
// NetDimension.Windows.Imports.
using System;
using System.Collections.Generic;
using NetDimension.NanUI.Browser;

namespace Chromium
{
    /// <summary>Attributes of a property set on a page object.</summary>
    [Flags]
    public enum CfxV8PropertyAttribute
    {
        ReadOnly = 1
    }

    /// <summary>How much the browser logs.</summary>
    public enum CfxLogSeverity
    {
        Disable = 99
    }

    /// <summary>Browser settings handed to Bootstrap.BeforeCefInitialize.</summary>
    public class CfxSettings
    {
        /// <summary>The languages the browser asks pages for.</summary>
        public string AcceptLanguageList { get; set; }

        /// <summary>How much the browser logs.</summary>
        public CfxLogSeverity LogSeverity { get; set; }
    }

    /// <summary>The browser's command line handed to Bootstrap.BeforeCefCommandLineProcessing.</summary>
    public class CfxCommandLine
    {
        internal List<string> Switches { get; } = new List<string>();

        /// <summary>Adds --name.</summary>
        public void AppendSwitch(string name) => Switches.Add("--" + name.TrimStart('-'));

        /// <summary>Adds --name=value.</summary>
        public void AppendSwitchWithValue(string name, string value) => Switches.Add("--" + name.TrimStart('-') + "=" + value);
    }

    /// <summary>A JavaScript extension registered with ChromiumWebBrowser.RegisterExtension.</summary>
    public class Extension
    {
        /// <summary>The extension name with the script javascriptCode.</summary>
        public Extension(string name, string javascriptCode)
        {
            Name = name;
            JavascriptCode = javascriptCode;
        }

        internal string Name { get; }

        internal string JavascriptCode { get; }
    }

    /// <summary>A key press.</summary>
    public class CfxKeyEvent
    {
        /// <summary>The Windows virtual-key code.</summary>
        public int WindowsKeyCode { get; internal set; }
    }

    /// <summary>What is being dragged onto the page.</summary>
    public class CfxDragData
    {
        internal List<string> FileNames { get; } = new List<string>();

        /// <summary>True when files are dragged.</summary>
        public bool IsFile => FileNames.Count > 0;

        /// <summary>Adds the dragged file paths to names; false when no files are dragged.</summary>
        public bool GetFileNames(List<string> names)
        {
            names.AddRange(FileNames);
            return IsFile;
        }
    }

    /// <summary>The items of a context menu.</summary>
    public class CfxMenuModel
    {
        internal List<string> Items { get; } = new List<string>();

        /// <summary>Removes every item, so no menu shows.</summary>
        public void Clear() => Items.Clear();
    }

    /// <summary>A frame of the page.</summary>
    public class CfxFrame
    {
        /// <summary>True for the page's main frame, false for an iframe.</summary>
        public bool IsMain { get; internal set; }
    }
}

namespace Chromium.Event
{
    /// <summary>The handler of LoadHandler.OnLoadEnd.</summary>
    public delegate void CfxOnLoadEndEventHandler(object sender, CfxOnLoadEndEventArgs e);

    /// <summary>The handler of KeyboardHandler.OnKeyEvent.</summary>
    public delegate void CfxOnKeyEventEventHandler(object sender, CfxOnKeyEventEventArgs e);

    /// <summary>A page starts loading.</summary>
    public class CfxOnLoadStartEventArgs : EventArgs
    {
    }

    /// <summary>A page has loaded.</summary>
    public class CfxOnLoadEndEventArgs : EventArgs
    {
        /// <summary>The browser that loaded the page.</summary>
        public CfxBrowser Browser { get; internal set; }
    }

    /// <summary>A page failed to load (the stand-in's loads do not fail).</summary>
    public class CfxOnLoadErrorEventArgs : EventArgs
    {
    }

    /// <summary>A resource of the page has loaded.</summary>
    public class CfxOnResourceLoadCompleteEventArgs : EventArgs
    {
    }

    /// <summary>The page's text handed to a string visitor.</summary>
    public class CfxStringVisitorVisitEventArgs : EventArgs
    {
        /// <summary>The text.</summary>
        public string String { get; internal set; }
    }

    /// <summary>A key was pressed.</summary>
    public class CfxOnKeyEventEventArgs : EventArgs
    {
        /// <summary>The key press.</summary>
        public CfxKeyEvent Event { get; internal set; }
    }

    /// <summary>The context menu is about to show.</summary>
    public class CfxOnBeforeContextMenuEventArgs : EventArgs
    {
        /// <summary>The menu's items.</summary>
        public CfxMenuModel Model { get; internal set; }

        /// <summary>The frame clicked.</summary>
        public CfxFrame Frame { get; internal set; }
    }

    /// <summary>The page's title changed.</summary>
    public class CfxOnTitleChangeEventArgs : EventArgs
    {
        /// <summary>The new title.</summary>
        public string Title { get; internal set; }
    }

    /// <summary>The page opens a new window.</summary>
    public class CfxOnBeforePopupEventArgs : EventArgs
    {
        /// <summary>The URL of the new window.</summary>
        public string TargetUrl { get; internal set; }

        internal bool Cancel { get; private set; }

        /// <summary>True stops the new window.</summary>
        public void SetReturnValue(bool returnValue) => Cancel = returnValue;
    }

    /// <summary>Something is dragged onto the page.</summary>
    public class CfxOnDragEnterEventArgs : EventArgs
    {
        /// <summary>What is dragged.</summary>
        public CfxDragData DragData { get; internal set; }
    }

    /// <summary>Handed to Bootstrap.BeforeCefCommandLineProcessing.</summary>
    public class CfxOnBeforeCommandLineProcessingEventArgs : EventArgs
    {
        /// <summary>The browser's command line.</summary>
        public CfxCommandLine CommandLine { get; internal set; }
    }
}

namespace NetDimension.Windows.Imports
{
    /// <summary>Win32 window message numbers.</summary>
    public enum WindowsMessages
    {
        ACTIVATE = 0x0006
    }
}
