// Stand-in for the account API server (not the real service): starts ApiServer on the loopback
// prefix given on the command line, e.g. `mono TorsalorApi.exe http://127.0.0.1:8080/`.
using System;
using System.Threading;

namespace TorsalorApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !args[0].EndsWith("/"))
            {
                Console.Error.WriteLine("Usage: TorsalorApi.exe http://127.0.0.1:PORT/");
                return 1;
            }

            var server = new ApiServer();
            server.Start(args[0]);
            Console.WriteLine($"Stand-in account API listening on {args[0]} (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
