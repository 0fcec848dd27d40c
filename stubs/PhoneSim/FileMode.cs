using System;
using System.Threading.Tasks;

namespace PhoneSim
{
    public static class FileMode
    {
        public static Task<int> Upload(Phone phone, string file) => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
        public static Task<int> Download(Phone phone, string folder) => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
    }
}
