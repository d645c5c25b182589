// Stand-in for the model servers (api4.models.example, api50.models.example, the model downloads
// also asked of api50.partscloud.example, and the old model packs on download.partscloud.example):
// model parameters worked out from data/models/<prodId>/model.json and the posted configuration,
// step models made from the saved configuration, archives zipped at request time from the data
// folders, download records kept under store/models/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// The model calls. A product's folder data/models/&lt;prodId&gt;/ holds model.json (the
    /// configuration items and the dimension each drives), feature/ (the feature model),
    /// step/&lt;sku&gt;.step (step models made beforehand) and old/ (the old pack: files/, pack.json,
    /// sku/&lt;skuId&gt;/).
    /// </summary>
    public static class ModelApi
    {
        /// <summary>
        /// How long making a step model takes (ms); the step-ready push follows it.
        /// </summary>
        public static int StepBuildMs = 5000;

        private const string FeaturePassword = "ZIP_PASSWORD_PART";
        private const string StepPassword = "ZIP_PASSWORD_STEP";
        private const string PackPassword = "MD_PACK_PASSWORD";
        private static readonly object recordLock = new object();

        /// <summary>
        /// Answers a model request.
        /// </summary>
        public static Response Handle(Request req, string dataDir)
        {
            string models = Path.Combine(dataDir, "models");
            string store = Path.Combine(dataDir, "store", "models");
            string prodId = req.Query["prodId"] ?? "";
            string sku = req.Query["skuName"] ?? "";
            switch (req.Path.ToLowerInvariant())
            {
                case "/api/lectotype/buildfeaturemodel":
                case "/api/lectotype/buildstepmodel":
                    string error;
                    JObject dimVal = Build(models, JObject.Parse(req.BodyText), out error);
                    return dimVal != null ? Response.Json(dimVal) : Response.Error(error);
                case "/api/download/savestepjson":
                    return SaveStep(req, models, store);
                case "/api/v1/modeldownload/downloadrecordadd":
                    return AddRecord(req, store);
                case "/api/v1/modeldownload/modeldown_feature":
                    string feature = Path.Combine(models, prodId, "feature");
                    return IsPlainName(prodId) && Directory.Exists(feature) ? Zip(FolderEntries(feature), FeaturePassword) : Response.NotFound("模型不存在");
                case "/api/v1/modeldownload/modeldown_step":
                    string step = StepFile(models, store, prodId, sku);
                    return step != null ? Zip(new[] { Entry(sku + ".step", File.ReadAllBytes(step)) }, StepPassword) : Response.NotFound("模型不存在");
                case "/api/v1/modeldownload/modelexist":
                    return Response.Json(ModelExist(models, store, prodId, sku));
            }

            // The old packs: <segment>_<prodId>_p<prodId>.md is the whole product, <segment>_<prodId>_<skuId>.md one SKU.
            Match m = Regex.Match(req.Path, @"^/cGtnL214_(\w+)_(\w+)\.md$");
            if (m.Success)
            {
                string old = Path.Combine(models, m.Groups[1].Value, "old");
                if (m.Groups[2].Value == "p" + m.Groups[1].Value)
                {
                    return Directory.Exists(old) ? Zip(FolderEntries(Path.Combine(old, "files")).Concat(new[] { PackIndex(old) }), PackPassword) : Response.NotFound("模型不存在");
                }
                string skuDir = Path.Combine(old, "sku", m.Groups[2].Value);
                return Directory.Exists(skuDir) ? Zip(FolderEntries(skuDir), PackPassword) : Response.NotFound("模型不存在");
            }
            return Response.NotFound("接口不存在: " + req.Path);
        }

        /// <summary>
        /// The parameters of the configuration {ProdID, SelConfigs:[{ID, Value}]}: each item of
        /// model.json gives a dimension (its value the chosen one) and a property (item name = value);
        /// the SKU name is model.json's SkuName with {ID} replaced by the chosen values.
        /// </summary>
        private static JObject Build(string models, JObject config, out string error)
        {
            string prodId = (string)config["ProdID"] ?? "";
            string file = Path.Combine(models, prodId, "model.json");
            if (!IsPlainName(prodId) || !File.Exists(file))
            {
                error = "产品没有可生成的模型";
                return null;
            }
            JObject model = JObject.Parse(File.ReadAllText(file));
            Dictionary<string, string> chosen = new Dictionary<string, string>();
            foreach (JToken sel in (JArray)config["SelConfigs"] ?? new JArray())
            {
                chosen[(string)sel["ID"]] = (string)sel["Value"];
            }
            JArray dims = new JArray();
            JArray props = new JArray();
            string sku = (string)model["SkuName"];
            foreach (JToken item in model["Items"])
            {
                string id = (string)item["ID"];
                string value;
                double number;
                if (!chosen.TryGetValue(id, out value) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    error = "配置项 " + item["Name"] + " 没有有效的值";
                    return null;
                }
                dims.Add(new JObject { ["Name"] = item["Dimension"], ["Value"] = value, ["Type"] = item["Type"] });
                props.Add(new JObject { ["Name"] = item["Name"], ["Value"] = value });
                sku = sku.Replace("{" + id + "}", value);
            }
            error = "";
            return new JObject
            {
                ["SkuName"] = sku,
                ["StepFileName"] = sku + ".step",
                ["SourceFileName"] = model["SourceFileName"],
                ["Params"] = dims,
                ["Properties"] = props
            };
        }

        /// <summary>
        /// Keeps the configuration of a step model and makes the step file from it in the
        /// background; once made, the user who asked gets the step-ready push.
        /// </summary>
        private static Response SaveStep(Request req, string models, string store)
        {
            string sku = req.Query["skuname"] ?? "";
            JObject config = JObject.Parse(req.BodyText);
            string error;
            JObject dimVal = Build(models, config, out error);
            if (dimVal == null || !IsPlainName(sku))
            {
                return Response.Error(dimVal == null ? error : "规格名称无效");
            }
            string prodId = (string)config["ProdID"];
            string dir = Path.Combine(store, prodId);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, sku + ".json"), req.BodyText);
            int userId = req.UserId;
            Task.Run(() =>
            {
                Thread.Sleep(StepBuildMs);
                StringBuilder step = new StringBuilder("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('" + prodId + " " + sku + "'),'2;1');\n");
                step.Append("FILE_NAME('" + sku + ".step','" + DateTime.Now.ToString("s") + "',(''),(''),'StubServer','','');\nFILE_SCHEMA(('AUTOMOTIVE_DESIGN'));\nENDSEC;\nDATA;\n");
                foreach (JToken p in dimVal["Params"])
                {
                    step.Append("/* " + p["Name"] + " = " + p["Value"] + " (" + p["Type"] + ") */\n");
                }
                step.Append("ENDSEC;\nEND-ISO-10303-21;\n");
                File.WriteAllText(Path.Combine(dir, sku + ".step"), step.ToString());
                string ct = "{Type:'4',ProdID:" + JsonConvert.ToString(prodId, '\'') + ",SkuName:" + JsonConvert.ToString(sku, '\'') + "}";
                ImService.Push(userId, new JObject { ["MT"] = "5", ["CT"] = ct }.ToString(Formatting.None));
            });
            return Response.Json(sku);
        }

        /// <summary>
        /// Appends the record, with the user and time, to store/models/downloads.txt (one JSON a
        /// line); the reply is its line number.
        /// </summary>
        private static Response AddRecord(Request req, string store)
        {
            JObject record = JObject.Parse(req.BodyText);
            record["UserID"] = req.UserId;
            record["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            lock (recordLock)
            {
                Directory.CreateDirectory(store);
                string file = Path.Combine(store, "downloads.txt");
                File.AppendAllText(file, record.ToString(Formatting.None) + "\n");
                return Response.Json(File.ReadAllLines(file).Length);
            }
        }

        /// <summary>
        /// Which models the SKU has: feature model and ready step → NewModel, feature only →
        /// NewFeature, ready step only → BothModel, neither → NewStep (the client builds a feature
        /// model for NewModel/NewFeature, downloads the step at once for NewModel/BothModel, and
        /// refuses a step model for NewStep).
        /// </summary>
        private static string ModelExist(string models, string store, string prodId, string sku)
        {
            bool feature = IsPlainName(prodId) && Directory.Exists(Path.Combine(models, prodId, "feature"));
            bool step = StepFile(models, store, prodId, sku) != null;
            return feature ? (step ? "NewModel" : "NewFeature") : (step ? "BothModel" : "NewStep");
        }

        /// <summary>
        /// The SKU's step file, made by SaveStepJson or beforehand; null when there is none.
        /// </summary>
        private static string StepFile(string models, string store, string prodId, string sku)
        {
            if (!IsPlainName(prodId) || !IsPlainName(sku))
            {
                return null;
            }
            return new[] { Path.Combine(store, prodId, sku + ".step"), Path.Combine(models, prodId, "step", sku + ".step") }.FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// pack.json of the whole-product pack: old/pack.json with each SKU's tables (JSON row
        /// arrays) encoded as PastModelPack reads them, Base64 of the UTF-8 JSON text.
        /// </summary>
        private static KeyValuePair<string, byte[]> PackIndex(string old)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(old, "pack.json")));
            JObject skus = new JObject();
            foreach (JProperty sku in ((JObject)data["Skus"]).Properties())
            {
                JArray info = new JArray(Encode(sku.Value["Assem"]));
                if (sku.Value["FeaList"] != null)
                {
                    info.Add(Encode(sku.Value["FeaList"]));
                }
                skus[sku.Name] = new JObject { ["Info"] = info, ["Compress"] = Encode(sku.Value["Compress"] ?? new JArray()) };
            }
            JObject index = new JObject { ["MainFile"] = data["MainFile"], ["Skus"] = skus };
            return Entry("pack.json", Encoding.UTF8.GetBytes(index.ToString(Formatting.None)));
        }

        private static string Encode(JToken table)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(table.ToString(Formatting.None)));
        }

        private static IEnumerable<KeyValuePair<string, byte[]>> FolderEntries(string folder)
        {
            return Directory.GetFiles(folder).Select(f => Entry(Path.GetFileName(f), File.ReadAllBytes(f)));
        }

        private static KeyValuePair<string, byte[]> Entry(string name, byte[] content)
        {
            return new KeyValuePair<string, byte[]>(name, content);
        }

        /// <summary>
        /// A password-protected zip of the entries, names in UTF-8.
        /// </summary>
        private static Response Zip(IEnumerable<KeyValuePair<string, byte[]>> entries, string password)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipOutputStream zip = new ZipOutputStream(ms))
                {
                    zip.Password = password;
                    foreach (KeyValuePair<string, byte[]> entry in entries)
                    {
                        zip.PutNextEntry(new ZipEntry(entry.Key) { IsUnicodeText = true });
                        zip.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
                return new Response { ContentType = "application/zip", Body = ms.ToArray() };
            }
        }

        /// <summary>
        /// A file name with no folder in it.
        /// </summary>
        private static bool IsPlainName(string name)
        {
            return name != "" && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0 && !name.StartsWith("..");
        }
    }
}
