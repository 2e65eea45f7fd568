/*
 * Reads the user table of a device over the serial link and fills an ObservableCollection of
 * UserInfo rows. When the type is 0xff, runAsync runs up to three phases in order: names first,
 * then passwords and cards only when PUB_NOW_PROTOCOL is 1. Each phase asks for a record count
 * with fnReadCnt, then requests records one id at a time with fnReadOne and awaits each 0xD0 reply
 * through AssignProtocol_M.getKeyValueAsync. fnGetGuUartConfigParaNum splits each reply into
 * records, and the later phases merge into rows by physical address. Every exit of the 0xff case
 * re-enables MainFrame.f and sets ComUserdInConfig to "unuse".
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool.Common;
using PrivaLor.Model;
using PrivaLor.Util;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class SysUpLoad
    {
        /// <summary>
        /// The message shown when the device gives no reply, read from resources once per instance.
        /// </summary>
        string msgNoAck = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");

        /// <summary>
        /// The collection the upload fills. runAsync also refers to it as defaultModel, so both
        /// names reach the same rows.
        /// </summary>
        private ObservableCollection<PrivaLor.Model.UserInfo> Threadtable = null;

        /// <summary>
        /// Only 0xff starts an upload; any other value just resets ComUserdInConfig.
        /// </summary>
        private int uploaderDataType = 0;

        public SysUpLoad(ObservableCollection<PrivaLor.Model.UserInfo> table, int type)
        {
            Threadtable = table;
            uploaderDataType = type;
        }

        /// <summary>
        /// Splits a reply into length-prefixed records. Byte 2 masked with 0x7F is the packet
        /// length, and that minus 3 is the payload budget. Records start at offset 14, each a
        /// length byte L followed by L bytes, so each one takes L + 1. Example: byte 2 = 0x1A gives
        /// 26 and a budget of 23. A record with L = 10 at offset 14 leaves 12 and moves to 25, and
        /// one with L = 11 there leaves 0, so there are two rows.
        /// </summary>
        private byte[,] fnGetGuUartConfigParaNum(byte[] recvBuff, out int para_count)
        {
            byte[,] temp_buff = null;
            int count = 0;
                      
            int i;
            int pack_len = (recvBuff[2] & (0x7f));
            int len = pack_len - 3;
            int ii = 14;

            // The first pass only counts records, stopping when the budget runs out, the buffer
            // ends or the offset reaches 128.
            while (len > 0 && ii < recvBuff.Length)
            {           
                len = len - (recvBuff[ii] + 1);
                ii = ii + (recvBuff[ii] + 1);
                count++;
                if (ii >= 128)
                {
                    break;
                }
            }

            para_count = count;
            // Sized from the first pass's count, so the second pass fills at most para_count rows
            // of 128 bytes each.
            temp_buff = new byte[count, 128];
            count = 0;
            pack_len = (recvBuff[2] & (0x7f));
            len = pack_len - 3;
            ii = 14;

            // Same walk as the first pass, also bounded by para_count so it never writes past the
            // allocated rows.
            while (len > 0 && ii < recvBuff.Length && count < para_count)
            {
                // Copies at most L + 1 bytes, length byte included, and no more than 128 or than
                // remain in the buffer, so a short reply cannot read past its end.
                int itemLen = Math.Min(recvBuff[ii] + 1, Math.Min(128, recvBuff.Length - ii));
                for (i = 0; i < itemLen; i++)
                {
                    temp_buff[count, i] = recvBuff[ii + i];
                }
               
                len = len - (recvBuff[ii] + 1);
                ii = ii + (recvBuff[ii] + 1);
                count++;
                if (ii >= 128)
                {
                    break;
                }
            }

            return temp_buff;
        }
        /// <summary>
        /// Returns the byte length of a UTF-16 string starting at offset, found by stepping two
        /// bytes at a time until a 00 00 pair. The scan stops at 128 bytes or when no full pair
        /// remains, and null input gives 0. Example: 00 41 00 42 00 00 at the offset returns 4. In
        /// a 128-byte row with offset 5, the result is at most 122.
        /// </summary>
        private int GetUnicodeByteLength(byte[] code, int offset)
        {
            if (code == null)
            {
                return 0;
            }
            int i = 0;

            for (i = 0; i < 128 && i + 1 + offset < code.Length; i += 2)
            {
                if (i > 128)
                {
                    break;
                }
                else
                {
                    if ((code[i + offset] == 0) && (code[i + 1 + offset] == 0))
                    {
                        break;
                    }
                }
            }
            return i;
        }


        /// <summary>
        /// Sends 0x01 0x02 and the target id with command 0x50. If sendMsg returns -1, the port
        /// named by getStr_Com is reset and the send is tried once more, and the second result is
        /// returned as it is.
        /// </summary>
        int fnFlasErase(int TARGETID)
        {
            //查询命令
            byte[] content = new byte[3];
            content[0] = 0x01;//操作命令
            content[1] = 0x02;
            content[2] = (byte)TARGETID;

            int sendCount = SerialOperate.sendMsg(0x50, WelnonorCMD.DestAdd, content);
            if (sendCount == -1)
            {
                // 打开uartcomm
                string portName = SerialOperate.getStr_Com();
                LogWrite.Add_log_common("Restart------------------------- " + portName + "\n\r");
                SerialOperate.Comm.ResetSerialPort(portName);
                sendCount = SerialOperate.sendMsg(0x50, WelnonorCMD.DestAdd, content);
            }

            return sendCount;
        }

        /// <summary>
        /// Asks for the record count of table TARGETID with 0x01 0x03 target, using the same reset
        /// and single retry as fnFlasErase. runAsync passes 18, 20 and 22, which are 0x12, 0x14 and
        /// 0x16, the codes it then expects at Data[13] of the reply.
        /// </summary>
        int fnReadCnt(int TARGETID)
        {
            //查询命令
            byte[] content = new byte[3];
            content[0] = 0x01;//操作命令
            content[1] = 0x03;
            content[2] = (byte)TARGETID;
            int sendCount = SerialOperate.sendMsg(0x50, WelnonorCMD.DestAdd, content);
            if (sendCount == -1)
            {
                // 打开uartcomm
                string portName = SerialOperate.getStr_Com();
                LogWrite.Add_log_common("Restart------------------------- " + portName + "\n\r");
                SerialOperate.Comm.ResetSerialPort(portName);
                sendCount = SerialOperate.sendMsg(0x50, WelnonorCMD.DestAdd, content);
            }

            return sendCount;
        }

        /// <summary>
        /// Requests record id from table TARGETID. The id is sent high byte first in content[4] and
        /// content[5], so id 300 goes out as 0x01 0x2C. Unlike fnReadCnt, a -1 from sendMsg is
        /// returned with no port reset or retry.
        /// </summary>
        int fnReadOne(int id, int TARGETID)
        {
            //查询命令
            byte[] content = new byte[7];
            content[0] = 0x01;//操作命令
            content[1] = 0x03;
            content[2] = (byte)TARGETID;
            content[3] = 0x03;
            content[4] = (byte)((id & 0xFF00) >> 8);
            content[5] = (byte)((id & 0x00FF));
            content[6] = 0x40;
            int sendCount = SerialOperate.sendMsg(0x50, WelnonorCMD.DestAdd, content);

            return sendCount;
        }


        /// <summary>
        /// Empties the given collection in place and returns the same instance.
        /// </summary>
        public static ObservableCollection<PrivaLor.Model.UserInfo> clearTable(ObservableCollection<PrivaLor.Model.UserInfo> table)
        {
            table.Clear();
            return table;
        }

        public async Task runAsync()
        {
            switch (uploaderDataType)
            {
                case 0xff:
                    ObservableCollection<PrivaLor.Model.UserInfo> defaultModel = Threadtable;

                    
                    int tableUserNameCount = 0;
                    int tablePassword = 0;
                    int tableUserCardCount = 0;
                    bool admincardIsExist = false;
                    int cnt = 0;
             
                    // The send result is ignored, so a failed send shows up only as a null reply
                    // after the wait below.
                    fnReadCnt(18);
                    // Waits up to a limit of 3000 for a 0xD0 reply, timed from now. A null result
                    // means nothing matched in time, and the upload ends with an error box.
                    var ReadAckData = await AssignProtocol_M.getKeyValueAsync(0xD0, WelnonorCMD.DestAdd, 3000, new TimeSpanHelper().GetTimeSpanReturnInt64());
                    if (ReadAckData == null)
                    {
                        Console.WriteLine(string.Format("---wait ack fail!----------\n"));

                        string title = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                        MessageBox.Show(MainFrame.f, msgNoAck, title, MessageBoxButton.OK, MessageBoxImage.Error);

                        MainFrame.f.enable();
                        ConfigUserList.ComUserdInConfig = "unuse";
                        return;
                    }

                    Console.WriteLine(string.Format("---wait ack ok!----------\n"));            

                    // The count is taken only when the low nibble of Data[12] is 3 and Data[13]
                    // echoes table 0x12; otherwise cnt stays 0 and the name loop is skipped.
                    // Data[15] and Data[16] form it high byte first, so 0x01 0x2C gives 300.
                    if (((ReadAckData.Data[12]& 0x0F) == 0x03) && (ReadAckData.Data[13] == 0x12))
                    {
                        cnt = ReadAckData.Data[15] & 0xff;
                        cnt = cnt << 8;
                        cnt = cnt | (ReadAckData.Data[16] & 0xff);
                    }

                    tableUserNameCount = cnt;

                    if (cnt > 0)
                    {
                        // The dialog runs from 0 to cnt and shows progress as done/total.
                        ProgressMonitor dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("SysUpLoadingUsername"), string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "0/{0}", cnt), 0, cnt);
                        dialog.setMillisToDecideToPopup(0);
                        dialog.setProgress(0);
                        dialog.Show();

                        // i is the record index and the request id is i + 1. One reply may hold
                        // several records, so i can jump ahead inside the loop.
                        for (int i = 0; i < cnt; i++)
                        {
                            int id = i + 1;
                            // Two attempts per record. The post-decrement leaves sendCount at 1 on
                            // the first try and 0 on the second, so a null reply on the first try
                            // retries, and one on the second ends the upload and closes the port.
                            int sendCount = 2;

                            while (sendCount-- > 0)
                            {
                                fnReadOne(id, 0x10);
                                var TheAckData = await AssignProtocol_M.getKeyValueAsync(0xD0, WelnonorCMD.DestAdd, 3000, new TimeSpanHelper().GetTimeSpanReturnInt64());
                                if (TheAckData == null && sendCount == 0)
                                {
                                    Console.WriteLine(string.Format("---wait ack fail!----------\n"));

                                    MessageBox.Show(MainFrame.f, msgNoAck);
                                    MainFrame.f.enable();
                                    ConfigUserList.ComUserdInConfig = "unuse";
                                    SerialOperate.closePort();
                                    return;
                                }
                                if (TheAckData == null && sendCount > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("---wait ack ok!----------\n"));

                                    // A reply whose type or table code doesn't match is not
                                    // parsed. The loop breaks and moves on to the next id, so that
                                    // record is skipped.
                                    if (((TheAckData.Data[12] & 0x0F) == 0x03) && (TheAckData.Data[13] == 0x10))
                                    {

                                        int para_count;
                                        byte[,] Para = fnGetGuUartConfigParaNum(TheAckData.Data, out para_count);

                                        int cntCur = para_count;
                                        for (int j = 0; j < cntCur; j++)
                                        {
                                            int len = Para[j, 0] - 4;

                                            // Copies the row into a flat array so
                                            // GetUnicodeByteLength can scan it.
                                            byte[] pointsNew = new byte[128];
                                            for (int iii = 0; iii < pointsNew.Length; iii++)
                                                pointsNew[iii] = Para[j, iii];

                                            // Offset 5 in the row, just after the address at
                                            // offsets 3 and 4, is where the name text starts.
                                            // The length is capped at 84 bytes, which is 42 UTF-16
                                            // characters.
                                            len = GetUnicodeByteLength(pointsNew, 5);
                                            if (len > 84)
                                            {
                                                len = 84;
                                            }


                                            // name gets exactly len bytes, so the decoded text
                                            // carries none of the terminator's zero bytes.
                                            byte[] name = new byte[len];
                                            byte[] indoorAdd = new byte[2];

                                            indoorAdd[0] = Para[j, 3];
                                            indoorAdd[1] = Para[j, 4];

                                            for (int iii = 0; iii < len; iii++)
                                                name[iii] = Para[j, 5 + iii];


                                            string res = null;
                                            //UTF-16:表示2位。UTF-16BE表示正序，对应Unicode。UTF-16LE表示倒叙。大端小端。
                                            try
                                            {
                                                // A decode failure is logged and leaves res null, so
                                                // a row with a valid address is still added, with a
                                                // null name.
                                                res = System.Text.Encoding.GetEncoding("UTF-16BE").GetString(name);
                                            }
                                            catch (Exception se)
                                            {
                                                Console.WriteLine(se.Message + se.ToString());
                                                LogWrite.Add_log_unusual(se.StackTrace);
                                            }

                                            // The address is read high byte first. Records with
                                            // 0x0000 or 0xFFFF are not stored.
                                            int addres = indoorAdd[0] & 0xff;
                                            addres = addres << 8;
                                            addres = addres | (indoorAdd[1] & 0xff);

                                            if (addres != 0xFFFF && addres != 0x00)
                                            {
                                                var userInfo = new PrivaLor.Model.UserInfo();


                                                // IDs are the next row number padded to four digits,
                                                // so with 12 rows the new one gets 0013.
                                                userInfo.ID = string.Format("{0:D4}", Threadtable.Count() + 1);
                                                userInfo.Floor = string.Empty;
                                                // PUB_NOW_PROTOCOL 1 formats the address with
                                                // fnPhyAddToString; other values use
                                                // fnPhyAddBCDToString.
                                                if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
                                                {
                                                    userInfo.PhysicalAddress = GlobalUtil.fnPhyAddToString(indoorAdd);                                               
                                                }
                                                else
                                                {
                                                   
                                                    userInfo.PhysicalAddress = GlobalUtil.fnPhyAddBCDToString(indoorAdd);
                                                }
                                                userInfo.UserName1 = res;
                                                defaultModel.Add(userInfo);
                                               
                                            }

                                            res = null;
                                        }

                                        // Skips the records this reply already carried. With i = 0
                                        // and three records, i becomes 2, the loop's i++ makes it
                                        // 3, and the next request asks for id 4.
                                        if (cntCur > 0)
                                        {
                                            i = i + cntCur - 1;
                                        }

                                        break;



                                    }

                                    break;
                                }

                            }

                            // i can pass cnt after a multi-record jump, so the count shown is
                            // capped at cnt.
                            string str = string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "{0}/{1}", i + 1 > cnt ? cnt : i + 1, cnt);
                            dialog.setNote(str);
                            dialog.setProgress(i + 1);
                            // Cancelling ends the whole upload here and closes the port.
                            if (dialog.isCanceled())
                            {
                                MainFrame.f.enable();
                                ConfigUserList.ComUserdInConfig = "unuse";
                                SerialOperate.closePort();
                                return;
                            }

                            // Leaves the loop once the last record is reached; otherwise it yields
                            // for 1 ms before the next request.
                            if ( i + 1 >= cnt)
                            {
                                break;
                            }
                            else
                            {
                                await Task.Delay(1);
                            }
                        }

                        if(!dialog.isCanceled())
                        {
                            dialog.Close();
                        }

                        MainFrame.f.enable();
                    }
                    // Only protocol 1 goes on to passwords and cards; other values finish after
                    // the names.
                    if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL != 1)
                    {
                       
                        MainFrame.f.enable();
                        ConfigUserList.ComUserdInConfig = "unuse";
                        break;
                    }

                    // Password phase: it counts table 0x14 (20), then reads records from table
                    // 0x15.
                    cnt = 0;
                    //query

                    fnReadCnt(20);
                    ReadAckData = await AssignProtocol_M.getKeyValueAsync(0xD0, WelnonorCMD.DestAdd, 3000, new TimeSpanHelper().GetTimeSpanReturnInt64());
                    if (ReadAckData == null)
                    {
                        Console.WriteLine(string.Format("---wait ack fail!----------\n"));

                       

                        string title = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                        MessageBox.Show(MainFrame.f, msgNoAck, title, MessageBoxButton.OK, MessageBoxImage.Error);

                        MainFrame.f.enable();
                        ConfigUserList.ComUserdInConfig = "unuse";
                        return;
                    }

                    Console.WriteLine(string.Format("---wait ack ok!----------\n"));

                    if (((ReadAckData.Data[12] & 0x0F) == 0x03) && (ReadAckData.Data[13] == 0x14))
                    {
                        cnt = ReadAckData.Data[15] & 0xff;
                        cnt = cnt << 8;
                        cnt = cnt | (ReadAckData.Data[16] & 0xff);
                    }

                    tablePassword = cnt;
                    if (cnt > 0)
                    {
                        ProgressMonitor dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("SysUpLoadingPassword"), string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "0/{0}", cnt), 0, cnt);
                        dialog.setMillisToDecideToPopup(0);
                        dialog.setProgress(0);
                        dialog.Show();

                        for (int i = 0; i < cnt; i++)
                        {
                            int sendCount = 2;
                            int id = i + 1;
                            while (sendCount-- > 0)
                            {
                                fnReadOne(id, 0x15);

                                var TheAckData = await AssignProtocol_M.getKeyValueAsync(0xD0, WelnonorCMD.DestAdd, 3000, new TimeSpanHelper().GetTimeSpanReturnInt64());
                                // Same two-try rule as the names, but the port is left open when
                                // both tries fail.
                                if (TheAckData == null && sendCount == 0)
                                {
                                    Console.WriteLine(string.Format("---wait ack fail!----------\n"));

                                    MessageBox.Show(MainFrame.f, msgNoAck);

                                    MainFrame.f.enable();
                                    ConfigUserList.ComUserdInConfig = "unuse";
                                    return;
                                }
                                if (TheAckData == null && sendCount > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("---wait ack ok!----------\n"));

                                    if (((TheAckData.Data[12] & 0x0F) == 0x03) && (TheAckData.Data[13] == 0x15))
                                    {

                                        //保存
                                        int para_count;
                                        // Rows use the same layout as in the name phase: length
                                        // byte at 0, address at 3 and 4, data from 5.
                                        byte[,] Para = fnGetGuUartConfigParaNum(TheAckData.Data, out para_count);

                                        int cntCur = para_count;
                                        for (int j = 0; j < cntCur; j++)
                                        {

                                            // Each password is 6 bytes from offset 5, turned into
                                            // text by appending each byte as a decimal number.
                                            // Bytes 1 2 3 4 5 6 give "123456", and a byte of 12
                                            // adds two digits.
                                            int len = 6;
                                            byte[] password = new byte[len];
                                            byte[] indoorAdd = new byte[2];

                                            indoorAdd[0] = Para[j, 3];
                                            indoorAdd[1] = Para[j, 4];

                                            for (int iii = 0; iii < len; iii++)
                                                password[iii] = Para[j, 5 + iii];

                                            Console.WriteLine();                                            
                                            string res = "";

                                            for (int z = 0; z < password.Length; z++)
                                            {
                                                res = res + password[z];
                                            }


                                            int addres = indoorAdd[0] & 0xff;
                                            addres = addres << 8;
                                            addres = addres | (indoorAdd[1] & 0xff);

                                            if (addres != 0xFFFF && addres != 0x00)
                                            {
                                                // The address is always formatted with
                                                // fnPhyAddToString here. Only protocol 1 reaches
                                                // this phase, so the result matches the rows the
                                                // name phase built.
                                                String addstr = GlobalUtil.fnPhyAddToString(indoorAdd);

                                                int rowCnt = defaultModel.Count();
                                                int rowCnti = 0;
                                                // Finds the first row with the same address. A
                                                // further password for that row is appended after a
                                                // comma, so "123456" then "654321" gives
                                                // "123456,654321".
                                                for (rowCnti = 0; rowCnti < rowCnt; rowCnti++)
                                                {
                                                    string tableadd = defaultModel[rowCnti].PhysicalAddress;
                                                    string oldpassword = defaultModel[rowCnti].UserPwd;
                                                    if (addstr.Equals(tableadd))
                                                    {
                                                        // An empty or null old value is replaced, so the
                                                        // first password has no leading comma.
                                                        if (string.IsNullOrEmpty(oldpassword))
                                                            defaultModel[rowCnti].UserPwd = res;
                                                        else
                                                        {
                                                            res = oldpassword + "," + res;
                                                            defaultModel[rowCnti].UserPwd = res;
                                                        }
                                                        break;
                                                    }

                                                }

                                                // The search ran out without a match, so a new row
                                                // is added carrying only the ID, the address and the
                                                // password.
                                                if (rowCnti == rowCnt)
                                                {
                                                    var userInfo = new PrivaLor.Model.UserInfo();
                                                    userInfo.ID = (Threadtable.Count() + 1).ToString("D4");

                                                    if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
                                                    {
                                                        userInfo.PhysicalAddress = GlobalUtil.fnPhyAddToString(indoorAdd);
                                                      
                                                    }
                                                    else
                                                    {
                                                        userInfo.PhysicalAddress = GlobalUtil.fnPhyAddBCDToString(indoorAdd);
                                                    }

                                                    userInfo.UserPwd = res;
                                                    Threadtable.Add(userInfo);
                                                 
                                                }


                                            }


                                        }

                                        if (cntCur > 0)
                                        {
                                            i = i + cntCur - 1;
                                        }
                                        break;
                                    }

                                    break;
                                }
                            }

                            string str = string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "{0}/{1}", i + 1 > cnt ? cnt : i + 1, cnt);
                            dialog.setNote(str);
                            dialog.setProgress(i + 1);
                            // Cancelling or finishing only ends this loop. Unlike the name phase,
                            // a cancel does not return, so the card phase still runs.
                            if (dialog.isCanceled() || i + 1 >= cnt)
                            {
                                MainFrame.f.enable();
                                break;
                            }
                            else
                            {
                                await Task.Delay(1);
                            }


                        }

                      
                        if (!dialog.isCanceled())
                        {
                            dialog.Close();
                        }

                    }

                    //query
                    cnt = 0;
                    tableUserCardCount = 0;
                    admincardIsExist = false;

                    // Card phase: it counts table 0x16 (22), then reads records from table 0x17.
                    fnReadCnt(22);
                    ReadAckData = await AssignProtocol_M.getKeyValueAsync(0xD0, WelnonorCMD.DestAdd, 3000, new TimeSpanHelper().GetTimeSpanReturnInt64());
                    if (ReadAckData == null)
                    {
                        Console.WriteLine(string.Format("---wait ack fail!----------\n"));
                       

                        string title = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                        MessageBox.Show(MainFrame.f, msgNoAck, title, MessageBoxButton.OK, MessageBoxImage.Error);

                        MainFrame.f.enable();
                        ConfigUserList.ComUserdInConfig = "unuse";
                        return;
                    }

                    Console.WriteLine(string.Format("---wait ack ok!----------\n"));

                    if (((ReadAckData.Data[12] & 0x0F) == 0x03) && (ReadAckData.Data[13] == 0x16))
                    {
                        cnt = ReadAckData.Data[15] & 0xff;
                        cnt = cnt << 8;
                        cnt = cnt | (ReadAckData.Data[16] & 0xff);
                    }

                    tableUserCardCount = cnt;
                    if (cnt > 0)
                    {
                        ProgressMonitor dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("SysUpLoadingUserCard"), string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "{0}/{1}", 0, cnt), 0, cnt);
                        dialog.setMillisToDecideToPopup(0);
                        dialog.setProgress(0);
                        dialog.Show();

                        for (int i = 0; i < cnt; i++)
                        {
                            int id = i + 1;
                            int sendCount = 2;

                            while (sendCount-- > 0)
                            {
                                fnReadOne(id, 0x17);


                                var TheAckData = await AssignProtocol_M.getKeyValueAsync(0xD0, WelnonorCMD.DestAdd, 3000, new TimeSpanHelper().GetTimeSpanReturnInt64());
                                if (TheAckData == null && sendCount == 0)
                                {
                                    Console.WriteLine(string.Format("---wait ack fail!----------\n"));

                                    MessageBox.Show(MainFrame.f, msgNoAck);
                                    MainFrame.f.enable();
                                    ConfigUserList.ComUserdInConfig = "unuse";
                                    SerialOperate.closePort();
                                    return;
                                }
                                if (TheAckData == null && sendCount > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("---wait ack ok!----------\n"));

                                    if (((TheAckData.Data[12] & 0x0F) == 0x03) && (TheAckData.Data[13] == 0x17))
                                    {
                                        //保存
                                        int para_count;
                                        byte[,] Para = fnGetGuUartConfigParaNum(TheAckData.Data, out para_count);

                                        int cntCur = para_count;
                                        for (int j = 0; j < cntCur; j++)
                                        {


                                            // Each card is 4 bytes from offset 5, read high byte
                                            // first as an unsigned 32-bit number and stored as
                                            // decimal text, so 00 12 D6 87 gives "1234567".
                                            int len = 4;
                                            byte[] usercard = new byte[len];
                                            byte[] indoorAdd = new byte[2];

                                            indoorAdd[0] = Para[j, 3];
                                            indoorAdd[1] = Para[j, 4];

                                            for (int iii = 0; iii < len; iii++)
                                                usercard[iii] = Para[j, 5 + iii];

                                            int cardType = Para[j, 9];

                                            string res = "";


                                            // The first byte is widened to long before the shift,
                                            // so FF FF FF FF gives 4294967295 rather than a
                                            // negative number.
                                            long card_num = ((usercard[0] & 0xFFL) << 24) + ((usercard[1] & 0xff) << 16) + ((usercard[2] & 0xff) << 8) + (usercard[3] & 0xff);

                                            card_num &= 0xFFFFFFFFL;
                                            res = res + card_num;
                                            res = res.ToLower();

                                            int addres = indoorAdd[0] & 0xff;
                                            addres = addres << 8;
                                            addres = addres | (indoorAdd[1] & 0xff);
                                            // An address of 0 becomes 0x00FF, so the check below
                                            // always passes and cards with address 0 or 0xFFFF are
                                            // kept. Matching still uses the raw bytes in
                                            // indoorAdd.
                                            if (addres == 0)
                                            {
                                                addres = 0x00ff;
                                            }



                                            if (addres != 0x00)
                                            {
                                                String addstr = GlobalUtil.fnPhyAddToString(indoorAdd);

                                                // The same first-match search as for passwords; a
                                                // card with no matching row gets a new row of its
                                                // own.
                                                int rowCnt = defaultModel.Count();
                                                int rowCnti = 0;
                                                for (rowCnti = 0; rowCnti < rowCnt; rowCnti++)
                                                {
                                                    string tableadd = defaultModel[rowCnti].PhysicalAddress;
                                                    string oldcard = defaultModel[rowCnti].CardNumStr;
                                                    if (addstr.Equals(tableadd))
                                                    {
                                                        // Adds the card to the row's list and rebuilds
                                                        // CardNumStr as all its cards joined by commas.
                                                        defaultModel[rowCnti].CardNumList.Add(res);
                                                        defaultModel[rowCnti].CardNumStr = string.Join(",", defaultModel[rowCnti].CardNumList);        
                                                        
                                                        break;
                                                    }

                                                }
                                                if (rowCnti == rowCnt)
                                                {
                                                    var userInfo = new PrivaLor.Model.UserInfo();
                                                    userInfo.ID = string.Format("{0:D4}", Threadtable.Count() + 1);

                                                    if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
                                                    {
                                                        addstr = GlobalUtil.fnPhyAddToString(indoorAdd);                                                       
                                                        userInfo.PhysicalAddress = addstr;
                                                    }
                                                    else
                                                    {
                                                        userInfo.PhysicalAddress = GlobalUtil.fnPhyAddBCDToString(indoorAdd);
                                                    }

                                                    userInfo.CardNumList.Add(res);
                                                    userInfo.CardNumStr = string.Join(",", userInfo.CardNumList);                                                   
                                                    defaultModel.Add(userInfo);
                                                  
                                                }


                                            }


                                        }

                                        if (cntCur > 0)
                                        {
                                            i = i + cntCur - 1;
                                        }
                                        break;
                                    }

                                    break;
                                }

                            }

                            // Same capped progress note as in the name phase.
                            string str = string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "{0}/{1}", i + 1 > cnt ? cnt : i + 1, cnt);
                            dialog.setNote(str);
                            dialog.setProgress(i + 1);
                            // As in the name phase, a cancel ends the upload and closes the port.
                            if (dialog.isCanceled())
                            {
                                MainFrame.f.enable();
                                ConfigUserList.ComUserdInConfig = "unuse";
                                SerialOperate.closePort();
                                return;
                            }

                            if (i + 1>= cnt)
                            {
                                break;
                            }
                            else
                            {
                                await Task.Delay(1);
                            }
                        }

                        if (!dialog.isCanceled())
                        {
                            dialog.Close();
                        }

                        MainFrame.f.enable();
                    }

                    // Normal end of the 0xff case: it re-enables the main window, sets
                    // ComUserdInConfig to "unuse" and closes the port.
                    MainFrame.f.enable();
                    ConfigUserList.ComUserdInConfig = "unuse";
                    SerialOperate.closePort();
                    MainFrame.f.enable();
                    ConfigUserList.ComUserdInConfig = "unuse";
                    SerialOperate.closePort();
                    break;

                default:
                    // Any type other than 0xff only resets ComUserdInConfig.
                    ConfigUserList.ComUserdInConfig = "unuse";
                    break;
            }
        }

    }
}
