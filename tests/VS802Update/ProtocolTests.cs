using System;
using System.Linq;
using VS802_Update;
using Xunit;

namespace Intercom.Tests.VS802Update
{
    public class ProtocolTests
    {
        static byte[] Plain(Protocol.SEND_BUFF b) => b.buff.Take(b.len).ToArray();

        [Fact]
        public void V1xPacketsFlagTheFunctionCodeOnly()
        {
            byte[] addr = { 0x12, 1, 2, 3, 4, 5 };
            byte[] old = Plain(Protocol.Creat_UpdateStartAsk_Pack(new byte[4], addr, "M", "v.bin", "V0.0"));
            byte[] v14 = Plain(Protocol.Creat_UpdateStartAsk_Pack(new byte[4], addr, "M", "v.bin", "V1.4"));
            Assert.Equal(new byte[] { 0x01, 0x05 }, old.Skip(4).Take(2));
            Assert.Equal(new byte[] { 0x81, 0x05 }, v14.Skip(4).Take(2));
            Assert.Equal(old.Length, v14.Length);
            Assert.Equal(old.Length, old[6] | old[7] << 8);
            Assert.Equal(addr, old.Skip(24).Take(6));
        }

        [Fact]
        public void KeyIsInsertedAfterTheHeadAndCheckedOnReceipt()
        {
            byte[] plain = Plain(Protocol.Creat_UpdateProtocolAsk_Pack(new byte[] { 1, 2, 3, 4 }, "TRANSPORT=UDP\n", "V1.4"));
            byte[] keyed = Protocol.SEND_BUFF_Modify_V10(plain);
            Assert.Equal(plain.Length + 8, keyed.Length);
            Assert.Equal(Protocol.Calculate_ciphertext(plain), keyed.Skip(6).Take(8));
            Assert.Equal(plain, Protocol.RE_BUFF_Modify_V10(keyed, keyed.Length));

            keyed[13] ^= 1;
            Assert.Null(Protocol.RE_BUFF_Modify_V10(keyed, keyed.Length));

            byte[] old = Plain(Protocol.Creat_UpdateProtocolAsk_Pack(new byte[4], "Mode=UDP\n", "V0.0"));
            Assert.Same(old, Protocol.SEND_BUFF_Modify_V10(old));
            Assert.Equal(old, Protocol.RE_BUFF_Modify_V10(old, old.Length));
        }
    }
}
