using System;
using System.Threading.Tasks;

namespace PhoneSim
{
    public static class MirrorMode
    {
        public static Task<int> Run(Phone phone, bool drop) => throw new NotImplementedException("Phone-to-PC mirroring: the phone's screen and sound play in a render window, with its tools");
    }
}
