/*
 * Builds and sends one UDP packet that registers several cards at once: the 42-byte common header,
 * the sequence low byte first, card type, lift flag and card count, then one entry per card with a
 * 4-byte big-endian card number followed by 9 lift bytes when the flag is 1.
 */
using PrivaLor.ComEnum;
using ManagerCenter.Cls;
using System;
using System.Windows;

namespace PrivaLor.Server
{
    public class MulCardRegisterServer
    {
        private int cardtype;
        private uint sequence;
        private string remoteIp;
        private RegisterCardParams[] cards;

        public static event Action<string, uint, uint, byte[], string> RegisterCarEvent;

        private int is_lift = 0;//是否带上梯口信息
        public MulCardRegisterServer(RegisterCardParams[] cards, int cardtype, int is_lift, uint sequence, string remoteIp)
        {
            this.cards = cards;
            this.is_lift = is_lift;
            this.cardtype = cardtype;
            this.sequence = sequence;
            this.remoteIp = remoteIp;
        }



        public void RegisterCardMethod(Send_Message.Udp_Pack_Delegate fun, Send_Message.Udp_Pack_ReceiveSuccess fun_success)
        {
            byte[] TBuf = new byte[42];
            byte[] Buf = new byte[1520];
            byte[] cardNum = new byte[4];

            TBuf = Header.header.CommonDataHead(remoteIp, (byte)CmdMain.CmdEnum.CMD_ADMIN.GetHashCode(), (byte)CmdMain.CmdEnum.CMD_ADMIN_CARD_REGISTER.GetHashCode(), (Int16)8);
            Array.Copy(TBuf, Buf, 42);

            byte sequence1 = (byte)(sequence >> 8);
            byte sequence2 = (byte)(sequence);


            int length = 42;

            //设置ID操作，根据ID大小进行拆分
            Buf[42] = sequence2;
            Buf[43] = sequence1;
            Buf[44] = Convert.ToByte(cardtype);
            Buf[45] = Convert.ToByte(is_lift); //此参数是7.1.3接口的新规则，是否有梯口机信息 0没有 1有
            // Entries are 4 bytes without lift and 13 with it; any nonzero is_lift selects 13,
            // while lift bytes are copied only when it equals 1.
            int is_add_len = is_lift== 0 ? 4 : 13; 
            int loopCount = cards.Length;
            // The count is one byte, and the 1520-byte buffer holds 47 + 13 × n bytes, so at most
            // 113 entries fit with lift data.
            Buf[46] = (byte)loopCount;
            // Body length after the header, low byte first: three cards with lift give 47 + 39 −
            // 42 = 44.
            Buf[40] = (byte)((47 + is_add_len * loopCount - 42) & 0xFF);
            Buf[41] = (byte)((47 + is_add_len * loopCount - 42) >> 8);
            //遍历赋值 括号外部：表示第几条数据 括号内部 表示的位偏移量 括号外_括号内
            for (int i = 0; i < cards.Length; i++)
            {
                    // Cardnum is a long; only its low 32 bits are sent.
                    cardNum[0] = (byte)(cards[i].Cardnum>> 24);
                    cardNum[1] = (byte)(cards[i].Cardnum >> 16);
                    cardNum[2] = (byte)(cards[i].Cardnum >> 8);
                    cardNum[3] = (byte)(cards[i].Cardnum);
                    Array.Copy(cardNum, 0, Buf, 47 +(i * is_add_len), cardNum.Length);
                if(is_lift == 1)
                {
                    byte[] lift = new byte[9];
                    // A missing lift, or one not exactly 9 bytes long, is sent as 9 zero bytes.
                    if (cards[i].Lift != null && cards[i].Lift.Length == 9)
                    {
                        lift = cards[i].Lift;
                    }
                    Array.Copy(lift, 0, Buf, 47 + (i * is_add_len) + 4, lift.Length);
                }
            }

            length = 47 + is_add_len * loopCount;

            Send_Message.CreatUdpBuff(Buf, length, remoteIp, 8300, 3, 1500, 0, fun, fun_success);
        }

    }
}
