/*
 * Sends a 36-slot key map to the panel over SerialOperate and handles the UI around the download.
 * runAsync works only when the constructor type is 0xff: it sorts the ButtonInfo rows by ID, fills
 * one byte per key position with each row's Room, and sends the map with fnButtonListDownloader.
 * It then waits for a 0xD1 reply, resending once if none comes. Every exit sets
 * ConfigUserList.ComUserdInConfig to "unuse", and the 0xff paths also re-enable the main window
 * and close the serial port.
 */
using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool.Common;
using PrivaLor.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class SysDownButtonLoad
    {
        /// <summary>
        /// Only 0xff starts a download; any other value makes runAsync just reset the port marker.
        /// </summary>
        private int downloaderDataType = 0;
        private ObservableCollection<ButtonInfo> Threadtable = null;
        #region public method
        public SysDownButtonLoad(ObservableCollection<ButtonInfo> table, int type)
        {
            this.Threadtable = table;
            this.downloaderDataType = type;
        }
        /// <summary>
        /// 全绑定配置  
        /// <param name="addr">区域代码</param>
        ///  <param name="keyArray">建值：依次得到 键号，键值。键号表示键盘上键的位置(这里都是3组，共计36个值，不足则补零) = 键位置</param>
        /// </summary>
        /// <returns></returns>
        public static int fnButtonListDownloader(int addr, byte[] keyArray)
        {
            //包网格式：包类型（1byte）+分区代码（2bytes）+信息长度（1byte）+数据（n bytes）+ 校验码
            byte[] sendData = new byte[1 + keyArray.Length + 3 + 1];
            int index = 0;
            // Packet: type 0x02, area code 7 + addr as two big-endian bytes, key count, the keys,
            // and a last byte that is not written here and stays 0. Example: addr 0 with 36 keys
            // gives 0x02, 0x00, 0x07, 0x24, the 36 keys and 0x00, 41 bytes in all.
            sendData[index++] = 0x02;
            sendData[index++] = (byte)((7 + addr) >> 8);
            sendData[index++] = (byte)((7 + addr) & 0xff);
            sendData[index++] = (byte)(keyArray.Length);
            Array.Copy(keyArray, 0, sendData, index, keyArray.Length);
            #region 发送设备编号查询指令
            // sendMsg wraps this in a command 0x51 frame to the address found during port setup.
            // The method returns sendMsg's 1 or -1 and does not wait for a reply.
            return SerialOperate.sendMsg(0x51, WelnonorCMD.DestAdd, sendData);
            #endregion
        }
        #endregion

        #region private method
        /// <summary>
        /// 根据分区号配置按钮矩阵
        /// </summary>
        public async System.Threading.Tasks.Task runAsync()
        {
            string msgNoAck = Lang.ReadResxBystrKey("SysDownLoadNoAnswer");
            int c = this.downloaderDataType;
            if (c == 0xff)
            {
                //1.先以ID号排序
                List<ButtonInfo> userInfoList = Threadtable.OrderBy(d => d.ID).ToList();
                //2.获得排序后用户名的条数
                int tableUserNameCount = userInfoList.Count;
                // An empty table is reported to the user, and the port is released without sending
                // anything.
                if (tableUserNameCount <= 0)
                {
                    string title = Lang.ReadResxBystrKey("menuMessageTitle");
                    string msg = Lang.ReadResxBystrKey("SysDownLoadNoTable");
                    System.Windows.MessageBox.Show(MainFrame.f, msg, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    MainFrame.f.enable();
                    ConfigUserList.ComUserdInConfig = "unuse";
                    SerialOperate.closePort();
                    return;
                }
                #region 进度框显示
                int cnt = userInfoList.Count;
                bool DisPlayExist = true;
                if (DisPlayExist)
                {
                    ProgressMonitor dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("msgDownKeyConfig"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "0/{0}", cnt), 0, cnt);
                    dialog.setMillisToDecideToPopup(0);
                    dialog.setProgress(0);
                    dialog.Show();
                    #endregion

                    #region 按钮列表下载
                    // Slot ID - 1 holds the Room of the row with that ID, so IDs must be 1 to 36.
                    // Unused slots stay 0, and for a duplicate ID the row later in the sorted list
                    // wins.
                    byte[] data = new byte[36];
                    foreach (var item in userInfoList)
                    {
                        int addString = Convert.ToInt32(item.ID);
                        data[addString - 1] = Convert.ToByte(item.Room);
                    }
                    // At most two sends: no reply after the first triggers one resend, and no
                    // reply after the second ends the run.
                    int sendCount = 2;
                    while (sendCount > 0)
                    {
                        sendCount--;
                        SysDownButtonLoad.fnButtonListDownloader(0, data);
                        // Waits for a 0xD1 frame from WelnonorCMD.DestAdd, passing 3000 as the
                        // wait.
                        CodeStruct TheAckData = await AssignProtocol_M.getKeyValueAsync(0xD1, WelnonorCMD.DestAdd, 3000, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                        // This exit closes both the port and the progress dialog.
                        if (TheAckData == null && sendCount == 0)
                        {
                            dialog.Close();
                            System.Windows.MessageBox.Show(msgNoAck);//"没有AckCount包回应，配置失败！"
                            MainFrame.f.enable();
                            ConfigUserList.ComUserdInConfig = "unuse";
                            SerialOperate.closePort();
                            return;
                        }
                        if (TheAckData == null && sendCount > 0)
                        {
                            continue;
                        }
                        break;
                    }
                    // Cancel leaves without closing the dialog and without showing the success
                    // message.
                    if (dialog.isCanceled())
                    {
                        MainFrame.f.enable();
                        ConfigUserList.ComUserdInConfig = "unuse";
                        SerialOperate.closePort();
                        return;
                    }
                    // Two-second pause before the success message; a cancel during the pause
                    // suppresses the message.
                    await Task.Delay(2000);
                    if (!dialog.isCanceled())
                    {
                        dialog.Close();
                        System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("ComSetSucces"), Lang.ReadResxBystrKey("menuMessageTitle"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                    MainFrame.f.enable();
                    #endregion
                }
                MainFrame.f.enable();
                ConfigUserList.ComUserdInConfig = "unuse";
                SerialOperate.closePort();
            }
            else
            {
                // Non-0xff types send nothing and leave the port open.
                ConfigUserList.ComUserdInConfig = "unuse";
            }
        }
        #endregion
    }
}
