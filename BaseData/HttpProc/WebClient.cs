/*
 * Minimal HTTP/1.1 client over a raw TcpClient. Every transfer goes through Send, which opens one
 * connection per request (direct or via Proxy), writes the request line and headers with
 * "Connection: close", lets a callback stream the body, then parses the status and headers and
 * hands the body to ReadBody. Cancel shares the volatile isCancel flag and the connection field
 * with the transferring thread. The flag is never cleared, so once cancelled an instance skips
 * every later request. Progress events fire synchronously on the transferring thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Starksoft.Aspen.Proxy;

namespace BaseData.HttpProc
{
    /// <summary>
    /// HTTP/1.1 客户端（TcpClient 直连或经代理隧道，无 TLS）：下载、上传、取消
    /// </summary>
    public class WebClient
    {
        /// <summary>
        /// Used for header text, multipart part headers and reply text alike; Encoding.Default
        /// follows the system code page.
        /// </summary>
        private readonly Encoding encoding;
        /// <summary>
        /// Volatile because Cancel runs on a different thread from the loops in Send, ReadBody and
        /// UploadFile that poll it.
        /// </summary>
        private volatile bool isCancel;
        /// <summary>
        /// The socket of the request in progress, kept so Cancel can close it and unblock a pending
        /// read or write; null between requests.
        /// </summary>
        private TcpClient connection;

        /// <summary>
        /// 下载进度（在下载线程上触发）
        /// </summary>
        public event WebClientDownloadEvent DownloadProgressChanged;

        /// <summary>
        /// 上传进度（在上传线程上触发）
        /// </summary>
        public event WebClientUploadEvent UploadProgressChanged;

        /// <summary>
        /// 代理：请求经 Proxy.CreateConnection(host, port) 建立的连接发送；null 为直连
        /// </summary>
        public IProxyClient Proxy { get; set; }

        /// <summary>
        /// 收发超时（毫秒）
        /// </summary>
        internal int Timeout { get; set; }

        /// <summary>
        /// 每个请求附加的请求头
        /// </summary>
        internal Dictionary<string, string> Headers { get; private set; }

        /// <summary>
        /// 构造；请求经全局代理 WebAPI.CurrProxyClass 发送，它为 null 时经系统设置里保存的代理（若有）
        /// </summary>
        /// <param name="useGlobalEncoding">true：文本（请求头、表单、回复）用系统默认编码；false：UTF-8</param>
        public WebClient(bool useGlobalEncoding)
        {
            encoding = useGlobalEncoding ? Encoding.Default : Encoding.UTF8;
            // 100000 ms applies to each individual send or receive call, not to the whole
            // transfer.
            Timeout = 100000;
            Headers = new Dictionary<string, string>();
            // Evaluated once, in the constructor; assign Proxy to change it for this instance
            // afterwards.
            Proxy = ProxyClass.CreateClient(WebAPI.CurrProxyClass ?? AppUtility.GetProxy());
        }

        /// <summary>
        /// 下载到文件（阻塞）；取消时正常返回，失败时不留下文件
        /// </summary>
        public void DownloadFile(string url, string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    Download(url, fs);
                }
                catch (Exception)
                {
                    // The stream must be closed before File.Delete, or the delete fails on an open
                    // file; the later Dispose from using does nothing. A cancelled download
                    // returns normally, so its partial file is kept.
                    fs.Dispose();
                    File.Delete(path);
                    throw;
                }
            }
        }

        /// <summary>
        /// 下载到内存流（位置在开头）
        /// </summary>
        public Stream DownloadData(string url)
        {
            MemoryStream ms = new MemoryStream();
            Download(url, ms);
            // Rewound so the caller reads from the first byte; after a cancel the stream holds
            // only what had arrived.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// multipart 上传文件，fileField 为 "字段名=文件路径"；返回回复文本（取消时为空）
        /// </summary>
        public string UploadFile(string url, string fileField)
        {
            // The split is at the first '=', so "file=C:\a=b.txt" gives field "file" and path
            // "C:\a=b.txt". Without any '=', index is -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int index = fileField.IndexOf('=');
            string path = fileField.Substring(index + 1);
            // A fresh 32-hex-digit boundary per upload makes it very unlikely to appear inside the
            // file content.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            byte[] head = encoding.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\""
                + fileField.Substring(0, index) + "\"; filename=\"" + Path.GetFileName(path)
                + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = encoding.GetBytes("\r\n--" + boundary + "--\r\n");
            MemoryStream reply = new MemoryStream();
            using (FileStream fs = File.OpenRead(path))
            {
                // Content-Length must be known before streaming begins, so the head, file and tail
                // written below must add up to exactly this total.
                long length = head.Length + fs.Length + tail.Length;
                Send("POST", url, "multipart/form-data; boundary=" + boundary, length, stream =>
                {
                    stream.Write(head, 0, head.Length);
                    long sent = head.Length;
                    byte[] buffer = new byte[65536];
                    int n;
                    // Checked before every chunk, so a cancel stops the upload after the current
                    // 64 KB write at most.
                    while (!isCancel && (n = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, n);
                        sent += n;
                        OnUpload(length, sent);
                    }
                    if (!isCancel)
                    {
                        stream.Write(tail, 0, tail.Length);
                        // Final report with sent equal to length, so listeners always see a full
                        // bar on success.
                        OnUpload(length, length);
                    }
                }, reply, true);
            }
            // Because errorBody is true, an error status still returns the server's body text here
            // rather than throwing.
            return encoding.GetString(reply.ToArray());
        }

        /// <summary>
        /// 取消当前（及之后）的传输；传输方法随即正常返回
        /// </summary>
        public void Cancel()
        {
            isCancel = true;
            // Copied to a local first, because Send's finally may null the field between the check
            // and Close.
            TcpClient client = connection;
            if (client != null)
            {
                // Closing makes a blocked Read or Write throw. Send swallows that only because
                // isCancel is already true, so the flag must be set before closing.
                client.Close();
            }
        }

        /// <summary>
        /// 发送文本请求（body 为 null 时无请求体），返回回复文本
        /// </summary>
        internal string Request(string method, string url, string contentType, string body)
        {
            byte[] data = body == null ? null : encoding.GetBytes(body);
            MemoryStream reply = new MemoryStream();
            Send(method, url, contentType, data == null ? 0 : data.Length,
                data == null ? (Action<Stream>)null : s => s.Write(data, 0, data.Length), reply, true);
            return encoding.GetString(reply.ToArray());
        }

        private void Download(string url, Stream output)
        {
            // With errorBody false, a status of 400 or above is thrown before anything is written
            // to output. A cancel returns 0 and passes silently.
            int status = Send("GET", url, null, 0, null, output, false);
            if (status >= 400)
            {
                throw new IOException("远程服务器返回错误: (" + status + ")");
            }
        }

        /// <summary>
        /// 发送请求并把回复体写入 output（errorBody 为 false 时，错误状态的回复体不读）；返回状态码，取消时为 0
        /// </summary>
        private int Send(string method, string url, string contentType, long contentLength, Action<Stream> writeBody, Stream output, bool errorBody)
        {
            // Lets a Cancel issued before or between requests skip the connection altogether.
            if (isCancel)
            {
                return 0;
            }
            Uri uri = new Uri(url);
            TcpClient client = Proxy != null ? Proxy.CreateConnection(uri.Host, uri.Port) : new TcpClient(uri.Host, uri.Port);
            // Published before any blocking I/O, so Cancel can reach this socket.
            connection = client;
            try
            {
                client.SendTimeout = Timeout;
                client.ReceiveTimeout = Timeout;
                // Batches the many small header writes and the byte-by-byte ReadByte calls into 64
                // KB socket operations.
                Stream stream = new BufferedStream(client.GetStream(), 65536);
                StringBuilder head = new StringBuilder();
                head.Append(method).Append(' ').Append(uri.PathAndQuery).Append(" HTTP/1.1\r\n");
                head.Append("Host: ").Append(uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port).Append("\r\n");
                // The server closes after replying, which ReadBody relies on to end a body that
                // has no Content-Length.
                head.Append("Connection: close\r\n");
                if (writeBody != null)
                {
                    head.Append("Content-Type: ").Append(contentType).Append("\r\n");
                    head.Append("Content-Length: ").Append(contentLength).Append("\r\n");
                }
                // Custom headers are added after the built-in ones, with no check for duplicates.
                foreach (KeyValuePair<string, string> header in Headers)
                {
                    head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
                }
                head.Append("\r\n");
                byte[] bytes = encoding.GetBytes(head.ToString());
                stream.Write(bytes, 0, bytes.Length);
                if (writeBody != null)
                {
                    writeBody(stream);
                }
                // Without Flush the buffered request might never reach the server, and ReadLine
                // would wait until the timeout.
                stream.Flush();
                // A cancel during the body write may not have thrown if the last write only filled
                // the buffer, so the flag is checked again before waiting for a reply.
                if (isCancel)
                {
                    return 0;
                }
                string statusLine = ReadLine(stream);
                if (statusLine == null)
                {
                    throw new IOException("服务器没有回复");
                }
                long length = -1;
                string line;
                // Reads header lines up to the blank separator line or a closed stream. Only
                // Content-Length is kept; every other header is dropped.
                while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        // "Content-Length:" is 15 characters, so "Content-Length: 2048" yields
                        // 2048.
                        length = long.Parse(line.Substring(15).Trim());
                    }
                }
                // "HTTP/1.1 404 Not Found" splits to "404".
                int status = int.Parse(statusLine.Split(' ')[1]);
                if (errorBody || status < 400)
                {
                    ReadBody(stream, length, output);
                }
                return status;
            }
            catch (Exception) when (isCancel)
            {
                return 0;
            }
            finally
            {
                // Cleared before closing, so a late Cancel does not touch a finished socket.
                connection = null;
                client.Close();
            }
        }

        /// <summary>
        /// 读取回复体（有 Content-Length 时读满，否则读到连接关闭），每次读取后报告进度
        /// </summary>
        private void ReadBody(Stream stream, long total, Stream output)
        {
            byte[] buffer = new byte[65536];
            long received = 0;
            long lastReceived = 0;
            double speed = 0;
            Stopwatch watch = Stopwatch.StartNew();
            // A total of -1 (unknown) never equals received, so the loop runs until the stream
            // ends. A total of 0 skips the loop.
            while (!isCancel && received != total)
            {
                // Reads are capped at the remaining byte count, so nothing past the declared body
                // is consumed.
                int n = stream.Read(buffer, 0, total < 0 ? buffer.Length : (int)Math.Min(total - received, buffer.Length));
                if (n <= 0)
                {
                    if (total >= 0)
                    {
                        throw new IOException("连接在传输完成前关闭");
                    }
                    return;
                }
                output.Write(buffer, 0, n);
                received += n;
                if (watch.ElapsedMilliseconds >= 500)
                {
                    // Bytes per second over the last window of at least 500 ms: 300000 bytes in
                    // 600 ms gives 500000. The speed stays 0 during the first half second.
                    speed = (received - lastReceived) * 1000.0 / watch.ElapsedMilliseconds;
                    lastReceived = received;
                    watch.Restart();
                }
                WebClientDownloadEvent handler = DownloadProgressChanged;
                if (handler != null)
                {
                    handler(this, new DownloadEventArgs
                    {
                        totalBytes = total,
                        bytesReceived = received,
                        ReceiveProgress = total > 0 ? (double)received / total : 0,
                        receiveSpeed = speed
                    });
                }
            }
        }

        private void OnUpload(long length, long sent)
        {
            WebClientUploadEvent handler = UploadProgressChanged;
            if (handler != null)
            {
                // length is never 0, because the multipart head and tail are non-empty, so this
                // division is always defined.
                handler(this, new UploadEventArgs { totalBytes = length, bytesSent = sent, sendProgress = (double)sent / length });
            }
        }

        /// <summary>
        /// 读一行（去掉 CRLF）；连接已关闭且无数据时为 null
        /// </summary>
        private string ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            // Reads one byte at a time up to LF, dropping every CR; a final line without LF is
            // still returned.
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.WriteByte((byte)b);
                }
            }
            // null means the stream closed, while "" is a real empty line; the header loop stops
            // on either.
            return b < 0 && line.Length == 0 ? null : encoding.GetString(line.ToArray());
        }
    }
}
