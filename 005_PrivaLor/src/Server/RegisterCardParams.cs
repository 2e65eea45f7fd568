/*
 * One card entry for MulCardRegisterServer, which sends only Cardnum's low 32 bits and a Lift of
 * exactly 9 bytes.
 */
using PrivaLor.ComEnum;
using ManagerCenter.Cls;
using System.Windows;

namespace PrivaLor.Server
{
    public class RegisterCardParams
    {
        public int Cardtype { get; set; }
        public long Cardnum { get; set; }
        public uint Sequence { get; set; }
        public byte[] Lift { get; set; }
        public string RemoteIp { get; set; }

        public RegisterCardParams() { }

    }
}
