// Stand-in for Microsoft SQL Server: command line entry point.
using System;
using System.Linq;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <databaseFile> <sqlFile>...");
                return 2;
            }
            var server = new TdsServer(args[1], args.Skip(2).ToArray());
            int port = server.Start(int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            // Runs until the process is killed; it has no shutdown command.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
