/*
 * Local network helpers: a reversible hex encoding for address text, checks on whether a port
 * (especially ProxyPort) is taken, lookup of the owning process from netstat output, and the list
 * of local IPv4 addresses. EncryptIP and DecrptyIP must stay exact mirrors: any change to one step
 * has to be undone, in reverse order, in the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace BaseData
{
    /// <summary>
    /// 本机地址、端口与地址编码
    /// </summary>
    public static class IpAddressHandler
    {
        /// <summary>
        /// 工作站代理服务的端口
        /// </summary>
        public const int ProxyPort = 8866;

        /// <summary>
        /// 编码 "ip[:port]"：每个字符异或 0x5A 再加上 7 倍位置，写成两位十六进制
        /// </summary>
        public static string EncryptIP(string ip)
        {
            StringBuilder result = new StringBuilder();
            byte[] bytes = Encoding.UTF8.GetBytes(ip ?? "");
            for (int i = 0; i < bytes.Length; i++)
            {
                // For "1" at position 0: 0x31 XOR 0x5A is 0x6B, plus 0, giving "6B". The byte cast
                // wraps sums above 255, and every input byte becomes exactly two hex digits.
                result.Append(((byte)((bytes[i] ^ 0x5A) + i * 7)).ToString("X2"));
            }
            return result.ToString();
        }

        /// <summary>
        /// 解码 EncryptIP 的结果
        /// </summary>
        public static string DecrptyIP(string text)
        {
            text = text ?? "";
            // An odd trailing character is ignored; a non-hex pair makes Convert.ToByte throw
            // FormatException.
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Undoes the steps in reverse order, subtracting and then XOR-ing; the inner byte
                // cast wraps negative differences back into 0–255.
                bytes[i] = (byte)((byte)(Convert.ToByte(text.Substring(i * 2, 2), 16) - i * 7) ^ 0x5A);
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 本机 TCP 或 UDP 端口是否已被占用
        /// </summary>
        public static bool IsUsePort(int port)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            // Local ends of open TCP connections count as well, so a port held only by an outgoing
            // connection is still reported as used.
            return properties.GetActiveTcpListeners().Any(p => p.Port == port)
                || properties.GetActiveUdpListeners().Any(p => p.Port == port)
                || properties.GetActiveTcpConnections().Any(c => c.LocalEndPoint.Port == port);
        }

        /// <summary>
        /// 工作站代理端口是否已被占用；占用时 procName 为占用进程名（查不到为 ""）
        /// </summary>
        public static bool IsUseProxyPort(ref string procName)
        {
            procName = "";
            if (!IsUsePort(ProxyPort))
            {
                return false;
            }
            try
            {
                // netstat -ano：每行最后一列为进程号
                ProcessStartInfo info = new ProcessStartInfo("netstat", "-ano") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using (Process netstat = Process.Start(info))
                {
                    foreach (string line in netstat.StandardOutput.ReadToEnd().Split('\n'))
                    {
                        string[] parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        int pid;
                        if (parts.Length > 2 && parts[1].EndsWith(":" + ProxyPort) && int.TryParse(parts[parts.Length - 1], out pid))
                        {
                            procName = Process.GetProcessById(pid).ProcessName;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // When netstat or the process lookup fails, the method still reports the port as
                // used, only without a name.
                procName = "";
            }
            return true;
        }

        /// <summary>
        /// 本机 IPv4 地址，非回环地址在前
        /// </summary>
        public static List<string> GetOrderIp()
        {
            // OrderBy is stable and false sorts before true, so non-loopback addresses come first
            // in interface order; Distinct drops addresses seen on several interfaces.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .OrderBy(a => IPAddress.IsLoopback(a))
                .Select(a => a.ToString())
                .Distinct()
                .ToList();
        }
    }
}
