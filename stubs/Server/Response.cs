// Stand-in for the web servers the client calls: the reply, with the JSON envelope
// {"State":"1","Data":...,"ErrorMessage":""} that the client reads.
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace StubServer
{
    /// <summary>
    /// An HTTP reply.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// The HTTP status code.
        /// </summary>
        public int Status = 200;

        /// <summary>
        /// The Content-Type header (application/octet-stream when null).
        /// </summary>
        public string ContentType;

        /// <summary>
        /// The body (none when null).
        /// </summary>
        public byte[] Body;

        /// <summary>
        /// The success envelope: State "1" carrying <paramref name="data"/>.
        /// </summary>
        public static Response Json(object data)
        {
            return Envelope("1", data, "");
        }

        /// <summary>
        /// The failure envelope: State "0" and the message.
        /// </summary>
        public static Response Error(string message)
        {
            return Envelope("0", null, message);
        }

        /// <summary>
        /// A 404 reply with the failure envelope.
        /// </summary>
        public static Response NotFound(string message)
        {
            Response res = Error(message);
            res.Status = 404;
            return res;
        }

        /// <summary>
        /// The bytes of a file, typed by its extension; 404 when it does not exist.
        /// </summary>
        public static Response File(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                return NotFound("文件不存在");
            }
            return new Response { ContentType = MimeMapping.GetMimeMapping(path), Body = System.IO.File.ReadAllBytes(path) };
        }

        private static Response Envelope(string state, object data, string message)
        {
            string json = JsonConvert.SerializeObject(new { State = state, Data = data, ErrorMessage = message });
            return new Response { ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(json) };
        }
    }
}
