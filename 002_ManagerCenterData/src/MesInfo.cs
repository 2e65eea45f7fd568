/*
 * Holds a datagram's bytes, port and remote IP; ToString prints the bytes as space-separated hex,
 * e.g. {0x0A, 0xFF} → "0A FF", or prints "null".
 */
namespace ManagerCenter.Data
{
    using System;

  public class MesInfo
    {
        public byte[] data;
        public int port;
        public string remoteIP;
        public override string ToString()
        {
            return string.Format("remoteIP={0},data={1},port={2}", remoteIP, data != null?string.Join(" ", Array.ConvertAll<byte, string>(data, d => d.ToString("X2"))):"null", port);
        }
    }
}
