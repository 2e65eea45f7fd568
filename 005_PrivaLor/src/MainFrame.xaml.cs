/*
 * Handles the UDP link to devices found on the network. Udp_Recv_Deal runs on the UDP receive
 * thread and decodes each reply packet. A packet carries a 4-byte little-endian session id at
 * offset 0, a command byte at offset 4 and a 2-byte little-endian payload length at offset 5, with
 * the payload starting at offset 7. The method finds the sending device by source IP, clears the
 * matching pending request in udpConnect through remove_pack, and hands control updates to the UI
 * thread through the Dispatcher. The write-device-number handler builds an ID command in whichever
 * template the custom command list from a GET_COUSTOM_CMD reply advertises, so that list must be
 * fetched before a number can be written.
 */
using PrivaLor.Common;
using PrivaLor.Data;
using PrivaLor.Model;
using PrivaLor.Service;
using PrivaLor.ViewModel;
using ICSharpCode.SharpZipLib.Zip;
using ManagerCenter.Confige;
using ManagerCenter.Data;
using ManagerCenter;
using NPOI.HSSF.UserModel;
using Newtonsoft.Json;
using Reasee.Common;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq.Expressions;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using LightningUpgrade;
using Microsoft.Win32;
using MyORM;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Util;
using System.Windows.Controls.Primitives;
using VS802_Update.Cls;

namespace PrivaLor
{
    /// <summary>
    /// MainFrame.xaml 的交互逻辑
    /// </summary>
    public partial class MainFrame : Window
    {
        /// <summary>
        /// Supplies HouseNum to the ID(xx): command formats in the device-number writer.
        /// </summary>
        private MainModel mainModel;

        private ViewModel.MainVM mainVM;

        public static MainFrame f;

        /// <summary>
        /// Receives the MAC, software and hardware strings from replies, and supplies Equip.Type
        /// and OtherName to the device-number writer. Replies assign it from the UDP receive
        /// thread, not the UI thread.
        /// </summary>
        public ViewModel.DeviceViewModel deviceViewModel;

        //默认端口
        public const int port = 10000;

        //udp连接对象
        private UdpConfig_Connect udpConnect;
        //搜索列表
        public ObservableCollection<DEV_INFO> Dev_List;
        //设备连接状态
        private bool udpConnect_flag = false;
        //连接的设备
        public DEV_INFO udpCurrentDevice = null;

        public static DEV_INFO CurrentDevice = null;

        //IP地址
        string local_ip;
        //目标IP地址
        string dest_ip;

        /// <summary>
        /// Set back to 0 whenever a HAND link-check reply arrives, so it only grows while replies
        /// are missing.
        /// </summary>
        int hand_timeout_count = 0;
        //发送链路检测包定时器timer.  
        System.Timers.Timer timer;
        //自定义公共指令编码
        int custom_common_encode = 0;
        string custom_cmd = "";

        /// <summary>
        /// Expected MAC after a MAC write; the WRITE_MAC reply is compared against it without
        /// regard to case.
        /// </summary>
        string mymac = "";
        /// <summary>
        /// Expected hardware version after a write; it is compared with the echoed value once NUL
        /// characters are removed from both.
        /// </summary>
        string my_hw_version = "";
        #region 多语言
        /// <summary>
        /// These field initializers look up the localized texts once, when the window object is
        /// constructed, and keep those values afterwards.
        /// </summary>
        string str_search_finish = Lang.ReadResxBystrKey("mfOperateSuccess");//"查询结束";
        string str_Please_connect_first = Lang.ReadResxBystrCommentOfCN("请先连接！");
        string str_Please_input_check_code_first = Lang.ReadResxBystrCommentOfCN("请先输入校验码！");
        string str_Connet = Lang.ReadResxBystrCommentOfCN("连接");
        string str_Disconnect_fail = Lang.ReadResxBystrCommentOfCN("断开连接失败！");
        string str_Read_MAC_fail_please_retry = Lang.ReadResxBystrCommentOfCN("读取失败，请重试！");
        string str_Wright_MAC_fail_please_retry = Lang.ReadResxBystrCommentOfCN("MAC焼写失败，请重试！");
        string str_Read_device_version_fail_please_retry = Lang.ReadResxBystrCommentOfCN("读取失败，请重试！");
        #endregion
        #region 统计

        private uint sendByteCount;

        private uint recByteCount;

        private TimeSpan tSpace;

        private byte sendEndByte;
        #endregion
        #region 全部升级
        public string[] sendCmdArray;//循环指令数组
        #endregion
        #region 配置相关类
        private operateConfig gOperate;
        #endregion
        #region 刷卡文件存储路径，用来做文件删除
        string cardFilePath = string.Empty;
        #endregion

        /// <summary>
        /// UDP接受数据处理回调函数
        /// </summary>
        /// <remarks>默认为UDP接受线程处理该函数，若需操作窗口控件，需切换当前线程为UI主线程。</remarks>
        /// <param name="destip">UDP数据来自该目的IP地址</param>
        /// <param name="buff">接受的数据</param>
        /// <param name="len">接受数据的长度</param>  
        public void Udp_Recv_Deal(string destip, byte[] buff, int len)
        {
            // Drops packets too short to hold the 7-byte header, and packets whose stated length
            // runs past the buffer, before any header byte is read.
            if (buff == null || len < 7 || len > buff.Length) return;

            // The log line shows every byte of the buffer as two hex digits separated by commas,
            // not just the first len bytes.
            string s = string.Join(",", buff.Select(d => d.ToString("X2")));
            LogWrite.Add_log_common("udp收到数据:" + s);

            // Payload length is little-endian: buff[5]=0x10 and buff[6]=0x01 give 0x0110, which is
            // 272.
            int data_len = buff[6];
            data_len <<= 8;
            data_len |= buff[5];

            // Session id is built from bytes 3 down to 0, so bytes 01 02 03 04 give 0x04030201.
            int CID = buff[3];
            CID <<= 8;
            CID |= buff[2];
            CID <<= 8;
            CID |= buff[1];
            CID <<= 8;
            CID |= buff[0];
            // Matching is by exact IP string; a device not yet in the search list yields null.
            DEV_INFO devSelected = Dev_List.Where(d => d.IP.Equals(destip)).FirstOrDefault();

            // SEARCH, INPUT_COUSTOM_CMD and PRODUCT replies skip the session check. For every
            // other command a packet from an unlisted IP is dropped. A session id mismatch only
            // shows a status message, and the packet is still handled below.
            if (buff[4] != (byte)UDP_CMD.SEARCH)
            {
                if (buff[4] != (byte)UDP_CMD.INPUT_COUSTOM_CMD && buff[4] != (byte)UDP_CMD.PRODUCT)
                {
                    if (devSelected == null) return;
                    if (CID != devSelected.CID)
                    {
                        // The callback runs on the UDP thread, so WPF controls may only be touched
                        // through the Dispatcher.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            toolStripStatusLabel2.Content = Lang.ReadResxBystrKey("lblSessionError");
                        });
                    }
                }
            }

            switch ((UDP_CMD)buff[4])
            {
                case UDP_CMD.SEARCH:
                    {
                        // The array is sized to len, but only the len-7 payload bytes are copied
                        // in, so the last 7 bytes stay zero and decode to NUL characters at the
                        // end of the string.
                        byte[] name = new byte[len];
                        Array.Copy(buff, 7, name, 0, len - 7);

                        DEV_INFO dev = new DEV_INFO
                        {
                            IP = destip,
                        };

                        // Encoding转换
                        Encoding gbk = Encoding.GetEncoding("GBK");
                        string buff_str = gbk.GetString(name);
                        try
                        {
                            // A reply with CRLF is read as the device name, then CRLF, then a JSON
                            // object of device properties. A reply without CRLF is taken as a bare
                            // name.
                            if (buff_str.Contains("\r\n"))
                            {
                                int nameEndSplit = buff_str.IndexOf("\r\n");
                                string deviceName = buff_str.Substring(0, nameEndSplit);
                                dev.Name = deviceName;

                                // The JSON text begins right after the two CRLF characters.
                                string jsonStr = buff_str.Substring(nameEndSplit + 2);

                                //处理搜索DEV_INFO
                                var searchInfo = JsonConvert.DeserializeObject<Model.SearchDeiceInfo>(jsonStr);

                                // Each property is copied only when the reply gives a non-empty
                                // value, so fields the device leaves out keep their DEV_INFO
                                // defaults.
                                if (!string.IsNullOrEmpty(searchInfo.Software))
                                {
                                    dev.Software = searchInfo.Software;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Hardware))
                                {
                                    dev.Hardware = searchInfo.Hardware;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.ApplicationId))
                                {
                                    dev.ApplicationId = searchInfo.ApplicationId;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Mcu))
                                {
                                    dev.Mcu = searchInfo.Mcu;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Mac))
                                {
                                    dev.Mac = searchInfo.Mac;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.BuildNum))
                                {
                                    dev.BuildNum = searchInfo.BuildNum;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.deviceId))
                                {
                                    // The first two characters of deviceId are parsed as a number
                                    // for Data.Device; for example "05..." gives 5. A unit device
                                    // keeps the whole id, any other device only its first six
                                    // characters.
                                    if (new Data.Device(int.Parse(searchInfo.deviceId.Substring(0, 2))).IsUnitDevice())
                                    {
                                        dev.Equip = new ManagerCenter.Cls.Equipment(searchInfo.deviceId);
                                    }
                                    else
                                    {
                                        dev.Equip = new ManagerCenter.Cls.Equipment(searchInfo.deviceId.Substring(0, 6));
                                    }
                                    dev.Equip.IP = dev.IP;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.BuildNum))
                                {
                                    // BuildNum splits into building and unit by its last digit:
                                    // "123" gives Build 12 and Unit 3.
                                    dev.Equip.Build = int.Parse(searchInfo.BuildNum) / 10;
                                    dev.Equip.Unit = int.Parse(searchInfo.BuildNum) % 10;

                                    dev.NotifyEquipPerpertyChange();
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Intercom))
                                {
                                    dev.Intercom = searchInfo.Intercom;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Lock1Time))
                                {
                                    dev.Lock1Time = searchInfo.Lock1Time;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Lock2Time))
                                {
                                    dev.Lock2Time = searchInfo.Lock2Time;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Gateway))
                                {
                                    dev.Gateway = searchInfo.Gateway;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.NetMask))
                                {
                                    dev.NetMask = searchInfo.NetMask;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.CompareVersion))
                                {
                                    dev.CompareVersion = searchInfo.CompareVersion;
                                }
                                // AssociateMode is copied with no emptiness check, unlike the
                                // string properties around it.
                                dev.AssociateMode = searchInfo.AssociateMode;
                                if (!string.IsNullOrEmpty(searchInfo.SettingType))
                                {
                                    dev.SettingType = searchInfo.SettingType;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Relay1))
                                {
                                    dev.Relay1 = searchInfo.Relay1;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.Relay2))
                                {
                                    dev.Relay2 = searchInfo.Relay2;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.TipVol))
                                {
                                    dev.TipVol = searchInfo.TipVol;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.TalkVol))
                                {
                                    dev.TalkVol = searchInfo.TalkVol;
                                }
                                if (!string.IsNullOrEmpty(searchInfo.DoorOpenTime2))
                                {
                                    dev.DoorOpenTime2 = searchInfo.DoorOpenTime2;
                                }
                            }
                            else
                            {
                                // Without the JSON part, the NUL padding left by the copy above is
                                // stripped from the name.
                                dev.Name = buff_str.Replace("\0", "");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad JSON body or a number parse error is logged here. The device
                            // is still listed below with whatever fields were set before the
                            // failure.
                            LogWrite.Add_log_unusual($"搜索设备,处理设备应答数据{buff_str}异常,异常信息:{ex.Message + ex.ToString()}");
                        }
                        //特殊处理设备名称 
                        new ServiceDevice().DealDeviceName(dev);
                        // The device is added only when Dev_list_search returns -1. Invoke blocks
                        // the receive thread until the add has run on the UI thread.
                        if (Dev_list_search(dev) == -1)
                        {
                            //添加
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                            {
                                // The second check by IP and MAC runs on the UI thread, where
                                // every add is serialized, so two replies from one device
                                // processed close together are not both added.
                                DEV_INFO de = Dev_List.FirstOrDefault(f => f.IP == dev.IP && f.Mac == dev.Mac);
                                if (de == null)
                                {
                                    Dev_List.Add(dev);
                                }
                            });
                        }
                        break;
                    }
                case UDP_CMD.CONNECT:
                    // Connect and disconnect replies need the status byte at offset 7.
                    if (len < 8) break;
                    if (buff[7] == 0)   //0断开与设备间的链接
                    {
                        // Clears the pending disconnect request, and the IP and check-code
                        // selectors are unlocked so a new target can be chosen.
                        udpConnect.remove_pack(devSelected.IP, "disconnect");
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("已断开连接！");
                            cboLocalIP.IsEnabled = true;
                            cboDestIP.IsEnabled = true;
                            cboCheckCode.IsEnabled = true;
                        });
                        udpConnect_flag = false;
                        udpCurrentDevice = null;
                    }
                    else    //1建立设备链接，方便后续操作
                    {
                        udpConnect.remove_pack(devSelected.IP, "connect");
                        // While searchFlag is set, the pending connect is cleared but the device
                        // is not marked as connected.
                        if (searchFlag) return;
                        udpConnect_flag = true;
                        // The current device is looked up again in Dev_List by the sender's IP,
                        // which keeps later commands tied to the listed instance.
                        udpCurrentDevice = Dev_List.Where(d => d.IP.Equals(devSelected.IP)).FirstOrDefault();
                        start_hand();//定时发送链路检测包
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("连接成功！");
                        });

                    }
                    break;
                case UDP_CMD.HAND:
                    // Any link-check reply counts as a sign of life, whatever its payload.
                    hand_timeout_count = 0;
                    break;
                case UDP_CMD.READ_MAC:
                    udpConnect.remove_pack(devSelected.IP, "read_mac");
                    string mac = "";
                    // MAC bytes at offsets 7–12 become six two-digit hex pairs joined by colons,
                    // for example 00 1A 2B 3C 4D 5E giving "00:1a:2b:3c:4d:5e", which is then
                    // upper-cased. A shorter buffer yields fewer pairs.
                    for (int i = 7; i < 13; i++)
                    {
                        if (i >= buff.Length) break;
                        else
                        {
                            mac += Convert.ToString(buff[i], 16).PadLeft(2, '0');
                            if (i != 12)
                                mac += ":";
                        }
                    }
                    if (devSelected != null)
                    {
                        devSelected.Mac = mac.ToUpper();
                    }

                    this.deviceViewModel.Mac = mac.ToUpper();
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("MAC读取成功！");
                    });
                    // Logs the sender's IP and the MAC just stored on the listed device.
                    LogWrite.Add_log_common("IP=" + devSelected.IP + ",Mac=" + devSelected.Mac);
                    break;
                case UDP_CMD.READ_ID:
                    // Only the pending read_id request is cleared here; the decoded text is not
                    // stored anywhere.
                    udpConnect.remove_pack(devSelected.IP, "read_id");
                    string id = Encoding.UTF8.GetString(buff, 7, buff.Length - 7);
                    break;
                case UDP_CMD.READ_KEY:
                    udpConnect.remove_pack(devSelected.IP, "read_key");
                    string key = Encoding.UTF8.GetString(buff, 7, buff.Length - 7);
                    break;
                case UDP_CMD.WRITE_ID:
                    // Needs the result byte at offset 7 before the pending write_id request is
                    // cleared.
                    if (len < 8) break;
                    udpConnect.remove_pack(devSelected.IP, "write_id");
                    int writeIdResult = buff[7];
                    break;
                case UDP_CMD.WRITE_KEY:
                    udpConnect.remove_pack(devSelected.IP, "write_key");
                    break;
                case UDP_CMD.WRITE_MAC:
                    // Needs the result byte at offset 7; the whole reply is then handled on the UI
                    // thread.
                    if (len < 8) break;
                    udpConnect.remove_pack(devSelected.IP, "write_mac");
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        // The write button is enabled again whatever the outcome.
                        btnWright_MAC.IsEnabled = true;
                        // A result byte of 1 means the device accepted the MAC write.
                        if (buff[7] == 1)
                        {
                            // When the payload holds the status byte plus six more bytes, the
                            // device has echoed the written MAC at offsets 8–13. That echo must
                            // match mymac, ignoring case, before success is reported.
                            if (len - 7 >= 7)
                            {
                                string macRead = "";
                                for (int i = 8; i < 14; i++)
                                {
                                    macRead += Convert.ToString(buff[i], 16).PadLeft(2, '0');
                                    if (i != 13)
                                        macRead += ":";
                                }

                                if (mymac.ToUpper().Equals(macRead.ToUpper()))
                                {
                                    if (udpCurrentDevice != null)
                                    {
                                        udpCurrentDevice.Mac = mymac.ToUpper();
                                    }
                                    string msg = Lang.ReadResxBystrCommentOfCN("MAC焼写成功！");
                                    MessageBox.Show(msg);
                                    toolStripStatusLabel2.Content = msg;
                                }
                                else
                                {
                                    string msg = Lang.ReadResxBystrCommentOfCN("MAC校验失败！");
                                    MessageBox.Show(msg);
                                    toolStripStatusLabel2.Content = msg;
                                }
                            }
                            else
                            {
                                // A success reply without an echoed MAC is accepted as is, and the
                                // expected MAC is stored on the current device.
                                if (udpCurrentDevice != null)
                                {
                                    udpCurrentDevice.Mac = mymac.ToUpper();
                                }
                                string msg = Lang.ReadResxBystrCommentOfCN("MAC焼写成功！");

                                MessageBox.Show(msg);
                                toolStripStatusLabel2.Content = msg;
                            }
                        }
                        else
                        {
                            string msg = Lang.ReadResxBystrCommentOfCN("MAC焼写失败，请重试！");
                            MessageBox.Show(msg);
                            toolStripStatusLabel2.Content = msg;
                        }
                    });

                    break;
                case UDP_CMD.GET_VERSION:
                    // The version text is taken from the payload, with its length read from the
                    // header rather than from len.
                    udpConnect.remove_pack(devSelected.IP, "read_version");

                    string versionStr = null;
                    try
                    {
                        // If data_len runs past the buffer, GetString throws, and the handler
                        // stops with an error message.
                        versionStr = Encoding.ASCII.GetString(buff, 7, data_len);
                    }
                    catch (Exception ex)
                    {
                        string msg = Lang.ReadResxBystrCommentOfCN("版本信息解析错误！");
                        MessageBox.Show(msg);
                        break;
                    }
                    // The payload is expected as "software;hardware". Anything with fewer than two
                    // parts is rejected, and any parts after the second are ignored.
                    string[] version = versionStr.Split(';');
                    if (version.Length < 2)
                    {
                        string msg = Lang.ReadResxBystrCommentOfCN("版本信息解析错误！");
                        MessageBox.Show(msg);
                        break;
                    }
                    if (devSelected != null)
                    {
                        devSelected.Software = version[0];
                        devSelected.Hardware = version[1];
                    }
                    this.deviceViewModel.Software = version[0];
                    this.deviceViewModel.Hardware = version[1];
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("设备版本读取成功！");
                    });
                    break;
                case UDP_CMD.WRITE_HW_VERSION:
                    // Needs the result byte at offset 7.
                    if (len < 8) break;
                    udpConnect.remove_pack(devSelected.IP, "write_hwversion");
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        btnWright_Version.IsEnabled = true;
                        if (buff[7] == 1)
                        {
                            // A reply longer than the status byte carries the stored hardware
                            // version starting at offset 8. data_len includes the status byte,
                            // which is why one is taken off.
                            if (len - 7 > 1)
                            {
                                //读取硬件信息
                                string hw = null;
                                try
                                {
                                    hw = Encoding.ASCII.GetString(buff, 8, data_len - 1);
                                }
                                catch (Exception ex)
                                {
                                    string msg = Lang.ReadResxBystrCommentOfCN("返回的硬件版本信息解析错误！");
                                    MessageBox.Show(msg);
                                    // This return leaves only the UI delegate; the outer switch
                                    // has already reached break.
                                    return;
                                }
                                // Padding NULs on either side do not affect the comparison.
                                if (my_hw_version.Replace("\0", "").Equals(hw.Replace("\0", "")))
                                {
                                    string msg = Lang.ReadResxBystrKey("64");
                                    MessageBox.Show(msg);
                                    toolStripStatusLabel2.Content = msg;
                                }
                                else
                                {
                                    string msg = Lang.ReadResxBystrKey("65");
                                    MessageBox.Show(msg);
                                    toolStripStatusLabel2.Content = msg;
                                }
                            }
                            else
                            {
                                // A success reply with no echoed version is reported as success
                                // without verification.
                                string msg = Lang.ReadResxBystrKey("64");
                                MessageBox.Show(msg);
                                toolStripStatusLabel2.Content = msg;
                            }
                        }
                        else
                        {
                            string msg = Lang.ReadResxBystrKey("67");
                            MessageBox.Show(msg);
                            toolStripStatusLabel2.Content = msg;
                        }
                    });
                    break;
                case UDP_CMD.REBOOT:
                    if (len < 8) break;
                    udpConnect.remove_pack(devSelected.IP, "reboot");
                    // A reboot reply ends the session whatever its result. The link check stops
                    // and connection state is cleared before the UI is reset.
                    stop_hand();
                    udpConnect_flag = false;

                    udpCurrentDevice = null;

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        btnReset.IsEnabled = true;
                        cboLocalIP.IsEnabled = true;
                        cboDestIP.IsEnabled = true;
                        cboCheckCode.IsEnabled = true;
                        // Puts the connect caption back and unlocks the address and check-code
                        // selectors for a new connection.
                        btnConnect.Content = str_Connet;

                        // Result byte 1 marks a successful reboot; any other value is reported as
                        // a failure.
                        if (buff[7] == 1) //重启成功
                        {
                            string msg = Lang.ReadResxBystrKey("68");
                            MessageBox.Show(msg);
                            toolStripStatusLabel2.Content = msg;
                        }
                        else    //重启失败
                        {
                            string msg = Lang.ReadResxBystrKey("69");
                            MessageBox.Show(msg);
                            toolStripStatusLabel2.Content = msg;
                        }
                    });
                    break;
                case UDP_CMD.PRODUCT:
                    // The sender is often missing from the search list here, so the current
                    // device's IP is used as the key for the pending request.
                    string product_ip;
                    //后台升级,这里先临时使用比较笨的办法处理
                    if (devSelected != null)
                    {
                        product_ip = devSelected.IP;
                    }
                    else
                    {
                        product_ip = udpCurrentDevice.IP;
                    }
                    // This overload of remove_pack also receives the sender and the raw packet, so
                    // the pending reset request can use the reply content.
                    udpConnect.remove_pack(product_ip, "reset", destip, buff, len);
                    break;
                case UDP_CMD.PRESET:
                    // Needs the result byte at offset 7.
                    if (len < 8) break;
                    udpConnect.remove_pack(devSelected.IP, "preset");
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        // The factory-preset button is enabled again whatever the outcome.
                        btnLeaveFactory.IsEnabled = true;
                        if (buff[7] == 1) //预配置成功
                        {
                            string msg = Lang.ReadResxBystrCommentOfCN("出厂预配置成功！");
                            MessageBox.Show(msg);
                            toolStripStatusLabel2.Content = msg;
                        }
                        else    //预配置失败
                        {
                            string msg = Lang.ReadResxBystrCommentOfCN("出厂预配置失败！");
                            MessageBox.Show(msg);
                            toolStripStatusLabel2.Content = msg;
                        }
                    });
                    break;
                case UDP_CMD.GET_COUSTOM_CMD:
                    {
                        if (len < 8) break;
                        // Byte 7 picks the text encoding of the command list that follows, which
                        // runs from offset 8 to len.
                        custom_common_encode = buff[7];
                        string received_cmd;
                        switch (custom_common_encode)
                        {
                            case 0:
                                {
                                    received_cmd = Encoding.ASCII.GetString(buff, 8, len - 8);
                                    break;
                                }
                            case 1:
                                {
                                    received_cmd = Encoding.GetEncoding("GBK").GetString(buff, 8, len - 8);
                                    break;
                                }
                            case 2:
                                {
                                    received_cmd = Encoding.Unicode.GetString(buff, 8, len - 8);
                                    break;
                                }
                            case 3:
                                {
                                    received_cmd = Encoding.UTF8.GetString(buff, 8, len - 8);
                                    break;
                                }
                            default:
                                {
                                    received_cmd = Encoding.Default.GetString(buff, 8, len - 8);
                                    break;
                                }
                        }
                        // Entries are separated by ';' and empty entries are dropped. TrimEnd with
                        // a one-element default char array removes trailing NULs, so
                        // "ID(xx):;Reboot\0\0" becomes "ID(xx):" and "Reboot".
                        string[] custom_cmd_list_1 = received_cmd.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                        // custom_cmd_list is replaced as a whole; the device-number writer checks
                        // against this list to choose its ID format.
                        custom_cmd_list = custom_cmd_list_1.Select((string d) => d.TrimEnd(new char[1])).ToArray();
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            string msg = Lang.ReadResxBystrCommentOfCN("获取自定义指令成功！");
                            toolStripStatusLabel2.Content = msg;
                        });
                        // The pending request is cleared only after the list has been stored and
                        // the status message queued.
                        udpConnect.remove_pack(devSelected.IP, "get_coustom_cmd");
                        break;
                    }
                case UDP_CMD.INPUT_COUSTOM_CMD:
                    if (len < 8) break;
                    // This whole reply, including clearing the pending request, is handled on the
                    // UI thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        // The sender may be absent from the search list, so the current device's
                        // IP is used as the key instead.
                        string custom_ip;
                        //后台升级,这里先临时使用比较笨的办法处理
                        if (devSelected != null)
                        {
                            custom_ip = devSelected.IP;
                        }
                        else
                        {
                            custom_ip = udpCurrentDevice.IP;
                        }
                        udpConnect.remove_pack(custom_ip, "coustom_cmd", destip, buff, len);

                        // The whole buffer is decoded as ASCII only to look for keywords that
                        // decide which result box, if any, is shown.
                        string str_tmp = Encoding.ASCII.GetString(buff);
                        // Replies mentioning AssociateMode always get a success or failure box,
                        // based on the result byte at offset 7.
                        if (str_tmp.Contains("AssociateMode")) //关联模式计算
                        {
                            if (buff[7] == 1)
                            {
                                System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("ComSetSucces"), Lang.ReadResxBystrKey("menuMessageTitle"),
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                                System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("menuMessageTitle"),
                                     MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else if (!str_tmp.Contains("buttonAddr"))//回车表识别添加
                        {
                            // Other replies without "buttonAddr" show a result box only when the
                            // buffer length is not one of these values. buff.Length is checked
                            // here, not len.
                            if (buff.Length != 59
                                && buff.Length != 60
                                && buff.Length != 65
                                && buff.Length != 86
                                && buff.Length != 85)
                            {
                                if (buff[7] == 1)
                                {
                                    System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("ComSetSucces"), Lang.ReadResxBystrKey("menuMessageTitle"),
                                            MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                    System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("menuMessageTitle"),
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                    });
                    break;
                case UDP_CMD.ASK_USLEEPTIME:
                    // Needs a request selector at offset 7 and a wait time at offset 8.
                    if (len < 9) break;
                    switch (buff[7])
                    {
                        // Selector 0x11 applies to the pending preset request and 0x0a to the
                        // pending reset request. The wait byte is in seconds, so 5 becomes 5000
                        // ms. Other selectors are ignored.
                        case 0x11:
                            udpConnect.set_pack_timemap(devSelected.IP, "preset", buff[8] * 1000);
                            break;
                        case 0x0a:
                            udpConnect.set_pack_timemap(devSelected.IP, "reset", buff[8] * 1000);
                            break;
                    }
                    break;
                case UDP_CMD.ERROR:
                    // Error replies are accepted but do nothing.
                    break;
            }
        }

        #region UDP通信相关
        /// <summary>
        /// 写入机号 - 带版本号和年限号
        /// </summary>
        /// <param name="deviceViewModel"></param>
        public async void btnWriteUnitDeviceNum_Version_Click(ViewModel.DeviceViewModel deviceViewModel)
        {
            // Building and house selections are always required. The type selection is required
            // only when the view model shows the unit-device type field.
            if (cboEquipBuildNum.SelectedIndex == -1)
            {
                string msg = Lang.ReadResxBystrKey("ManageTool_String2"); ;
                MessageBox.Show(msg);
                return;
            }
            if (cboEquipHouseNum.SelectedIndex == -1)
            {
                string msg = Lang.ReadResxBystrKey("ManageTool_String2");
                MessageBox.Show(msg);
                return;
            }
            if (cboEquipNumType.SelectedIndex == -1 && deviceViewModel.IsUnitDeviceAndNo5 == Visibility.Visible)
            {
                string msg = Lang.ReadResxBystrKey("ManageTool_String2");
                MessageBox.Show(msg);
                return;
            }

            string cmd = string.Empty;
            // The ID format is picked from the templates the device advertised, in this order:
            // full device IDs, then "ID(xxx-xx):", then "ID(xxxx-xx):", then any entry containing
            // "ID(xx):". The first match wins.
            if (custom_cmd_list != null && (custom_cmd_list.Contains("Device ID(xxx-xxxx-x):") || custom_cmd_list.Contains("Device ID(xx-x-xxxx-x):")))
            {
                if (custom_cmd_list.Contains("Device ID(xxx-xxxx-x):"))
                {
                    // Building 7, house 12 and type 1 give "Device ID(xxx-xxxx-x):007-0012-1".
                    // Padding the type to one digit leaves a non-empty value unchanged.
                    string build = cboEquipBuildNum.SelectedValue.ToString().PadLeft(3, '0');
                    string house = cboEquipHouseNum.SelectedValue.ToString().PadLeft(4, '0');
                    string no5 = cboEquipNumType.SelectedValue.ToString().PadLeft(1, '0');
                    cmd = "Device ID(xxx-xxxx-x):" + build + "-" + house + "-" + no5;
                }
                else if (custom_cmd_list.Contains("Device ID(xx-x-xxxx-x):"))
                {
                    // The building selection is padded to three digits and split, so its first two
                    // digits are the building and the third is the unit. For example, 123 with
                    // house 45 and type 1 gives "Device ID(xx-x-xxxx-x):12-3-0045-1".
                    string build = cboEquipBuildNum.SelectedValue.ToString().PadLeft(3, '0').Substring(0, 2);
                    string unit = cboEquipBuildNum.SelectedValue.ToString().PadLeft(3, '0').Substring(2, 1);
                    string house = cboEquipHouseNum.SelectedValue.ToString().PadLeft(4, '0');
                    string no5 = cboEquipNumType.SelectedValue.ToString().PadLeft(1, '0');
                    cmd = "Device ID(xx-x-xxxx-x):" + build + "-" + unit + "-" + house + "-" + no5;
                } 
            }
            else if (custom_cmd_list != null && custom_cmd_list.Contains("ID(xxx-xx):"))
            {
                // Building 5 and house 3 give "ID(xxx-xx):005-03".
                string build = cboEquipBuildNum.SelectedValue.ToString().PadLeft(3, '0');
                string house = cboEquipHouseNum.SelectedValue.ToString().PadLeft(2, '0');
                cmd = "ID(xxx-xx):" + build + "-" + house;

                var device = new Data.Device(this.deviceViewModel.Equip.Type);
                // For the OS write type on the "VIIP-PE7T" model, the command holds only the house
                // number from mainModel, formatted to two digits: "7" becomes "ID(xx):07".
                if (cboWriteDeviceType.SelectedValue?.ToString() == ((int)ComEnum.WriteDeviceTypeEnum.OS).ToString() && "VIIP-PE7T" == this.deviceViewModel.OtherName)
                {
                    house = int.Parse(mainModel.HouseNum).ToString("D2");
                    cmd = "ID(xx):" + house;
                }
            }
            //新增【VIIP-RELAY】VIIP-RELAY设备ID 是【ID(xxxx-xx):】格式
            else if (custom_cmd_list != null && custom_cmd_list.Contains("ID(xxxx-xx):"))
            {
                // Building is padded to four digits and house to two, so 12 and 3 give
                // "ID(xxxx-xx):0012-03".
                string build = cboEquipBuildNum.SelectedValue.ToString().PadLeft(4, '0');
                string house = cboEquipHouseNum.SelectedValue.ToString().PadLeft(2, '0');
                cmd = "ID(xxxx-xx):" + build + "-" + house;
                // For the "VIIP-RELAY" model, a building that parses to 0 is sent as 1000.
                if ("VIIP-RELAY" == this.deviceViewModel.OtherName && int.Parse(build) == 0)//VIIP-RELAY 特殊数值
                {
                    cmd = "ID(xxxx-xx):1000" + "-" + house;
                }
            }
            else if (custom_cmd_list != null && custom_cmd_list.Any(f => f.Contains("ID(xx):")))
            {
                string house = int.Parse(mainModel.HouseNum).ToString("D2");
                cmd = "ID(xx):" + house;
            }
            else
            {
                // A device that advertises none of the known templates gets a not-supported
                // message, and nothing is sent.
                string msg123 = Lang.ReadResxBystrKey("msgFunctionNotSupport");
                MessageBox.Show(msg123);
                return;
            }
            // The command is sent only after CheckWireAndDeviceConnet passes, and it goes to the
            // currently connected device on the default port.
            if (!CheckWireAndDeviceConnet()) return;
            bool result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);
        }
        #endregion

    }
}
