// Stand-in for the SolidWorks CAD application: its running application object (ISldWorks, the
// preferences) as tests hand it to the program. It records every call; the documents it opens are
// the plain-text stand-in documents of StubDoc.
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;

namespace SolidWorksStub
{
    /// <summary>
    /// The application: user preferences, open and close of documents, and a log of the calls.
    /// </summary>
    public class StubSldWorks : ISldWorks
    {
        /// <summary>
        /// Every call, in order ("OpenDoc <file> <type>", "SystemValue <name>=<value>", ...).
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// The string preferences by number (file locations, default templates).
        /// </summary>
        public readonly Dictionary<int, string> Preferences = new Dictionary<int, string>();

        /// <summary>
        /// Whether the main window shows.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Opens an existing file; null when there is none.
        /// </summary>
        public object OpenDoc(string Name, int Type)
        {
            Record("OpenDoc " + Name + " " + Type);
            return File.Exists(Name) ? new StubDoc(this, Name) : null;
        }

        /// <summary>
        /// Closes the document of that title.
        /// </summary>
        public void CloseDoc(string Name)
        {
            Record("CloseDoc " + Name);
        }

        /// <summary>
        /// A preference; "" when never set.
        /// </summary>
        public string GetUserPreferenceStringValue(int UserPreference)
        {
            string value;
            return Preferences.TryGetValue(UserPreference, out value) ? value : "";
        }

        /// <summary>
        /// Sets a preference.
        /// </summary>
        public bool SetUserPreferenceStringValue(int UserPreference, string Value)
        {
            Record("SetUserPreferenceStringValue " + UserPreference + " " + Value);
            Preferences[UserPreference] = Value;
            return true;
        }

        internal void Record(string call)
        {
            lock (Calls)
            {
                Calls.Add(call);
            }
        }
    }
}
