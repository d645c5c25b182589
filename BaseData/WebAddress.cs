namespace BaseData
{
    /// <summary>
    /// The addresses of the program's own pages.
    /// </summary>
    public static class WebAddress
    {
        /// <summary>
        /// The domain the embedded pages are served under.
        /// </summary>
        public static string LocalDomain { get; set; } = "mdbox.web";

        /// <summary>
        /// The main window's page.
        /// </summary>
        public static string ReleaseSite
        {
            get { return GetMoudleUrl("main"); }
        }

        /// <summary>
        /// The page of a module ("chooseparams", "quick"): http://&lt;domain&gt;/Web/&lt;key&gt;.html.
        /// </summary>
        public static string GetMoudleUrl(string key)
        {
            return "http://" + LocalDomain + "/Web/" + key + ".html";
        }
    }
}
