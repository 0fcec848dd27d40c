// Stand-in for the GarroTra TV receiver app.
//   dotnet run --project stubs/TvSim -- <http-port> <mirror-port> [--refuse]
using System;

namespace TvSim
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        }
    }
}
