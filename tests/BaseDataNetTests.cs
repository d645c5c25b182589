using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using BaseData;
using BaseData.HttpProc;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BaseData's network half: HttpProc.WebClient's cancel through the HTTP proxy of the stand-in
    /// server (started in-process), and the parsing of the replies and pushes the jobs rest on.
    /// </summary>
    public class BaseDataNetTests : IDisposable
    {
        const string Api = "http://api50.partscloud.example/api/v1/";
        readonly StubServer.Server server;
        readonly ProxyClass oldProxy = WebAPI.CurrProxyClass;
        readonly string oldToken = WebAPI.ValidateHead;

        public BaseDataNetTests()
        {
            string dir = Path.GetDirectoryName(typeof(BaseDataNetTests).Assembly.Location);
            server = new StubServer.Server(0, Path.Combine(dir, "..", "stubs", "Server", "data"));
            server.Start();
            WebAPI.InitialWebAPI(new ProxyClass { ProxyType = ProxyType.Http, ProxyHost = "127.0.0.1", ProxyPort = server.Port });
        }

        public void Dispose()
        {
            server.Stop();
            WebAPI.CurrProxyClass = oldProxy;
            WebAPI.ValidateHead = oldToken;
        }

        /// <summary>Signs in and uploads a 300 000-byte file as the chat upload does; returns its server key.</summary>
        static string Upload()
        {
            WebAPI.ValidateHead = ApiHelper.Login("zhangwei", HttpUtility.UrlEncode("zw123456"), false).Token;
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[300000]);
            JsonObj reply = JsonObj.Parse(WebAPI.GetClient(600000, true).UploadFile(Api + "File/UploadFile", "file1=" + path));
            File.Delete(path);
            Assert.Equal("1", reply.Get("State"));
            return ((Dictionary<string, object>)reply.GetArrayList("Data")[0])["FilePath"].ToString();
        }

        [Fact]
        public void CancelEndsADownloadQuietlyAndACancelAtCompletionIsHarmless()
        {
            string url = Api + "File/DownLoadFile?filePath=" + Upload();
            string local = Path.GetTempFileName();

            // A page download's client takes the global proxy too; cancelled from its progress handler.
            WebClient client = new WebClient(true);
            int events = 0;
            client.DownloadProgressChanged += (s, e) => { events++; client.Cancel(); };
            client.DownloadFile(url, local);
            Assert.Equal(1, events);
            Assert.True(new FileInfo(local).Length < 300000);

            // As the updater does: cancel once every byte has arrived.
            WebClient updater = WebAPI.GetClient(30000, true);
            updater.DownloadProgressChanged += (s, e) => { if (e.bytesReceived == e.totalBytes) updater.Cancel(); };
            updater.DownloadFile(url, local);
            Assert.Equal(300000, new FileInfo(local).Length);
            File.Delete(local);
        }

        [Fact]
        public void JsonParsingOfRepliesAndPushes()
        {
            JsonObj reply = JsonObj.Parse("{\"State\":\"1\",\"Data\":{\"SkuName\":\"A-1\",\"Time\":\"2024-01-02 03:04:05\",\"Ok\":true,"
                + "\"Params\":[{\"Name\":\"L\",\"Value\":2.5},[1,2],\"x\",7]},\"ErrorMessage\":\"\"}");
            Assert.Equal("1", reply.Get("State"));
            Assert.Null(reply.Get("Missing"));
            // A nested object comes back as JSON text that parses again.
            Assert.Equal("A-1", JsonObj.Parse(reply.Get("Data")).Get("SkuName"));
            JsonObj data = reply.GetSon("Data");
            Assert.Equal("2024-01-02 03:04:05", data.Get("Time"));
            Assert.Equal("true", data.Get("Ok").ToLower());
            Assert.Null(data.GetArrayList("SkuName"));
            ArrayList list = data.GetArrayList("Params");
            Assert.Equal(2.5, ((Dictionary<string, object>)list[0])["Value"]);
            Assert.IsType<ArrayList>(list[1]);
            Assert.Equal("x", list[2]);
            Assert.Equal(7, list[3].ToInt32(-1));
            Assert.IsType<Dictionary<string, object>>(reply.GetList()["Data"]);

            // The step-ready push carries its content as loosely written JSON text.
            JsonObj push = JsonObj.Parse("{\"MT\":\"5\",\"CT\":\"{Type:'4',ProdID:'12',SkuName:'S 1'}\"}");
            Assert.Equal("12", JsonObj.Parse(push.Get("CT")).Get("ProdID"));
            // Anything that is not an array is an empty list, never an exception.
            Assert.Empty(JsonObj.ParseArray(push.Get("CT")));
            Assert.Empty(JsonObj.ParseArray("plain text"));
            Assert.Empty(JsonObj.ParseArray(null));
            Assert.Equal(0, JsonObj.ParseArray("[0,\"a\"]")[0].ToInt32(-1));
        }

    }
}
