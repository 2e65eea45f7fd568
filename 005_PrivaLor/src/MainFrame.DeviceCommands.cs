/*
 * Discovers devices on the local network and sends them one-shot commands over UDP, as part of the
 * main window. Search combines three probes in sequence: a broadcast through udpConnect, two SIP
 * searches, and a JSON broadcast on port 23456. Each probe adds or updates entries in Dev_List.
 * connect_devAsync is the only place here that assigns a device's CID, which every later pack for
 * that device embeds, so connecting must come first. Async senders wait up to 3 seconds on a
 * ManualResetEvent that their success callback sets. Fire-and-forget senders leave the reply to
 * the Udp_Pack_* delegate they pass and post their status text through the Dispatcher. The "write"
 * handlers only send a command whose exact text is an element of custom_cmd_list.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PrivaLor.Model;
using PrivaLor.Service;
using lib_sip_upgrade.IServer;

namespace PrivaLor
{
    /// <summary>
    /// MainFrame.xaml 的交互逻辑
    /// </summary>
    public partial class MainFrame : Window
    {
        /// <summary>
        /// Exposes the mainModel field, so handlers that receive a MainFrame can read its input
        /// values, for example WriteDeviceType, UnlockTime or CallVolume.
        /// </summary>
        public MainModel MainModel
        {
            get
            {
                return mainModel;
            }
        }

        public ViewModel.MainVM MainVM
        {
            get
            {
                return mainVM;
            }
        }


        #region 整机
        /// <summary>
        /// 写入户号
        /// </summary>
        /// <param name="deviceViewModel"></param>
        public async void btnWriteNetDeviceNum_Version_Click(ViewModel.DeviceViewModel deviceViewModel)
        {
            // An empty or null house number stops here with a message; nothing is sent.
            if (string.IsNullOrEmpty(mainModel.HouseNum))
            {
                string str = Lang.ReadResxBystrKey("ManageTool_String2");
                MessageBox.Show(str);
                return;
            }
            string cmd = string.Empty;
            // Contains on a string array matches whole elements, so the device must have reported
            // this exact command text; a longer entry that merely starts with "ID(xx):" does not
            // qualify.
            if (custom_cmd_list != null && custom_cmd_list.Contains("ID(xx):"))
            {
                // The house number is sent with at least 2 digits, e.g. "5" becomes "05".
                // Text that is not a number is rejected with a message before anything is sent.
                if (!int.TryParse(mainModel.HouseNum, out int houseNum))
                {
                    MessageBox.Show(Lang.ReadResxBystrKey("ManageTool_String2"));
                    return;
                }
                string house = houseNum.ToString("D2");
                cmd = "ID(xx):" + house;
            }
            else
            {
                string msg123 = Lang.ReadResxBystrKey("msgFunctionNotSupport");
                MessageBox.Show(msg123);
                return;
            }
            // The connection check runs only after the command text is built, so a missing or
            // unsupported feature is reported before any connection problem.
            if (!CheckWireAndDeviceConnet()) return;
            // Sends to udpCurrentDevice on the shared port; the call resolves false if no reply
            // with status 1 arrives within 3 seconds.
            bool result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);

            showSendCustomCommanResult(cmd, result);
        }

        /// <summary>
        /// 写入设备类型
        /// </summary>
        /// <param name="frm"></param>
        public async void btnWriteDeviceType_Click(MainFrame frm)
        {
            // A null WriteDeviceType means nothing was chosen, so the handler returns silently
            // with no message.
            if (!frm.MainModel.WriteDeviceType.HasValue)
                return;
            // The chosen value is appended as a plain integer, for example 2 gives "Mode(x
            // :1=OS/2=GS):2"; its range is not checked here.
            int type = (int)frm.MainModel.WriteDeviceType.Value;
            string cmd = string.Empty;
            // Values are read from frm.MainModel, but the command list, connection check and send
            // all go through this instance.
            if (custom_cmd_list != null && custom_cmd_list.Contains("Mode(x :1=OS/2=GS):"))
            {
                cmd = "Mode(x :1=OS/2=GS):" + type.ToString();
            }
            else
            {
                string msg123 = Lang.ReadResxBystrKey("msgFunctionNotSupport");
                MessageBox.Show(msg123);
                return;
            }

            if (!CheckWireAndDeviceConnet()) return;
            bool result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);

            showSendCustomCommanResult(cmd, result);
        }

        /// <summary>
        /// 写入设备解锁时长
        /// </summary>
        /// <param name="frm"></param>
        public async void btnWriteDeviceUnlockTime_Click(MainFrame frm)
        {
            if (!frm.MainModel.UnlockTime.HasValue)
                return;
            int time = (int)frm.MainModel.UnlockTime.Value;
            string cmd = string.Empty;
            if (custom_cmd_list != null && custom_cmd_list.Contains("Unlock2 timer(01-30s):"))
            {
                // "D2" pads to two digits to fit the "01-30s" form, so 5 becomes "05"; 0 or values
                // above 30 are not rejected here.
                cmd = "Unlock2 timer(01-30s):" + time.ToString("D2");
            }
            else
            {
                string msg123 = Lang.ReadResxBystrKey("msgFunctionNotSupport");
                MessageBox.Show(msg123);
                return;
            }
            if (!CheckWireAndDeviceConnet()) return;
            bool result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);
            showSendCustomCommanResult(cmd, result);
        }

        /// <summary>
        /// Reports a custom-command outcome to the user twice, in a message box and in the status
        /// label. The text is the localized form of "custom command {0} succeeded" or "failed,
        /// please retry", with the command inserted.
        /// </summary>
        private void showSendCustomCommanResult(string cmd, bool result)
        {
            if (result)
            {
                // Runs on the caller's thread and sets the label directly, so it must be called
                // from the UI thread as the click handlers do.
                var tmp = string.Format(Lang.ReadResxBystrCommentOfCN("执行自定义指令\\\\{0}\\\\成功！"), cmd);
                MessageBox.Show(tmp);
                toolStripStatusLabel2.Content = tmp;
            }
            else
            {
                var tmp = string.Format(Lang.ReadResxBystrCommentOfCN("执行自定义指令\\\\{0}\\\\失败,请重试！"), cmd);
                MessageBox.Show(tmp);
                toolStripStatusLabel2.Content = tmp;
            }
        }

        /// <summary>
        /// 写入设备通话音量
        /// </summary>
        /// <param name="frm"></param>
        public async void btnWriteDeviceCallVolume_Click(MainFrame frm)
        {
            // Same flow as the unlock-time handler. The volume is appended unpadded, so 2 gives
            // "Call volume(0~2):2"; values outside 0 to 2 are not checked here.
            if (!frm.MainModel.CallVolume.HasValue)
                return;
            int time = (int)frm.MainModel.CallVolume.Value;
            string cmd = string.Empty;
            if (custom_cmd_list != null && custom_cmd_list.Contains("Call volume(0~2):"))
            {
                cmd = "Call volume(0~2):" + time.ToString();
            }
            else
            {
                string msg123 = Lang.ReadResxBystrKey("msgFunctionNotSupport");
                MessageBox.Show(msg123);
                return;
            }

            if (!CheckWireAndDeviceConnet()) return;
            bool result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);
            showSendCustomCommanResult(cmd, result);
        }

        /// <summary>
        /// 写入设备振铃音量
        /// </summary>
        /// <param name="frm"></param>
        public async void btnWriteDeviceRingingVolume_Click(MainFrame frm)
        {
            if (!frm.MainModel.RingingVolume.HasValue)
                return;
            int time = (int)frm.MainModel.RingingVolume.Value;
            string cmd = string.Empty;
            // The ringing volume is sent under the "Ringback volume(0~2):" command text and
            // appended unpadded, so 1 gives "Ringback volume(0~2):1".
            if (custom_cmd_list != null && custom_cmd_list.Contains("Ringback volume(0~2):"))
            {
                cmd = "Ringback volume(0~2):" + time.ToString();
            }
            else
            {
                string msg123 = Lang.ReadResxBystrKey("msgFunctionNotSupport");
                MessageBox.Show(msg123);
                return;
            }

            if (!CheckWireAndDeviceConnet()) return;
            bool result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);

            showSendCustomCommanResult(cmd, result);
        }

        #endregion 整机


        /// <summary>
        /// Clears Dev_List and fills it from three discovery methods. It keeps the window disabled
        /// for roughly 6.3 seconds or more: a 2-second wait, two SIP searches 300 ms apart, a
        /// 1-second pause, and up to 3 seconds of JSON replies. It returns true unless an exception
        /// escapes the outer block, and the finally block restores the UI either way.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> search_devAsync(string synchcode)
        {
            try
            {
                // searchFlag stays true for the whole search and is cleared only in the finally
                // block.
                searchFlag = true;
                btnSearch.IsEnabled = false;
                cboLocalIP.IsEnabled = false;
                this.IsEnabled = false;

                toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在搜索...");
                // Clearing first means each search rebuilds the list; entries from an earlier
                // search do not survive.
                Dev_List.Clear();

                // The first probe is built from synchcode and sent to the broadcast address on the
                // shared port with no success callback. Replies to it are left to whatever
                // udpConnect does with the "search" tag.
                byte[] info = udpCommanService.creat_search_ask(synchcode);

                using (ManualResetEvent resetEvent = new ManualResetEvent(false))
                {
                    //发送代理
                    UdpConfig_Connect.Udp_Pack_Delegate fun = new UdpConfig_Connect.Udp_Pack_Delegate(delegate (int sendtime)
                    {
                    });

                    //发送请求包
                    udpConnect.creat_udp_pack("255.255.255.255", port, info, info.Length, 4, 1, 500, fun, "search", null);

                    // Nothing sets this event and it is not passed anywhere, so WaitOne always
                    // returns after 2000 ms. The line acts as a 2-second pause off the UI thread.
                    await Task.Run(() => resetEvent.WaitOne(2000));

                    // The SIP search is run twice, 300 ms apart. SearchSipDevice resubscribes its
                    // handler each time, so the second call does not add a duplicate subscription.
                    await SearchSipDevice(this.cboLocalIP.Text, "801801");

                    await Task.Delay(300);
                    await SearchSipDevice(this.cboLocalIP.Text, "801801");

                    await Task.Delay(1000);


                    // Binds to the local IP chosen in cboLocalIP on port 23457; an unparsable
                    // address throws here and is caught below, skipping the JSON probe.
                    UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(cboLocalIP.Text), 23457));
                    try
                    {
                        udp.EnableBroadcast = true;
                        // If GetSeachDev returns null, data.ToString() throws and the catch below
                        // prints the exception, so the search still ends normally.
                        var data = GetSeachDev("ALL", "KC2153-OS");
                        //搜索命令固定为UDP广播，端口固定为23456
                        byte[] sendData = Encoding.UTF8.GetBytes(data.ToString());
                        udp.Send(sendData, sendData.Length, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 23456));
                        // Runs on a worker thread, so additions to Dev_List are marshalled to the
                        // UI thread through the Dispatcher.
                        var recvTask = Task.Run(async () =>
                        {
                            DateTime timeWaite = DateTime.Now;
                            // Replies are processed one at a time with a 30 ms pause after each.
                            // The 2-second check only applies between replies.
                            while ((DateTime.Now - timeWaite).TotalSeconds < 2)
                            {
                                //等待响应
                                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0); // 设置为0表示接收任意端口的数据  
                                // Receive blocks with no timeout. If no device answers, the loop
                                // cannot reach its 2-second check, so only the 3-second wait below
                                // bounds how long this method waits. Closing the socket in finally
                                // then ends the blocked call.
                                byte[] recvData = udp.Receive(ref endPoint);
                                //查询到设备
                                string json = System.Text.Encoding.UTF8.GetString(recvData);
                                // The reply is parsed twice: the outer JSON gives the pack, and
                                // the string from GetPlayload is parsed again as DevInfo. A
                                // malformed reply throws and ends the loop.
                                KC2153OSDeviceModel pack = Newtonsoft.Json.JsonConvert.DeserializeObject<KC2153OSDeviceModel>(json);
                                LightningUpgrade.DevInfo devInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<LightningUpgrade.DevInfo>(pack.GetPlayload());

                                var dev = new DEV_INFO()
                                {
                                    IP = devInfo.ipAddress
                                    ,
                                    Name = devInfo.deviceType
                                    ,
                                    Software = devInfo.softwareVersion
                                    ,
                                    Mac = devInfo.macAddress
                                };

                                // The new entry sets only IP, Name, Software and Mac. The match
                                // therefore compares OtherName and DeviceNumberStr against
                                // whatever DEV_INFO gives them when unset.
                                var tmp = Dev_List.FirstOrDefault(f => f.IP == dev.IP && f.OtherName == dev.OtherName && f.DeviceNumberStr == dev.DeviceNumberStr);
                                if (tmp == null)
                                {
                                    // A MAC passes only when every colon-separated part is exactly
                                    // two characters. "AA:BB:CC:DD:EE:FF" passes, while
                                    // "A:BB:CC:DD:EE:FF" or "AABBCCDDEEFF" are skipped. A null or
                                    // empty MAC passes.
                                    bool relMac = true;
                                    //兼容处理：有ipad的mac地址发送過來不是12位，就不用顯示在列表裏面了
                                    if (!string.IsNullOrEmpty(dev.Mac))
                                    {
                                        foreach (var mc in dev.Mac.Split(new char[] { ':' }))
                                        {
                                            if (mc.Length != 2)
                                            {
                                                relMac = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (relMac)
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            Dev_List.Add(dev);
                                        }));
                                    }
                                }
                                else
                                {
                                    // A device already listed only gets its MAC refreshed; its
                                    // name and version stay as first recorded.
                                    tmp.Mac = dev.Mac;
                                }
                                await Task.Delay(30);
                            }
                        });
                        // Whichever finishes first ends the wait, so this probe takes at most 3
                        // seconds even if Receive is still blocked.
                        await Task.WhenAny(recvTask, Task.Delay(3000));

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        // Closing the socket also ends a Receive still blocked in recvTask.
                        udp.Close();
                        udp = null;
                    }

                }

                // true is returned whether or not any device answered; callers read Dev_List for
                // the outcome.
                return true;

            }
            finally
            {
                btnSearch.IsEnabled = true;
                // The local IP picker is re-enabled only while udpConnect_flag is false, so it
                // stays locked when that flag is set.
                if (!udpConnect_flag)
                {
                    cboLocalIP.IsEnabled = true;
                }
                toolStripStatusLabel2.Content = str_search_finish;
                searchFlag = false;
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// 用sip 的方式搜索网口设备
        /// </summary>
        /// <param name="localIp"></param>
        /// <param name="head"></param>
        /// <returns></returns>
        public async Task SearchSipDevice(string localIp, string head)
        {
            // Uses the library's single shared server instance, so every SIP search goes through
            // the same UDP server and event.
            ISipUpgradeServer sipUdpServer = lib_sip_upgrade.Server.BaseUpgrade.SipUpgradeServer.Instance;


            await sipUdpServer.StartUdp(localIp, head);
            // Removing before adding keeps OnSearchReceived attached once, however many times this
            // method runs.
            sipUdpServer.SearchReceived -= OnSearchReceived;
            sipUdpServer.SearchReceived += OnSearchReceived;
            // Starting the UDP listener is awaited before the search is sent, so replies arriving
            // right away are heard. Results come back later through SearchReceived.
            sipUdpServer.Search(head, "VI2F-PIT5WF");
        }

        public void OnSearchReceived(lib_sip_upgrade.Model.SearchDeviceModel model)
        {
            // Unlike the JSON probe, SIP results match existing entries by IP alone. A device
            // already found another way keeps its other fields and only gets DeviceId.
            var dev = Dev_List.FirstOrDefault(f => f.IP == model.ip);
            Console.WriteLine("SIP 搜索:" + model.ip);
            if (dev == null)
            {
                dev = new DEV_INFO()
                {
                    IP = model.ip,
                    Name = model.deviceName,
                    Software = model.softVersion,
                    Mac = model.mac,
                    DeviceId = model.deviceId,
                };
                // The add goes through the Dispatcher because the event may be raised off the UI
                // thread; the lookup above does not.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    Dev_List.Add(dev);
                }));
            }
            else
            {
                dev.DeviceId = model.deviceId;
            }
        }


        /// <summary>
        /// Builds the JSON search request as a hex string. The payload is the 8-hex-character form
        /// of 100000, then "01", then the JSON byte length as 4 hex characters, then each JSON byte
        /// as two lowercase hex characters. Any exception yields null instead of throwing.
        /// </summary>
        public static UpdateSearchPack GetSeachDev(string customerId, string deviceType)
        {
            try
            {
                UpdateSearchPack pack = new UpdateSearchPack();
                // dataFlow is set to 0 for this request; the value is copied as is.
                pack.dataFlow = 0;

                MyJson mj = new MyJson();
                mj.AddItem("customerId", customerId);
                mj.AddItem("deviceType", deviceType);
                string str = mj.ToString();
                byte[] sb = System.Text.Encoding.UTF8.GetBytes(str);
                string pay = GetIntString(100000) + "01" + GetIntString((short)sb.Length).PadLeft(4, '0');
                foreach (var item in sb)
                {
                    pay += Convert.ToString(item, 16).PadLeft(2, '0');
                }
                // Two hex characters make one byte. A 10-byte JSON gives 8 + 2 + 4 + 20 = 34
                // characters, so length is 17.
                pack.length = pay.Length / 2;//实际报文长度(指payload部分实际报文长度)
                pack.payload = pay;
                return pack;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Writes an int as 4 bytes, most significant first, each as two lowercase hex characters.
        /// For example, 258 gives bytes 00 00 01 02 and the string "00000102".
        /// </summary>
        private static string GetIntString(int val)
        {
            byte[] vs = new byte[4];
            vs[3] = (byte)((val & 0X000000FF));
            vs[2] = (byte)((val & 0X0000FF00) >> 8);
            vs[1] = (byte)((val & 0X00FF0000) >> 16);
            vs[0] = (byte)((val & 0XFF000000) >> 24);
            string s = "";
            foreach (var item in vs)
            {
                s += Convert.ToString(item, 16).PadLeft(2, '0');
            }
            return s;
        }
        /// <summary>
        /// The 2-byte version of the same encoding. For example, 300 (0x012C) gives "012c", always
        /// 4 characters.
        /// </summary>
        private static string GetIntString(short val)
        {
            byte[] vs = new byte[2];
            vs[1] = (byte)((val & 0X00FF));
            vs[0] = (byte)((val & 0XFF00) >> 8);
            string s = "";
            foreach (var item in vs)
            {
                s += Convert.ToString(item, 16).PadLeft(2, '0');
            }
            return s;
        }


        /// <summary>
        /// Assigns a fresh random CID to the device before building the connect request, so the
        /// device entry keeps the new CID even if the connect fails. The result is true as soon as
        /// any reply reaches the success callback; it stays false if none arrives within 3 seconds.
        /// </summary>
        public async Task<bool> connect_devAsync(DEV_INFO device, int port)
        {
            bool result = false;
            device.CID = UdpCommanService.get_random();

            byte[] info = udpCommanService.creat_connect_ask(1, device.CID, synch_code);

            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                UdpConfig_Connect.Udp_Pack_ReceiveSuccess success = new UdpConfig_Connect.Udp_Pack_ReceiveSuccess(delegate (UdpConfig_Connect.UdpConfig_Pack pack, string destip, byte[] buff, int len)
                {
                    //显示处理流程
                    LogWrite.Add_log_common(string.Format("命令执行: destip={0},magic={1},", pack.destip, pack.magic));
                    // Any reply counts as success here; unlike the custom-command senders, the
                    // status byte is not inspected.
                    result = true;
                    resetEvent.Set();
                });
                udpConnect.creat_udp_pack(device.IP, port, info, info.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_Connect), "connect", success);
                // The wait runs on a worker thread so the awaiting caller, usually the UI, is not
                // blocked.
                await Task.Run(delegate
                {
                    resetEvent.WaitOne(3000);
                });
            }


            return result;
        }

        /// <summary>
        /// Sends the same request type as connect, but with 0 where connect passes 1, and the
        /// device's current CID. It does not wait for a reply; stop_hand runs right after the send
        /// is queued.
        /// </summary>
        public void disconnect_dev(DEV_INFO dev, int port)
        {

            byte[] TerminalInfo = udpCommanService.creat_connect_ask(0, dev.CID, synch_code);

            udpConnect.creat_udp_pack(dev.IP, port, TerminalInfo, TerminalInfo.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_DisConnect), "disconnect", null);
            // BeginInvoke lets this method be called from any thread; the status text updates
            // later on the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() => { toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在断开连接..."); }));
            stop_hand();
        }

        /// <summary>
        /// Fire-and-forget: the reply is handled by Udp_Pack_read_mac. The button is disabled here
        /// and is not re-enabled in this method.
        /// </summary>
        public void read_mac(DEV_INFO device, int port)
        {
            byte[] b = udpCommanService.creat_read_mac_pack(device.CID);
            udpConnect.creat_udp_pack(device.IP, port, b, b.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_read_mac), "read_mac", null);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                btnRead_MAC.Enabled = false;
                toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在读取MAC...");
            }));
        }
        /// <summary>
        /// Same pattern as read_mac, but passes 3000 instead of 500 to creat_udp_pack, as the other
        /// write and configure commands here do.
        /// </summary>
        public void write_mac(DEV_INFO dev, int port, byte[] mac)
        {
            byte[] b = udpCommanService.creat_write_mac_pack(dev.CID, mac);
            udpConnect.creat_udp_pack(dev.IP, port, b, b.Length, 4, 1, 3000, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_write_mac), "write_mac", null);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                btnWright_MAC.IsEnabled = false;
                toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在写入MAC...");
            }));
        }

        /// <summary>
        /// Fire-and-forget: the version reply goes to Udp_Pack_read_version, and btnRead_Version
        /// stays disabled until something else re-enables it.
        /// </summary>
        public void read_version(DEV_INFO device, int port)
        {
            byte[] b = udpCommanService.creat_read_version_pack(device.CID);
            udpConnect.creat_udp_pack(device.IP, port, b, b.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_read_version), "read_version", null);

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                btnRead_Version.Enabled = false;
                toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在读取设备版本...");
            }));
        }

        /// <summary>
        /// Sends the hardware version string for the service to pack with the device's CID; the
        /// outcome is reported by Udp_Pack_write_hwversion.
        /// </summary>
        public void write_hwversion(DEV_INFO dev, int port, string hw_version)
        {
            byte[] b = udpCommanService.creat_write_hwversion_pack(dev.CID, hw_version);
            udpConnect.creat_udp_pack(dev.IP, port, b, b.Length, 4, 1, 3000, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_write_hwversion), "write_hwversion", null);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                btnWright_Version.IsEnabled = false;
                toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在配置设备硬件版本...");
            }));
        }

        /// <summary>
        /// Sends a reboot request and returns at once; Udp_Pack_reboot handles any reply, and
        /// btnReset stays disabled here.
        /// </summary>
        public void reboot(DEV_INFO dev, int port)
        {
            byte[] b = udpCommanService.creat_reboot_pack(dev.CID);
            udpConnect.creat_udp_pack(dev.IP, port, b, b.Length, 4, 1, 1000, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_reboot), "reboot", null);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                btnReset.IsEnabled = false;
                toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在重启设备...");
            }));
        }

        /// <summary>
        /// Returns true only when a reply arrives within 3 seconds with byte 7 equal to 1; any
        /// other status or a timeout gives false. The button is re-enabled in finally even if
        /// building or sending throws.
        /// </summary>
        public async Task<bool> resetAsync(DEV_INFO dev, int port)
        {
            try
            {
                // Touches controls directly with no Dispatcher, so this must be called on the UI
                // thread.
                btnLeaveFactory.IsEnabled = false;
                byte[] info = udpCommanService.creat_reset_pack(dev.CID);

                bool result = false;
                using (ManualResetEvent resetEvent = new ManualResetEvent(false))
                {
                    UdpConfig_Connect.Udp_Pack_ReceiveSuccess successFun = new UdpConfig_Connect.Udp_Pack_ReceiveSuccess(delegate (UdpConfig_Connect.UdpConfig_Pack pack, string destip, byte[] buff, int len)
                    {
                        //显示处理流程
                        LogWrite.Add_log_common(string.Format("命令执行: destip={0},magic={1},", pack.destip, pack.magic));
                        // Byte 7 of the reply is the status byte; only the value 1 counts as
                        // success.
                        if (buff[7] == 1)
                        {
                            result = true;
                        }
                        else
                        {

                        }
                        resetEvent.Set();
                    });

                    udpConnect.creat_udp_pack(dev.IP, port, info, info.Length, 2, 1, 3000, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_reset), "reset", successFun);
                    // Resets the shared hand_timeout_count, as preset also does, when this request
                    // is sent.
                    hand_timeout_count = 0;
                    toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在进行出厂预配置...");

                    //等待节点异步返回结果
                    await Task.Run(delegate
                    {
                        resetEvent.WaitOne(3000);
                    });
                }

                return result;

            }
            finally
            {
                btnLeaveFactory.IsEnabled = true;
            }
        }

        /// <summary>
        /// Fire-and-forget version of the factory pre-configuration request with the same status
        /// text as resetAsync. Unlike resetAsync, btnLeaveFactory is not re-enabled here.
        /// </summary>
        public void preset(DEV_INFO dev, int port)
        {
            byte[] b = udpCommanService.creat_preset_pack(dev.CID);
            udpConnect.creat_udp_pack(dev.IP, port, b, b.Length, 2, 1, 3000, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_preset), "preset", null);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                btnLeaveFactory.IsEnabled = false;
                toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在进行出厂预配置...");
            }));
            hand_timeout_count = 0;
        }

        /// <summary>
        /// Returns the field's array itself, so callers see the list last stored by this window.
        /// </summary>
        public string[] Custom_cmd_list
        {
            get
            {
                return custom_cmd_list;
            }
        }




        /// <summary>
        /// Clears the custom-command combo box, then asks the device for its command list. The
        /// result is true when any reply arrives within 3 seconds. The reply contents are left to
        /// Udp_Pack_Custom_Info, which is passed along.
        /// </summary>
        public async Task<bool> get_custom_cmdAsync(DEV_INFO dev, int port)
        {
            byte[] info = udpCommanService.creat_custom_info_pack(dev.CID);

            bool result = false;

            // Clearing first means the combo box stays empty if no reply ever arrives.
            cboCustomCmd.DataSource = null;
            toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在获取自定义指令...");

            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                UdpConfig_Connect.Udp_Pack_ReceiveSuccess success = new UdpConfig_Connect.Udp_Pack_ReceiveSuccess(delegate (UdpConfig_Connect.UdpConfig_Pack pack, string destip, byte[] buff, int len)
                {
                    //显示处理流程
                    LogWrite.Add_log_common(string.Format("命令执行: destip={0},magic={1},", pack.destip, pack.magic));
                    result = true;
                    resetEvent.Set();
                });

                udpConnect.creat_udp_pack(dev.IP, port, info, info.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_Custom_Info), "get_coustom_cmd", success);
                await Task.Run(delegate
                {
                    resetEvent.WaitOne(3000);
                });
            }
            return result;
        }

        /// <summary>
        /// Sends whatever text is in cboCustomCmd, encoded with the custom_common_encode field,
        /// without waiting for a result.
        /// </summary>
        public void do_custom_cmd(DEV_INFO dev, int port)
        {
            byte[] b = udpCommanService.creat_custom_pack(dev.CID, cboCustomCmd.Text, custom_common_encode);
            udpConnect.creat_udp_pack(dev.IP, port, b, b.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_Custom), "coustom_cmd", null);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() => { toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在执行自定义指令..."); }));
        }

        /// <summary>
        /// Same as the overload above, but takes the command text from the caller instead of the
        /// combo box.
        /// </summary>
        public void do_custom_cmd(DEV_INFO dev, int port, string cmd)
        {
            byte[] b = udpCommanService.creat_custom_pack(dev.CID, cmd, custom_common_encode);
            udpConnect.creat_udp_pack(dev.IP, port, b, b.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_Custom), "coustom_cmd", null);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() => { toolStripStatusLabel2.Content = Lang.ReadResxBystrCommentOfCN("正在执行自定义指令..."); }));
        }


        /// <summary>
        /// Awaitable form used by the write handlers. It resolves true only for a reply whose byte
        /// 7 is 1 within 3 seconds, and false on any other status or a timeout.
        /// </summary>
        public async Task<bool> do_custom_cmdAsync(DEV_INFO dev, int port, string cmd)
        {
            bool result = false;
            // This local hides the field of the same name, so these async senders always use
            // encoding 1 whatever the field holds.
            int custom_common_encode = 1;
            byte[] info = udpCommanService.creat_custom_pack(dev.CID, cmd, custom_common_encode);

            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                UdpConfig_Connect.Udp_Pack_ReceiveSuccess success = new UdpConfig_Connect.Udp_Pack_ReceiveSuccess(delegate (UdpConfig_Connect.UdpConfig_Pack pack, string destip, byte[] buff, int len)
                {
                    //显示处理流程
                    LogWrite.Add_log_common(string.Format("命令执行: destip={0},magic={1},", pack.destip, pack.magic));
                    if (buff[7] == 1)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                    resetEvent.Set();
                });

                udpConnect.creat_udp_pack(dev.IP, port, info, info.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_Custom), "coustom_cmd", success);
                await Task.Run(delegate
                {
                    bool b = resetEvent.WaitOne(3000);
                });
            }

            return result;
        }

        /// <summary>
        /// Sends a command and returns the reply text. It returns null on timeout, when the status
        /// byte is not 1, or when filter rejects the text. A null filter accepts any text.
        /// </summary>
        public async Task<string> do_custom_cmdAsync(DEV_INFO dev, int port, string cmd, Func<string, bool> filter)
        {
            string result = null;
            int custom_common_encode = 1;
            byte[] info = udpCommanService.creat_custom_pack(dev.CID, cmd, custom_common_encode);

            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                UdpConfig_Connect.Udp_Pack_ReceiveSuccess success = new UdpConfig_Connect.Udp_Pack_ReceiveSuccess(delegate (UdpConfig_Connect.UdpConfig_Pack pack, string destip, byte[] buff, int len)
                {
                    //显示处理流程
                    LogWrite.Add_log_common(string.Format("命令执行: destip={0},magic={1},", pack.destip, pack.magic));
                    if (buff[7] == 1)
                    {

                        // Reads the reply text from byte 8 onward. The length is buff.Length - 9,
                        // which drops one byte for the 0x00 terminator; buff[7] is the status byte
                        // and bytes 0..7 are never text. Example: a 20-byte buffer yields 11 bytes
                        // of text at offsets 8..18.
                        string ret = Encoding.UTF8.GetString(buff, 8, buff.Length - 8 - 1);//有一位结束符0x00，所以有-1

                        // filter lets the caller reject a reply, such as an error text, so that
                        // null is returned instead.
                        if (filter != null)
                        {
                            if (filter(ret))
                            {

                                result = ret;//设备不支持这个命令时会回复错误,所以这里最好做一下判断.
                            }
                        }
                        else
                        {
                            result = ret;
                        }

                    }
                    else
                    {
                    }
                    resetEvent.Set();
                });

                udpConnect.creat_udp_pack(dev.IP, port, info, info.Length, 4, 1, 500, new UdpConfig_Connect.Udp_Pack_Delegate(Udp_Pack_Custom), "coustom_cmd", success);
                await Task.Run(delegate
                {
                    bool b = resetEvent.WaitOne(3000);
                });
            }
            // result is set inside the callback; after a timeout it is still null.
            return result;
        }
    }
}
