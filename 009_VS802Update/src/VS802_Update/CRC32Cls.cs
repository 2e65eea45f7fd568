using System.IO;
using Force.Crc32;

namespace VS802_Update
{
    /// <summary>
    /// CRC-32 of a whole file (package Crc32.NET), which FileTask logs before a TCP transfer.
    /// </summary>
    public class CRC32Cls
    {
        public uint GetCRC32File(string path)
        {
            return Crc32Algorithm.Compute(File.ReadAllBytes(path));
        }
    }
}
