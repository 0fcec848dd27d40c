// Stand-in for the maker's update, feedback, user-data and analytics servers.
//   dotnet run --project stubs/VendorServer -- <port> <folder>
using System;
using System.Threading;

namespace VendorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: VendorServer <port> <folder>");
                return 2;
            }
            var server = new Server(args[1], port);
            server.Start();
            Console.WriteLine($"ServerBaseUrl: {server.BaseUrl}  (Ctrl+C stops)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
