// Stand-in for the maker's update, feedback, user-data and analytics servers.
//   dotnet run --project stubs/VendorServer -- <port> <folder>
using System;

namespace VendorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        }
    }
}
