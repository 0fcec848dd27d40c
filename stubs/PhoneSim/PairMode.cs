using System;
using System.Threading.Tasks;

namespace PhoneSim
{
    public static class PairMode
    {
        public static Task<int> Pair(Phone phone, string path) => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
        public static Task<int> Discover(Phone phone) => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
    }
}
