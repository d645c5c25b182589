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
    /// BaseData's network half: the reply envelope, login, HttpProc.WebClient upload, download and
    /// cancel through the HTTP proxy of the stand-in server (started in-process), and the local
    /// conversions and encodings the jobs rest on.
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

        static UserModel Login()
        {
            UserModel user = ApiHelper.Login("zhangwei", HttpUtility.UrlEncode("zw123456"), false);
            WebAPI.ValidateHead = user.Token;
            return user;
        }

        /// <summary>Uploads a 300 000-byte file as the chat upload does; returns its bytes and server key.</summary>
        static KeyValuePair<byte[], string> Upload(List<UploadEventArgs> progress)
        {
            byte[] data = new byte[300000];
            new Random(5).NextBytes(data);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            WebClient client = WebAPI.GetClient(600000, true);
            client.UploadProgressChanged += (s, e) => progress.Add(e);
            JsonObj reply = JsonObj.Parse(client.UploadFile(Api + "File/UploadFile", "file1=" + path));
            File.Delete(path);
            Assert.Equal("1", reply.Get("State"));
            return new KeyValuePair<byte[], string>(data, ((Dictionary<string, object>)reply.GetArrayList("Data")[0])["FilePath"].ToString());
        }

        [Fact]
        public void LoginByNameAndByTokenAndFailuresComeBackAsMessages()
        {
            UserModel user = Login();
            Assert.Equal(10001, user.UserID);
            Assert.False(string.IsNullOrEmpty(user.Token));
            Assert.Equal(10001, ApiHelper.LoginByToken().UserID);

            Exception ex = Assert.Throws<Exception>(() => ApiHelper.Login("zhangwei", "wrong", false));
            Assert.False(string.IsNullOrWhiteSpace(ex.Message));
            WebAPI.ValidateHead = "unknown";
            Assert.Throws<Exception>(() => ApiHelper.LoginByToken());

            // An unreachable proxy gives the failure envelope, not an exception or null.
            WebAPI.InitialWebAPI(new ProxyClass { ProxyType = ProxyType.Http, ProxyHost = "127.0.0.1", ProxyPort = 1 });
            JsonObj failed = WebAPI.Get(Api + "Web/WebMainVer", true);
            Assert.Equal("0", failed.Get("State"));
            Assert.False(string.IsNullOrWhiteSpace(failed.Get("ErrorMessage")));
        }

        [Fact]
        public void UploadReachesTheServerAndDownloadBringsItBackWithProgress()
        {
            Login();
            List<UploadEventArgs> sent = new List<UploadEventArgs>();
            KeyValuePair<byte[], string> file = Upload(sent);
            Assert.True(sent.Count > 1);
            Assert.Equal(sent[sent.Count - 1].totalBytes, sent[sent.Count - 1].bytesSent);
            Assert.True(sent[0].sendProgress > 0 && sent[0].sendProgress < 1);

            List<DownloadEventArgs> received = new List<DownloadEventArgs>();
            WebClient client = WebAPI.GetClient(1800000, true);
            client.DownloadProgressChanged += (s, e) => received.Add(e);
            string local = Path.GetTempFileName();
            client.DownloadFile(Api + "File/DownLoadFile?filePath=" + file.Value + "&fileName=a b.bin", local);
            Assert.Equal(file.Key, File.ReadAllBytes(local));
            Assert.True(received.Count > 1);
            DownloadEventArgs last = received[received.Count - 1];
            Assert.Equal(300000, last.totalBytes);
            Assert.Equal(300000, last.bytesReceived);
            Assert.Equal(1.0, last.ReceiveProgress);
            Assert.True(received[0].ReceiveProgress < 1);

            Assert.Equal(300000, WebAPI.GetClient(600000, true).DownloadData(Api + "File/DownLoadFile?filePath=" + file.Value).Length);
            // A missing file is an error, not a saved error page.
            Assert.ThrowsAny<Exception>(() => WebAPI.GetClient(30000, true).DownloadFile(Api + "File/DownLoadFile?filePath=none", local));
            File.Delete(local);
        }

        [Fact]
        public void CancelEndsADownloadQuietlyAndACancelAtCompletionIsHarmless()
        {
            Login();
            string url = Api + "File/DownLoadFile?filePath=" + Upload(new List<UploadEventArgs>()).Value;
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

        [Fact]
        public void AddressAndPasswordEncodingsRoundTripAndPortsInUseAreSeen()
        {
            string encoded = IpAddressHandler.EncryptIP("192.168.1.5:8866");
            // Login tells an encoded address from a plain one by the ':'.
            Assert.DoesNotContain(":", encoded);
            Assert.Equal("192.168.1.5:8866", IpAddressHandler.DecrptyIP(encoded));
            Assert.Equal("", IpAddressHandler.DecrptyIP(IpAddressHandler.EncryptIP(null)));
            Assert.NotEqual("密码pw", Encrypt.Encode("密码pw"));
            Assert.Equal("密码pw", Encrypt.Decode(Encrypt.Encode("密码pw")));
            Assert.True(IpAddressHandler.IsUsePort(server.Port));
            Assert.NotEmpty(IpAddressHandler.GetOrderIp());
        }

        [Fact]
        public void ConversionsFallBackToTheirDefaults()
        {
            Assert.Equal(0, MdConvert.ToInt32(null));
            Assert.Equal(-1, MdConvert.ToInt32("abc", -1));
            Assert.Equal(3, MdConvert.ToInt32(3.0, 0));
            Assert.Equal("", MdConvert.ToString(null));
            Assert.Equal("d", ((object)null).ToString("d"));
            Assert.Equal(5L, MdConvert.ToInt64("x", 5L));
            Assert.Equal(1.5, MdConvert.ToDouble("1.5", 0));
            Assert.Equal("0KB", MdConvert.FormatFileLength(0));
            Assert.Equal("1MB", MdConvert.FormatFileLength(1048576));
            Assert.Equal("a_b_c", SpecChar.ReplaceSpecChar("a/b:c"));
        }
    }
}
