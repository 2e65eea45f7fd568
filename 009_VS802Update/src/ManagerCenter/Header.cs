using System;
using GalvaNo.UpdateProtocol;

namespace ManagerCenter
{
    /// <summary>
    /// Builds the 42-byte head of the UDP 8300 command protocol as CommandHead lays it out: public head,
    /// destination and source address, random code, cipher, command (function, sub-command) and data length.
    /// Used by 008 (UpdateManage, PushResource) and by 005's Header.
    /// </summary>
    public class Header
    {
        public static byte[] PublicHead = new CommandHead().PublicHead;

        /// <summary>len is the whole packet length, head included (callers pass payload + 42).</summary>
        public byte[] CommonDataHead(byte[] dstAddr, byte fun, byte cmd, short len)
        {
            CommandHead head = new CommandHead();
            Array.Copy(PublicHead, head.PublicHead, head.PublicHead.Length);
            Array.Copy(dstAddr, head.dstAddr, head.dstAddr.Length);
            head.commandCode[0] = fun;
            head.commandCode[1] = cmd;
            head.dataLen = len - head.headerLen;
            byte[] bytes = new byte[head.headerLen];
            Array.Copy(head.udpHeadByte, bytes, bytes.Length);
            return bytes;
        }
    }
}
