// Stand-in for the web servers the client calls: one HTTP request as the server received it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace StubServer
{
    /// <summary>
    /// An HTTP request, whether it came plain, in absolute form through the proxy or through a
    /// CONNECT tunnel.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// GET, POST, CONNECT...
        /// </summary>
        public string Method;

        /// <summary>
        /// The host the request is meant for, lower case, without the port.
        /// </summary>
        public string Host;

        /// <summary>
        /// The path, URL-decoded, without the query.
        /// </summary>
        public string Path;

        /// <summary>
        /// The query parameters, URL-decoded.
        /// </summary>
        public NameValueCollection Query;

        /// <summary>
        /// The request headers, names compared without case.
        /// </summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The body (empty when there is none).
        /// </summary>
        public byte[] Body = new byte[0];

        /// <summary>
        /// The body as UTF-8 text.
        /// </summary>
        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        /// <summary>
        /// The user whose token the `Token` header carries; 0 when none or unknown.
        /// </summary>
        public int UserId;
    }
}
