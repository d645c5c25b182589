// Stand-in for every web server the client calls: the console program,
// `mono StubServer.exe <port> <data folder>`, printing one line a request.
using System;
using System.Threading;

namespace StubServer
{
    /// <summary>
    /// Starts the server and runs until killed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Arguments: the port (0 = any free one) and the data folder.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono StubServer.exe <port> <data folder>");
                return 1;
            }
            Server server = new Server(port, args[1]);
            server.Start();
            Console.WriteLine("StubServer listening on 127.0.0.1:" + server.Port + ", data in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
