/*
 * Abstract base with no state that declares what subclasses must implement: converting between ID
 * and IP byte arrays, checking a received MesInfo frame, building a multicast address, producing
 * and checking ID encryption data, and exposing a public header.
 */
namespace ManagerCenter.Data
{
    using System;

    public abstract class ArithmeticStategy
    {
        protected ArithmeticStategy()
        {
        }

        public abstract bool CheckIdEncrypt(byte[] encrypt, byte[] Clipher, byte[] devAddr, byte[] idCode);
        public abstract byte[] Change_IDToIP(byte[] _ID);
        public abstract byte[] Change_IDToIPWithException(byte[] _ID);
        public abstract byte[] Change_IPToID(byte[] Dest_IP);
        public abstract bool FrameCheck(MesInfo revmsg);
        public abstract byte[] Get_MulticastIP(int Type, int Num, byte[] ID);
        public abstract void GetIdEncryptAndClipher(byte[] outEncrypt, byte[] Clipher, byte[] devAddr, byte[] idCode);

        public abstract byte[] PublicHead { get; }
    }
}
