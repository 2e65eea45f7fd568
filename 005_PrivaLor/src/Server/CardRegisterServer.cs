/*
 * Builds and sends one UDP card-registration packet: a 42-byte common header, then the sequence,
 * card type, a lift flag, an entry count of 1, the card number and, when lift bytes were given, 9
 * lift bytes. After the packet is handed to Send_Message.CreatUdpBuff, the static RegisterCarEvent
 * is raised with the constructor's values. GetLift turns an 18-character hex string into those 9
 * bytes.
 */
using System;
using System.Windows;
using ManagerCenter.Cls;

namespace PrivaLor.Server
{
    public class CardRegisterServer
    {
        private string cardtype;
        private uint cardnum;
        private uint sequence;
        private byte[] lift;
        private string remoteIp;


        public static event Action<string, uint, uint, byte[], string> RegisterCarEvent;


        public CardRegisterServer(string cardtype,uint cardnum,uint sequence,byte[] lift, string remoteIp)
        {
            this.cardtype = cardtype;
            this.cardnum = cardnum;
            this.sequence = sequence;
            this.lift = lift;
            this.remoteIp = remoteIp;

            if (lift != null)
            {
                var equip = Header.header.Change_IPToEquip(remoteIp);
            }
        }



        public void RegisterCardMethod(Send_Message.Udp_Pack_Delegate fun, Send_Message.Udp_Pack_ReceiveSuccess fun_success)
        {
            byte[] TBuf = new byte[42];
            byte[] Buf = new byte[1520];
            byte[] cardNum = new byte[4];

            TBuf = Header.header.CommonDataHead(remoteIp, (byte)CmdMain.CmdEnum.CMD_ADMIN.GetHashCode(), (byte)CmdMain.CmdEnum.CMD_ADMIN_CARD_REGISTER.GetHashCode(), (Int16)8);
            Array.Copy(TBuf, Buf, 42);

            // The sequence goes out low byte first at offset 42; only its low 16 bits are sent.
            byte sequence1 = (byte)(sequence >> 8);
            byte sequence2 = (byte)(sequence);


            int length = 42;

            //设置ID操作，根据ID大小进行拆分
            Buf[42] = sequence2;
            Buf[43] = sequence1;
            // Convert.ToByte parses cardtype as a decimal string such as "3" and throws for text
            // outside 0 to 255.
            Buf[44] = Convert.ToByte(cardtype);
            cardNum[0] = (byte)(cardnum >> 24);
            cardNum[1] = (byte)(cardnum >> 16);
            cardNum[2] = (byte)(cardnum >> 8);
            cardNum[3] = (byte)(cardnum);
            length += 5;

            // The card number occupies offsets 47 to 50, high byte first.
            Array.Copy(cardNum, 0, Buf, 47, 4);
            length += 4;

            if (lift != null)
            {
                Buf[45] = 1;
                Buf[46] = 1;
                // lift must hold at least 9 bytes; they fill offsets 51 to 59.
                Array.Copy(lift, 0, Buf, 51, 9);
                length += 9;
            }
            else
            {
                Buf[45] = 0;
                Buf[46] = 1;
            }
            // The body length after the header goes into offsets 40 and 41 low byte first: 9
            // without lift, 18 with it.
            Buf[40] = (byte)((length - 42) & 0xFF);
            Buf[41] = (byte)((length - 42) >> 8);

            //网络发送
            Send_Message.CreatUdpBuff(Buf, length, remoteIp,8300,3,1500,0, fun, fun_success);

            if (RegisterCarEvent != null)
            {
                RegisterCarEvent(cardtype, cardnum, sequence, lift, remoteIp);
            }




        }

        public static byte[] GetLift(string s)
        {
            byte[] arr = null;
            // Any length other than 18 returns null; for "0102030405060708FF" each pair becomes
            // one byte, giving 01 02 ... 08 FF, and a non-hex pair throws FormatException.
            if (s.Length == 18)
            {
                arr = new byte[9];
                int j = 0;
                for (int i = 0; i < 9; i++)
                {
                    arr[i] = Convert.ToByte(s.Substring(j, 2), 16);
                    j += 2;
                }
            }
            else
            {
                arr = null;
            }
            return arr;
        }






    }
}
