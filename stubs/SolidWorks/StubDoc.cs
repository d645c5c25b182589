// Stand-in for a document open in the SolidWorks CAD application (ModelDoc2 and its extension).
// A stand-in document is a text file, one entry a line: "dim <name>=<value in metres or
// radians>", "feature <name>=<1 suppressed, 0 not>", "prop <name>=<value>". Other files (a step
// file) open as an imported body with none. SaveAs writes the document in that form.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace SolidWorksStub
{
    /// <summary>
    /// One open document: its dimensions, features and custom properties.
    /// </summary>
    public class StubDoc : ModelDoc2, IModelDocExtension
    {
        private readonly StubSldWorks app;
        private string path;
        private readonly Dictionary<string, StubDimension> dims = new Dictionary<string, StubDimension>();
        private readonly Dictionary<string, string> features = new Dictionary<string, string>();
        private readonly Dictionary<string, string> props = new Dictionary<string, string>();
        private string selected;

        internal StubDoc(StubSldWorks app, string path)
        {
            this.app = app;
            this.path = path;
            string ext = Path.GetExtension(path).ToLower();
            if (ext != ".sldprt" && ext != ".sldasm" && ext != ".slddrw" && ext != ".drwdot")
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                int space = line.IndexOf(' ');
                int eq = line.IndexOf('=');
                if (space < 0 || eq < space)
                    continue;
                string kind = line.Substring(0, space);
                string name = line.Substring(space + 1, eq - space - 1);
                string value = line.Substring(eq + 1);
                if (kind == "dim")
                    dims[name] = new StubDimension(app, name, double.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                else if (kind == "feature")
                    features[name] = value;
                else if (kind == "prop")
                    props[name] = value;
            }
        }

        /// <summary>
        /// The dimension of that name, or null.
        /// </summary>
        public object Parameter(string Name)
        {
            StubDimension dim;
            return dims.TryGetValue(Name, out dim) ? dim : null;
        }

        /// <summary>
        /// Rebuild (recorded).
        /// </summary>
        public bool EditRebuild3()
        {
            app.Record("EditRebuild3");
            return true;
        }

        /// <summary>
        /// The file name.
        /// </summary>
        public string GetTitle()
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// The document itself stands in for its extension.
        /// </summary>
        public IModelDocExtension Extension
        {
            get { return this; }
        }

        /// <summary>
        /// Adds a property; false when it exists.
        /// </summary>
        public bool AddCustomInfo3(string Configuration, string FieldName, int FieldType, string FieldValue)
        {
            if (props.ContainsKey(FieldName))
                return false;
            app.Record("AddCustomInfo3 " + FieldName + "=" + FieldValue);
            props[FieldName] = FieldValue;
            return true;
        }

        /// <summary>
        /// Removes a property; false when there was none.
        /// </summary>
        public bool DeleteCustomInfo2(string Configuration, string FieldName)
        {
            return props.Remove(FieldName);
        }

        /// <summary>
        /// Suppresses the selected feature.
        /// </summary>
        public bool EditSuppress2()
        {
            return SetSuppressed("1");
        }

        /// <summary>
        /// Unsuppresses the selected feature.
        /// </summary>
        public bool EditUnsuppress2()
        {
            return SetSuppressed("0");
        }

        /// <summary>
        /// Selects a feature or component by name; false when the document has none of that name.
        /// </summary>
        public bool SelectByID2(string Name, string Type, double X, double Y, double Z, bool Append, int Mark, object Callout, int SelectOption)
        {
            selected = features.ContainsKey(Name) ? Name : null;
            return selected != null;
        }

        /// <summary>
        /// Writes the document to Name in the stand-in form and takes that name.
        /// </summary>
        public bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings)
        {
            app.Record("SaveAs " + Name);
            File.WriteAllLines(Name, dims.Select(d => "dim " + d.Key + "=" + d.Value.SystemValue.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .Concat(features.Select(f => "feature " + f.Key + "=" + f.Value))
                .Concat(props.Select(p => "prop " + p.Key + "=" + p.Value)));
            path = Name;
            return true;
        }

        private bool SetSuppressed(string state)
        {
            if (selected == null)
                return false;
            app.Record("Suppress " + selected + "=" + state);
            features[selected] = state;
            return true;
        }
    }

    /// <summary>
    /// A dimension (what ModelDoc2.Parameter returns).
    /// </summary>
    public class StubDimension
    {
        private readonly StubSldWorks app;
        private readonly string name;
        private double value;

        internal StubDimension(StubSldWorks app, string name, double value)
        {
            this.app = app;
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// The value in metres or radians; setting it is recorded.
        /// </summary>
        public double SystemValue
        {
            get { return value; }
            set
            {
                app.Record("SystemValue " + name + "=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                this.value = value;
            }
        }
    }
}
