// Part of the stand-in for the Starksoft.Aspen proxy client library: the stream reading the two
// clients share.
using System.IO;
using System.Text;

namespace Starksoft.Aspen.Proxy
{
    internal static class ProxyStream
    {
        /// <summary>Reads exactly count bytes; throws when the proxy closes the connection first.</summary>
        internal static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("The proxy closed the connection.");
                }
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Reads an HTTP response head up to the empty line, byte by byte so that nothing after it
        /// is taken from the tunnel.
        /// </summary>
        internal static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                head.Append((char)ReadExactly(stream, 1)[0]);
            }
            return head.ToString();
        }
    }
}
