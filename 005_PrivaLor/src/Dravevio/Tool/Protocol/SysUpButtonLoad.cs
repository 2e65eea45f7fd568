/*
 * Reads the key table from the device over the serial link and appends it to the caller's
 * ButtonInfo collection. runAsync sends one read request built by fnReadOne under command 81 and
 * waits for an 0xD1 reply. If the reply's header bytes match, each of its 36 data bytes becomes
 * one row. Progress shows in a ProgressMonitor, and the run ends by re-enabling MainFrame.f,
 * setting ConfigUserList.ComUserdInConfig to "unuse" and closing the port. The other helpers parse
 * length-prefixed records, measure zero-terminated two-byte text, and send erase and count
 * commands that reset the port once when sending fails.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PrivaLor.Dravevio.Tool.Common;
using PrivaLor.Model;
using LightningUpgrade;
using System.Windows;
using PrivaLor.Dravevio.Global;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class SysUpButtonLoad
    {
        /// <summary>
        /// The text is read when the object is created and is shown when both read attempts get no
        /// reply.
        /// </summary>
        private string msgNoAck = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
 
        /// <summary>
        /// Parsed rows are added to this collection itself, and runAsync does not empty it first.
        /// Calling clearTable beforehand avoids appending a second set.
        /// </summary>
        private ObservableCollection<ButtonInfo> Threadtable = null;

        /// <summary>
        /// Only 255 performs the read.
        /// </summary>
        private int uploaderDataType = 0;

        public SysUpButtonLoad(ObservableCollection<ButtonInfo> table, int type)
        {
            Threadtable = table;
            this.uploaderDataType = type;
        }

        //////////
        //协议解析
        ////////////

        private byte[,] fnGetGuUartConfigParaNum(byte[] recvBuff, out int para_count)
        {
            // Splits a reply into length-prefixed records starting at index 14, with a byte budget
            // of (recvBuff[2] & 0x7f) - 3. The first pass counts records to size the array. The
            // second pass copies each record, length byte included, into its own 128-byte row. For
            // example, recvBuff[2]=0x0A gives a budget of 7. A record of length 2 at index 14 uses
            // 3 bytes, and one of length 3 at 17 uses 4, so para_count is 2.
            byte[,] temp = null;
            int num = 0;
            int num2 = recvBuff[2] & 0x7f;
            int num3 = num2 - 3;
            int i = 14;
            while (num3 > 0)
            {
                num3 -= recvBuff[i] + 1;
                i += recvBuff[i] + 1;
                num++;
                // Each pass stops once the offset reaches 128, even if budget remains.
                if (i >= 128)
                {
                    break;
                }
            }
            para_count = num;
            temp = new byte[num, 128];
            num = 0;
            num2 = recvBuff[2] & 0x7f;
            num3 = num2 - 3;
            i = 14;
            while (num3 > 0)
            {
                for (int k = 0; k < recvBuff[i] + 1; k++)
                {
                    temp[num, k] = recvBuff[i + k];
                }
                num3 -= recvBuff[i] + 1;
                i += recvBuff[i] + 1;
                num++;
                if (i >= 128)
                {
                    break;
                }
            }
            return temp;
        }

        private int GetUnicodeByteLength(byte[] code, int offset)
        {
            // Returns the number of bytes before the first 00 00 pair at an even distance from
            // offset, looking at most 64 bytes ahead. A null array gives 0. For example, 00 41 00
            // 42 00 00 gives 4, and no pair within range gives 64.
            if (code == null)
            {
                return 0;
            }
            int i;
            for (i = 0; i < 64; i += 2)
            {
                if (i > 64)
                {
                    break;
                }
                if (code[i + offset] == 0 && code[i + 1 + offset] == 0)
                {
                    break;
                }
            }
            return i;
        }

        ///////
        //功能性方法
        ///////

        private int fnFlasErase(int TARGETID)
        {
            // Sends the same erase command 1,2,target as the download side. On -1, it resets the
            // port once and resends.
            byte[] cmd = new byte[3];
            cmd[0] = 1;
            cmd[1] = 2;
            cmd[2] = (byte)TARGETID;
            int val = SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, cmd);
            if (-1 == val)
            {
                string ComName = SerialOperate.getStr_Com();
                LogWrite.Add_log_common("Restart------------------------- " + ComName + "\n\r");
                SerialOperate.Comm.ResetSerialPort(ComName);
                val = SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, cmd);
            }
            return val;
        }

        private int fnReadCnt(int TARGETID)
        {
            // Has the same shape and port-reset retry as the erase, with opcode 3 in place of 2.
            byte[] cmd = new byte[3];
            cmd[0] = 1;
            cmd[1] = 3;
            cmd[2] = (byte)TARGETID;
            int val = SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, cmd);
            if (-1 == val)
            {
                string ComName = SerialOperate.getStr_Com();
                LogWrite.Add_log_common("Restart------------------------- " + ComName + "\n\r");
                SerialOperate.Comm.ResetSerialPort(ComName);
                val = SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, cmd);
            }
            return val;
        }

        private int fnReadOne(int startAddr, int len)
        {
            // Builds the read request: 1, then startAddr+7 as high and low byte, then the length.
            // The fifth byte stays 0. Addition binds tighter than the shift, so startAddr 0 gives
            // 1, 0, 7, len.
            byte[] array = new byte[5];
            int num = 0;
            array[num++] = 1;
            array[num++] = (byte)(7 + startAddr >> 8);
            array[num++] = (byte)(7 + startAddr & 0xFF);
            array[num++] = (byte)len;
            return SerialOperate.sendMsg(81, WelnonorCMD.DestAdd, array);
        }

        public static ObservableCollection<ButtonInfo> clearTable(ObservableCollection<ButtonInfo> table)
        {
            // Empties the collection in place and returns the same instance.
            table.Clear();
            return table;
        }

        //此方法是线程启动入口
        //Read ButtonInfo Data From Slave
        public async Task runAsync()
        {
            // Any type other than 255 only resets the shared flag.
            switch (this.uploaderDataType)
            {
                case 255:
                    //读取操作

                    ObservableCollection<ButtonInfo> defaultModel = this.Threadtable;
                    // A single request covers all 36 keys, so the loop and the progress range each
                    // have one step.
                    int cnt = 1;
                    ProgressMonitor dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("msgUpLoadingKeyConfig"),
                      string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled")+"0/{0}", cnt), 0, cnt);

                    // 设置延时时间毫秒
                    dialog.setMillisToDecideToPopup(0);

                    // 设置进度条标记位置 
                    dialog.setProgress(0);

                    // 进度模似框,显示 
                    dialog.Show();

                    for (int i = 0; i < cnt; i++)
                    {
                        int id = i + 1;
                        int sendCount = 2;
                        while (sendCount-- > 0)
                        {
                            // Reads 36 bytes from address 0. The loop allows two tries, with a
                            // 3000 ms wait each, before giving up.
                            fnReadOne(0, 36);
                            CodeStruct TheAckData = await AssignProtocol_M.getKeyValueAsync(0xD1, WelnonorCMD.DestAdd, 3000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                            if (TheAckData == null && 0 == sendCount)
                            {
                                System.Windows.MessageBox.Show(MainFrame.f, msgNoAck);
                                MainFrame.f.enable();
                                ConfigUserList.ComUserdInConfig = "unuse";
                                SerialOperate.closePort();
                                return;
                            }
                            else if (TheAckData == null && sendCount > 0)
                            {
                                continue;
                            }

                            // The reply is accepted only when byte 11 is 0x01 and byte 14 is 0x24
                            // (36). Otherwise nothing is added and no error is shown.
                            if (TheAckData.Data[0 + 11] == 0x01 && TheAckData.Data[3 + 11] == 0x24)
                            {
                                int byteCount = TheAckData.Data[3 + 11];
                                Byte[] Addr = new Byte[36];
                                // The 36 data bytes start at byte 15 of the reply.
                                Array.Copy(TheAckData.Data, 12 + 3, Addr, 0, byteCount);
                                for (int j = 0; j < Addr.Length; j++)
                                {
                                    ButtonInfo buttonInfo = new ButtonInfo();
                                    // Row j gets an ID from "01" to "36", an empty Build, and its
                                    // byte as a three-digit Room, so 7 becomes "007".
                                    buttonInfo.ID = string.Format("{0:D2}", j + 1);
                                    buttonInfo.Build = string.Empty;
                                    buttonInfo.Room = (Addr[j]).ToString("D3");
                                    defaultModel.Add(buttonInfo);
                                }
                            }
                            break;
                        }


                        string str = string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "{0}/{1}", (i + 1) > cnt ? cnt : (i + 1), cnt);

                        dialog.setNote(str);

                        dialog.setProgress(i + 1);

                        // Cancelling keeps any rows already added and returns without closing the
                        // dialog.
                        if (dialog.isCanceled() == true)
                        {
                            MainFrame.f.enable();
                            ConfigUserList.ComUserdInConfig = "unuse";
                            SerialOperate.closePort();
                            return;
                        }
                        if (i + 1 >= cnt)
                        {
                            break;
                        }
                        await Task.Delay(1);
                    }
                    if (dialog.isCanceled() == false)
                    {
                        dialog.Close();
                    }
                    MainFrame.f.enable();

                    MainFrame.f.enable();
                    // These steps repeat the reset just above it; each repeat sets the same state
                    // again.
                    ConfigUserList.ComUserdInConfig = "unuse";
                    SerialOperate.closePort();
                    
                    MainFrame.f.enable();
                    ConfigUserList.ComUserdInConfig = "unuse";
                    SerialOperate.closePort();
                    break;
                default:
                    ConfigUserList.ComUserdInConfig = "unuse";
                    break;
            }//End Switch
        }//End runAsync
    }
}
