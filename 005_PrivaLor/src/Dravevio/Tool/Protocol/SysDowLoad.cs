/*
 * Sends the rows of a user table to the device over the serial link in three stages: names, then
 * passwords, then cards. Each stage erases its target area, then writes one record frame at a
 * time. runAsync drives the stages. It filters Threadtable, builds each frame with one of the
 * static fn...Downloader helpers and sends it through SerialOperate.sendMsg with command 80 to
 * WelnonorCMD.DestAdd. It then waits on AssignProtocol_M.getKeyValueAsync for an 0xd0 reply before
 * moving to the next record. The third header byte of each record frame (16, 21 or 23) equals the
 * target id that fnFlashErase gets for that stage.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool.Common;
using PrivaLor.Model;
using LightningUpgrade;
using PrivaLor.Dravevio.Tool.Protocol;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    /// <summary>
    /// sys下载线程
    /// </summary>
    public class SysDowLoad
    {
        /// <summary>
        /// Selects the work runAsync does. 255 runs the full name, password and card download,
        /// while any other value only sets ConfigUserList.ComUserdInConfig to "unuse" before the
        /// completion message.
        /// </summary>
        private int downloaderDataType = 0;

        /// <summary>
        /// Source rows for the download. The name and password stages take a snapshot with ToList
        /// when they start. The card stage enumerates the collection directly and expands each
        /// row's CardNumList.
        /// </summary>
        private ObservableCollection<UserInfo> Threadtable = null;

        public SysDowLoad(ObservableCollection<UserInfo> table, int type)
        {
            // The caller's collection itself is kept, not a copy, so edits made before a stage
            // starts are seen by that stage.
            Threadtable = table;
            this.downloaderDataType = type;
        }

        /// <summary>
        /// Builds a name record with header 1,0,16, a length byte, a big-endian id, two address
        /// bytes, then the name as UTF-16BE. It returns sendMsg's result without waiting for a
        /// reply, because runAsync does the waiting.
        /// </summary>
        public static int fnUserListDownloader(int id, String Name, byte[] indoorAdd)
        {
            byte[] dst = null;
            var src = Name;
            dst = System.Text.Encoding.GetEncoding("UTF-16BE").GetBytes(src);
            // The frame is exactly 8 bytes plus the encoded name, so the name fills the tail. For
            // example, "Li" encodes to 4 bytes, which gives a 12-byte frame with 8 at index 3.
            byte[] array = new byte[3 + dst.Length + 4 + 1];
            array[0] = 1;
            array[1] = 0;
            array[2] = 16;
            // The length byte counts the id, the address and the name: 2 + 2 + name bytes. The
            // byte cast keeps only the low eight bits of that sum.
            array[3] = (byte)(dst.Length + 4);
            // The id is written high byte first, so id 300 gives 0x01 then 0x2C.
            array[4] = (byte)(id >> 8);
            array[5] = (byte)id;
            array[6] = indoorAdd[0];
            array[7] = indoorAdd[1];
            Array.Copy(dst, 0, array, 8, dst.Length);
            return SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, array);
        }

        /// <summary>
        /// Builds a password record with a fixed size of 14 bytes and header 1,0,21. Length 10
        /// covers 2 id bytes, 2 address bytes and 6 password bytes.
        /// </summary>
        public static int fnPWDDownloader(int id, String PWD, byte[] indoorAdd)
        {
            byte[] dst = System.Text.Encoding.UTF8.GetBytes(PWD);
            byte[] array = new byte[3 + 1 + 4 + 6];
            array[0] = 1;
            array[1] = 0;
            array[2] = 21;
            array[3] = 10;
            array[4] = (byte)(id >> 8);
            array[5] = (byte)id;
            array[6] = indoorAdd[0];
            array[7] = indoorAdd[1];
            // Subtracting 48 ('0') turns each ASCII digit into its value, so "123456" becomes
            // 1,2,3,4,5,6. Any other character is shifted by the same amount.
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = (byte)(dst[i] - 48);
            }
            // Six bytes fit from index 8. A shorter password leaves trailing zeros. A longer one
            // makes Array.Copy throw, and the exception reaches the catch in runAsync.
            Array.Copy(dst, 0, array, 8, dst.Length);
            return SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, array);
        }

        /// <summary>
        /// Builds a card record of 13 bytes with header 1,0,23. Length 9 covers the id, the
        /// address, four card bytes and one flag byte. The address arrives as ints and is narrowed
        /// to bytes here.
        /// </summary>
        public static int fnCARDDownloader(int id, String CARD, int[] indoorAdd)
        {
            // Only the low 32 bits of the value returned by GlobalUtil.strTolong reach the frame.
            long num = GlobalUtil.strTolong(CARD);
            byte[] array = new byte[3 + 1 + 9];
            array[0] = 1;
            array[1] = 0;
            array[2] = 23;
            array[3] = 9;
            array[4] = (byte)(id >> 8);
            array[5] = (byte)id;
            array[6] = (byte)indoorAdd[0];
            array[7] = (byte)(indoorAdd[1] & 0xff);
            // Writes the low 32 bits high byte first at indexes 8 to 11, so 0x00A1B2C3 gives 00,
            // A1, B2, C3.
            long num2 = num >> 24;
            array[8] = (byte)(num2 & 0xff);
            num2 = num >> 16;
            array[9] = (byte)(num2 & 0xff);
            num2 = num >> 8;
            array[10] = (byte)(num2 & 0xff);
            num2 = num >> 0;
            array[11] = (byte)(num2 & 0xff);
            // The flag byte is 1 only when the second address value is 255. Values of 200 or less
            // set it to 0, and values 201 to 254 also leave it 0 through the array's default.
            if (indoorAdd[1] == 255)
            {
                array[12] = 1;
            }
            else if (indoorAdd[1] <= 200)
            {
                array[12] = 0;
            }
            return SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, array);
        }

        /// <summary>
        /// Builds the closing frame: header 1,0,23, length 4, and four 0xFF bytes where the id and
        /// address would go. runAsync sends it after all stages and when the user cancels a stage.
        /// </summary>
        public static int fnUserListDownloaderEnd()
        {
            byte[] array = new byte[8];
            array[0] = 1;
            array[1] = 0;
            array[2] = 23;
            array[3] = 4;
            array[4] = byte.MaxValue;
            array[5] = byte.MaxValue;
            array[6] = byte.MaxValue;
            array[7] = byte.MaxValue;
            return SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, array);
        }

        /// <summary>
        /// Sends the erase command 1,2,target. If sendMsg returns -1, the method logs, resets the
        /// port under its current name and sends once more, returning the second result. runAsync
        /// ignores this value and judges the erase by the reply that follows.
        /// </summary>
        private int fnFlashErase(int TARGETID)
        {
            byte[] array = new byte[3];
            array[0] = 1;
            array[1] = 2;
            array[2] = (byte)TARGETID;
            int num = SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, array);
            if (num == -1)
            {
                string str_Com = SerialOperate.getStr_Com();
                LogWrite.Add_log_common("Restart------------------------- " + str_Com + "\n\r");
                SerialOperate.Comm.ResetSerialPort(str_Com);
                num = SerialOperate.sendMsg(80, WelnonorCMD.DestAdd, array);
            }
            return num;
        }

        //此方法是线程启动入口
        public async Task runAsync()
        {
            // 更新进度示窗体对象
            ProgressMonitor dialog = null; ;
            // This text is shown whenever a reply wait ends with null.
            String msgNoAck = Lang.ReadResxBystrKey("SysDownLoadNoAnswer");

            try
            {
                // Only 255 runs the download. Any other value goes to default.
                switch (this.downloaderDataType)
                {				
                    case 255:
                        // cnt is reused as the item count of each stage, and it sets each progress
                        // dialog's range.
                        int cnt = 0;
                        bool KeyPadExist = true;
                        bool DisPlayExist = true;

                        //1.Build and Room Set
                        List<UserInfo> userInfoList = Threadtable.ToList<UserInfo>().Where<UserInfo>(d => !String.IsNullOrEmpty(d.UserName1)).ToList();

                        //1.1Erase First
                        fnFlashErase(16);
                        //wait ack
                        CodeStruct EraseUserNameAckData = await AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 6000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                        // The erase reply gets 6000 ms, twice the per-record wait. The erase is
                        // sent even when no row has a name. A null reply ends the run before any
                        // record is written.
                        if (EraseUserNameAckData == null)
                        {
                            Console.WriteLine(string.Format("---wait ack fail!----------\n"));
                            System.Windows.MessageBox.Show(msgNoAck);
                            MainFrame.f.enable();
                            ConfigUserList.ComUserdInConfig = "unuse";
                            SerialOperate.closePort();
                            return;
                        }
                        else
                        {
                            Console.WriteLine(string.Format("---wait ack ok!----------\n"));
                        }


                        //1.2
                        if (0 != userInfoList.Count)
                        {
                            int tableUserNameCount = userInfoList.Count;
                            if (tableUserNameCount <= 0)
                            {
                                string title = Lang.ReadResxBystrKey("menuMessageTitle");
                                string msg = Lang.ReadResxBystrKey("SysDownLoadNoTable");
                                MessageBox.Show(MainFrame.f, msg, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                MainFrame.f.enable();
                                ConfigUserList.ComUserdInConfig = "unuse";
                                SerialOperate.closePort();
                                return;
                            }

                            cnt = userInfoList.Count;

                            if (true == DisPlayExist)
                            {
                                // 创建进度监视器  
                                dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("SysDownLoadingUsername"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled")+"0/{0}", cnt), 0, cnt);

                                // 设置延时时间毫秒
                                dialog.setMillisToDecideToPopup(0);

                                // 设置markNum进度条标记位置 
                                dialog.setProgress(0);

                                // 进度模似框,显示 
                                dialog.Show();


                                // Each pass sends one name frame with id i+1, so ids run from 1 to
                                // cnt in table order.
                                for (int i = 0; i < cnt; i++)
                                {
                                    // The address width depends on the protocol setting: 5
                                    // characters when PUB_NOW_PROTOCOL is 1, otherwise 4.
                                    int addlen = 4;
                                    if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
                                    {
                                        addlen = 5;
                                    }
                                    // PhysicalAddress is taken as ASCII, right-aligned to addlen
                                    // by fnSetStrAlignRight and split into ints by
                                    // fnConverStr2Int. Only the first two ints reach the frame.
                                    string addString = userInfoList[i].PhysicalAddress;
                                    byte[] addbyteConvert = System.Text.Encoding.ASCII.GetBytes(addString);
                                    byte[] addbyte = GlobalUtil.fnSetStrAlignRight(addbyteConvert, addbyteConvert.Length, addlen);
                                    int[] add = GlobalUtil.fnConverStr2Int(addbyte, addlen);
                                    byte[] indoor = new byte[2];
                                    // With 4-character addresses, both values go through
                                    // ipid.IntToBCD. With 5-character addresses, they are cast to
                                    // byte directly.
                                    if (4 == addlen)
                                    {
                                        indoor[0] = ipid.IntToBCD(add[0]);
                                        indoor[1] = ipid.IntToBCD(add[1]);
                                    }
                                    else
                                    {
                                        indoor[0] = (byte)add[0];
                                        indoor[1] = (byte)add[1];
                                    }
                                    string name = userInfoList[i].UserName1;
                                    // The loop tests sendCount and then decrements it, so the body
                                    // runs at most twice. On the first pass sendCount drops to 1,
                                    // and a null reply continues the loop. On the second pass it
                                    // drops to 0, and a null reply ends the whole run.
                                    int sendCount = 2;
                                    while (sendCount-- > 0)
                                    {
                                        fnUserListDownloader(i + 1, name, indoor);
                                        // Each record waits up to 3000 ms for an 0xd0 reply and
                                        // passes a fresh Int64 from Util.TimeSpanHelper.
                                        CodeStruct TheAckData = await AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 3000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                                        if (TheAckData == null && 0 == sendCount)
                                        {
                                            Console.WriteLine(string.Format("---wait ack fail!----------\n"));
                                            System.Windows.MessageBox.Show(msgNoAck);
                                            MainFrame.f.enable();
                                            ConfigUserList.ComUserdInConfig = "unuse";
                                            return;
                                        }
                                        else if (TheAckData == null && sendCount > 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            Console.WriteLine(string.Format("---wait ack ok!----------\n"));
                                            // When reply byte 17 is 0x04, the storage-full message
                                            // is shown. Setting i to cnt-1 makes the progress show
                                            // complete and lets the check below end this stage's
                                            // loop. The password and card stages still run
                                            // afterwards.
                                            if (0x04 == TheAckData.Data[17])
                                            {
                                                string title = Lang.ReadResxBystrKey("menuMessageTitle");
                                                string msg = Lang.ReadResxBystrKey("StorageFull");
                                                MessageBox.Show(MainFrame.f, msg, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                MainFrame.f.enable();
                                                i = cnt - 1;
                                                break;
                                            }
                                            break;
                                        }
                                    }

                                    // After each record, the note and the bar show i+1 of cnt.
                                    string str = string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled")+ "{0}/{1}", i + 1, cnt);

                                    dialog.setNote(str);

                                    dialog.setProgress(i + 1);

                                    // Cancelling sends the closing frame and closes the port, then
                                    // returns without the completion message.
                                    if (dialog.isCanceled() == true)
                                    {
                                        fnUserListDownloaderEnd();

                                        MainFrame.f.enable();
                                        ConfigUserList.ComUserdInConfig = "unuse";
                                        SerialOperate.closePort();
                                        return;
                                    }
                                    // After the last record the loop ends here, which skips the
                                    // pause.
                                    if (i + 1 >= cnt)
                                    {
                                        break;
                                    }
                                    // Pauses 4 ms between name frames.
                                    await Task.Delay(4);
                                }
                                if (dialog.isCanceled() == false)
                                {
                                    dialog.Close();
                                }
                                MainFrame.f.enable();
                            }
                        }
                        //2.Room Psd Set
                        List<UserInfo> pwdList = Threadtable.ToList<UserInfo>().Where<UserInfo>(d => !String.IsNullOrEmpty(d.UserPwd)).ToList();
                        //3.1Erase First
                        fnFlashErase(21);

                        //wait ack
                        CodeStruct ErasePwsAckData = await AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 6000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                        // The password area is erased even when no row has a password. In that
                        // case the stage ends after the reply with nothing written. A null reply
                        // ends the run.
                        if (ErasePwsAckData == null)
                        {
                            Console.WriteLine(string.Format("---wait ack fail!----------\n"));
                            System.Windows.MessageBox.Show(msgNoAck);
                            MainFrame.f.enable();
                            ConfigUserList.ComUserdInConfig = "unuse";
                            return;
                        }
                        else
                        {
                            Console.WriteLine(string.Format("---wait ack ok!----------\n"));
                        }

                        //3.2
                        if (0 != pwdList.Count)
                        {
                            cnt = pwdList.Count<UserInfo>();
                            if (cnt <= 0)
                            {
                                fnUserListDownloaderEnd();
                                ConfigUserList.ComUserdInConfig = "unuse";
                                SerialOperate.closePort();
                                break;
                            }

                            if (true == DisPlayExist)
                            {
                                // 创建进度监视器  
                                dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("SysDownLoadingPassword"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled")+"0/{0}", cnt), 0, cnt);

                                // 设置延时时间毫秒
                                dialog.setMillisToDecideToPopup(0);

                                // 设置markNum进度条标记位置 
                                dialog.setProgress(0);

                                // 进度模似框,显示 
                                dialog.Show();
                                // This stage always uses 5-character addresses and masks the
                                // second value to a byte, with no BCD step, whatever the protocol
                                // setting.
                                for (int i = 0; i < cnt; i++)
                                {
                                    string addString = pwdList[i].PhysicalAddress;
                                    byte[] addbyteConvert = System.Text.Encoding.ASCII.GetBytes(addString);
                                    byte[] addbyte = GlobalUtil.fnSetStrAlignRight(addbyteConvert, addbyteConvert.Length, 5);
                                    int[] add = GlobalUtil.fnConverStr2Int(addbyte, 5);
                                    byte[] indoor = new byte[2];
                                    indoor[0] = (byte)add[0];
                                    indoor[1] = (byte)(add[1] & 0xff);

                                    String password = pwdList[i].UserPwd;
                                    int sendCount = 2;
                                    while (sendCount-- > 0)
                                    {
                                        // The zero-based index i is passed, so password ids start
                                        // at 0, while name and card ids start at 1.
                                        fnPWDDownloader(i, password, indoor);
                                        CodeStruct TheAckData = await AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 3000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                                        if (TheAckData == null && 0 == sendCount)
                                        {
                                            Console.WriteLine(string.Format("---wait ack fail!----------\n"));
                                            System.Windows.MessageBox.Show(msgNoAck);
                                            MainFrame.f.enable();
                                            ConfigUserList.ComUserdInConfig = "unuse";
                                            return;
                                        }
                                        else if (TheAckData == null && sendCount > 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            Console.WriteLine(string.Format("---wait ack ok!----------\n"));
                                            // Storage full is handled as in the name stage: a
                                            // message, then i set to cnt-1 so the loop ends after
                                            // updating the progress.
                                            if (0x04 == TheAckData.Data[17])
                                            {
                                                string title = Lang.ReadResxBystrKey("menuMessageTitle");
                                                string msg = Lang.ReadResxBystrKey("StorageFull");
                                                MessageBox.Show(MainFrame.f, msg, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                MainFrame.f.enable();
                                                i = cnt - 1;
                                                break;
                                            }
                                            break;
                                        }
                                    }

                                    string str = string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "{0}/{1}", i + 1, cnt);

                                    dialog.setNote(str);

                                    dialog.setProgress(i + 1);

                                    if (dialog.isCanceled() == true)
                                    {
                                        // Cancelling sends the same closing frame as in the other
                                        // stages and closes the port.
                                        fnUserListDownloaderEnd();

                                        MainFrame.f.enable();
                                        ConfigUserList.ComUserdInConfig = "unuse";
                                        SerialOperate.closePort();
                                        return;
                                    }
                                    if (i + 1 >= cnt)
                                    {
                                        break;
                                    }
                                    // Pauses 4 ms between password frames.
                                    await Task.Delay(4);
                                }
                                if (dialog.isCanceled() == false)
                                {
                                    dialog.Close();
                                }
                                MainFrame.f.enable();
                            }
                        }
                        //3.User Card Set
                        List<UserInfo> listCard = new List<UserInfo>();
                        // A row with a non-empty CardNumStr adds one entry per item in
                        // CardNumList, each carrying that row's PhysicalAddress. Rows with an
                        // empty CardNumStr add nothing, even if their CardNumList has items.
                        foreach (UserInfo item in Threadtable)
                        {
                            if (!String.IsNullOrEmpty(item.CardNumStr))
                            {
                                foreach (var ig in item.CardNumList)
                                {
                                    listCard.Add(new UserInfo() { PhysicalAddress = item.PhysicalAddress, CardNumStr = ig });
                                }
                            }
                        }
                        cnt = listCard.Count<UserInfo>();
                        // The card stage runs only when the second byte of WelnonorCMD.DestAdd is
                        // 0x02. Otherwise the run goes straight to the closing frame.
                        if (0x02 == WelnonorCMD.DestAdd[1] && !(cnt < 0))
                        {
                            // With no cards, the dialog still opens with a range of 0 and the
                            // erase is still sent, but the loop body does not run.
                            if (true == DisPlayExist)
                            {
                                // 创建进度监视器  
                                dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("SysDownLoadingUserCard"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "0/{0}", cnt), 0, cnt);

                                // 设置延时时间毫秒
                                dialog.setMillisToDecideToPopup(0);

                                // 设置markNum进度条标记位置 
                                dialog.setProgress(0);

                                // 进度模似框,显示 
                                dialog.Show();

                                // In this stage the erase is sent after the dialog is shown,
                                // whereas the name and password stages erase before creating their
                                // dialog.
                                fnFlashErase(23);
                                //wait ack
                                CodeStruct EraseCardAckData;
                                if (0x02 == WelnonorCMD.DestAdd[1])
                                {
                                    EraseCardAckData = await AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 6000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                                }
                                else
                                {
                                    EraseCardAckData = await AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 6000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                                }
                                if (EraseCardAckData == null)
                                {
                                    Console.WriteLine(string.Format("---wait ack fail!----------\n"));
                                    System.Windows.MessageBox.Show(msgNoAck);
                                    MainFrame.f.enable();
                                    ConfigUserList.ComUserdInConfig = "unuse";
                                    SerialOperate.closePort();
                                    return;
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("---wait ack ok!----------\n"));
                                }

                                for (int i = 0; i < listCard.Count; i++)
                                {
                                    string cardString = listCard[i].CardNumStr;

                                    string addString = listCard[i].PhysicalAddress;
                                    byte[] addbyteConvert = System.Text.Encoding.ASCII.GetBytes(addString);
                                    byte[] addbyte = GlobalUtil.fnSetStrAlignRight(addbyteConvert, addbyteConvert.Length, 5);
                                    // The card's address ints go to fnCARDDownloader as they are,
                                    // and it narrows them itself.
                                    int[] add = GlobalUtil.fnConverStr2Int(addbyte, 5);
                                    int sendCount = 2;
                                    while (sendCount-- > 0)
                                    {
                                        fnCARDDownloader(i + 1, cardString, add);
                                        CodeStruct TheAckData = await AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 3000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                                        if (TheAckData == null && 0 == sendCount)
                                        {
                                            Console.WriteLine(string.Format("---wait ack fail!----------\n"));
                                            System.Windows.MessageBox.Show(msgNoAck);
                                            MainFrame.f.enable();
                                            ConfigUserList.ComUserdInConfig = "unuse";
                                            SerialOperate.closePort();
                                            return;
                                        }
                                        else if (TheAckData == null && sendCount > 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            Console.WriteLine(string.Format("---wait ack ok!----------\n"));
                                            // A reply counts only when byte 8 is 0x02. Any other
                                            // reply does not leave the loop, so the card is resent
                                            // while a try remains. After the second try, the loop
                                            // moves on to the next card without showing an error.
                                            if (0x02 == TheAckData.Data[8])
                                            {
                                                // A storage-full reply sets i so that the for-loop
                                                // condition ends the card stage after the progress
                                                // update.
                                                if (0x04 == TheAckData.Data[17])
                                                {
                                                    string msg = Lang.ReadResxBystrKey("StorageFull");
                                                    string title = Lang.ReadResxBystrKey("menuMessageTitle");
                                                    System.Windows.MessageBox.Show(MainFrame.f, msg, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    MainFrame.f.enable();
                                                    i = cnt - 1;
                                                    break;
                                                }
                                                break;
                                            }
                                        }

                                    }
                                    // The progress shows i+1 of cnt, where cnt equals
                                    // listCard.Count.
                                    string str = string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "{0}/{1}", i + 1, cnt);
                                    dialog.setNote(str);
                                    dialog.setProgress(i + 1);
                                    // A cancel here sends the closing frame, releases the port and
                                    // ends the download without the completion message.
                                    if (dialog.isCanceled() == true)
                                    {
                                        fnUserListDownloaderEnd();
                                        MainFrame.f.enable();
                                        ConfigUserList.ComUserdInConfig = "unuse";
                                        SerialOperate.closePort();
                                        return;
                                    }
                                    // Pauses 10 ms between card frames. Both branches wait the
                                    // same time.
                                    if (0x02 == WelnonorCMD.DestAdd[1])
                                    {
                                        await Task.Delay(10);
                                    }
                                    else
                                    {
                                        await Task.Delay(10);
                                    }
                                }
                                if (!dialog.isCanceled())
                                {
                                    dialog.Close();
                                }
                                MainFrame.f.enable();
                                // The flag is set here and again after the closing frame below.
                                ConfigUserList.ComUserdInConfig = "unuse";
                            }
                        }
                        // After the last stage, the closing frame is sent, the main window is
                        // re-enabled and the port is closed. The completion message follows the
                        // switch.
                        fnUserListDownloaderEnd();
             
                        MainFrame.f.enable();
                        ConfigUserList.ComUserdInConfig = "unuse";
                        SerialOperate.closePort();
                        break;
                    default:
                        ConfigUserList.ComUserdInConfig = "unuse";
                        break;
                }//End Switch
                // This completion message also shows for type values other than 255.
                System.Windows.MessageBox.Show(MainFrame.f, Lang.ReadResxBystrKey("EquipHitchManage_String12"),
                Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }//End Try
            catch (Exception ex)
            {
                // The dialog closed here is the last one created, whichever stage threw.
                if (dialog != null)
                {
                    dialog.Close();
                }
                MainFrame.f.enable();
                // The catch resets the same shared state as the normal exit, then shows a warning
                // instead of the completion message.
                ConfigUserList.ComUserdInConfig = "unuse";
                SerialOperate.closePort();
                System.Windows.MessageBox.Show(MainFrame.f, Lang.ReadResxBystrKey("operateFail"),
                    Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }//End runAsync
    }
}
