// Stand-in for NetDimension.NanUI.Bootstrap, PlatformArch and ChromiumWebBrowser (web-view
// start-up): no browser files are needed; loading runs the start-up callbacks and starts the page
// console on standard input.
using System;
using System.Collections.Generic;
using System.Reflection;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser.Event;

namespace NetDimension.NanUI
{
    /// <summary>The processor architecture of the browser files to load.</summary>
    public enum PlatformArch
    {
        AnyCPU
    }

    /// <summary>Starts the web view.</summary>
    public static class Bootstrap
    {
        private static readonly Dictionary<string, Assembly> resourceDomains = new Dictionary<string, Assembly>();

        /// <summary>Called by Load with the browser settings.</summary>
        public static Action<OnBeforeCfxInitializeEventArgs> BeforeCefInitialize { get; set; }

        /// <summary>Called by Load with the browser's command line.</summary>
        public static Action<CfxOnBeforeCommandLineProcessingEventArgs> BeforeCefCommandLineProcessing { get; set; }

        /// <summary>Runs both callbacks and starts the page console; the stand-in needs no browser files, so it succeeds and leaves errorMessage as it is.</summary>
        public static bool Load(ref string errorMessage, PlatformArch architecture, string frameworkDir, string resourcesDir, string localesDir, string userAgent)
        {
            BeforeCefInitialize?.Invoke(new OnBeforeCfxInitializeEventArgs { Settings = new CfxSettings() });
            BeforeCefCommandLineProcessing?.Invoke(new CfxOnBeforeCommandLineProcessingEventArgs { CommandLine = new CfxCommandLine() });
            PageConsole.Start();
            return true;
        }

        /// <summary>Records the assembly whose embedded pages are served under the domain.</summary>
        public static void RegisterAssemblyResources(Assembly assembly, string domain)
        {
            lock (resourceDomains)
            {
                resourceDomains[domain] = assembly;
            }
        }
    }

    /// <summary>Browser-wide registrations.</summary>
    public static class ChromiumWebBrowser
    {
        private static readonly Dictionary<string, string> extensions = new Dictionary<string, string>();

        /// <summary>Records a JavaScript extension by name; registering a name again replaces it.</summary>
        public static void RegisterExtension(Extension extension)
        {
            lock (extensions)
            {
                extensions[extension.Name] = extension.JavascriptCode;
            }
        }
    }
}

namespace Chromium.WebBrowser.Event
{
    /// <summary>Handed to Bootstrap.BeforeCefInitialize.</summary>
    public class OnBeforeCfxInitializeEventArgs : EventArgs
    {
        /// <summary>The browser settings.</summary>
        public CfxSettings Settings { get; internal set; }
    }
}
