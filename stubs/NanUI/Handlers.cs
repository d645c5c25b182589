// Stand-in for the ChromiumFX browser handlers (load, keyboard, display, request, context menu,
// life span, drag): each holds the events the program subscribes to. The stand-in window raises
// the load and title events; it has no page input, so the others are not raised.
using System;
using Chromium.Event;

namespace Chromium.Handler
{
    /// <summary>Page load events.</summary>
    public class CfxLoadHandler
    {
        /// <summary>A page starts loading.</summary>
        public event EventHandler<CfxOnLoadStartEventArgs> OnLoadStart;

        /// <summary>A page has loaded.</summary>
        public event CfxOnLoadEndEventHandler OnLoadEnd;

        internal void RaiseLoadStart(CfxOnLoadStartEventArgs e) => OnLoadStart?.Invoke(this, e);

        internal void RaiseLoadEnd(CfxOnLoadEndEventArgs e) => OnLoadEnd?.Invoke(this, e);
    }

    /// <summary>Display events.</summary>
    public class CfxDisplayHandler
    {
        /// <summary>The page's title changed.</summary>
        public event EventHandler<CfxOnTitleChangeEventArgs> OnTitleChange;

        internal void RaiseTitleChange(CfxOnTitleChangeEventArgs e) => OnTitleChange?.Invoke(this, e);
    }

    /// <summary>Keyboard events.</summary>
    public class CfxKeyboardHandler
    {
        /// <summary>A key was pressed in the page.</summary>
        public event CfxOnKeyEventEventHandler OnKeyEvent;
    }

    /// <summary>Resource request events.</summary>
    public class CfxRequestHandler
    {
        /// <summary>A resource of the page has loaded.</summary>
        public event EventHandler<CfxOnResourceLoadCompleteEventArgs> OnResourceLoadComplete;
    }

    /// <summary>Context menu events.</summary>
    public class CfxContextMenuHandler
    {
        /// <summary>The page's context menu is about to show; handlers may clear it.</summary>
        public event EventHandler<CfxOnBeforeContextMenuEventArgs> OnBeforeContextMenu;
    }

    /// <summary>Window life-span events.</summary>
    public class CfxLifeSpanHandler
    {
        /// <summary>The page opens a new window; a handler returning true stops it.</summary>
        public event EventHandler<CfxOnBeforePopupEventArgs> OnBeforePopup;
    }

    /// <summary>Drag events.</summary>
    public class CfxDragHandler
    {
        /// <summary>Something is dragged onto the page.</summary>
        public event EventHandler<CfxOnDragEnterEventArgs> OnDragEnter;
    }
}
