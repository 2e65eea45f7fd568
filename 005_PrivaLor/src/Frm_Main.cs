/*
 * Runs a UDP configuration session with network devices. A listener is opened on the chosen local
 * IP and port 10000. The form broadcasts a search, connects to one device by IP with a check code,
 * and then sends requests: read or write the MAC, read the version, write the hardware version,
 * reboot, reset, preset, and fetch or run custom commands. Each request goes through
 * udpConnect.creat_udp_pack with a name and a failure callback. Replies come back through
 * Udp_Recv_Deal, which switches on byte 4, cancels the pending packet by name with remove_pack and
 * updates controls through Invoke. Session state (udpConnect_flag, udpCurrentDevice, cid, dest_ip,
 * synch_code) is shared by the click handlers, the receive handler and the handshake timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;
using Common;
using PrivaLor.Service;
using PrivaLor.Model;
using System.Configuration;
using System.Timers;

namespace PrivaLor
{
    public partial class Frm_Main : Form
    {
        /// <summary>
        /// Builds every request byte array (search, connect, handshake, MAC, version, custom and
        /// batch packets). The form only passes those arrays on to udpConnect.
        /// </summary>
        UdpCommanService udpCommanService = new UdpCommanService();

        /// <summary>
        /// Used both as the local listening port and as the destination port of every send,
        /// including the broadcast search.
        /// </summary>
        public const int port = 10000;
        /// <summary>
        /// Stays null until the first Search or Connect click, or until a local-IP change opens a
        /// listener. Every send method dereferences it, so a listener must exist before any request
        /// is sent.
        /// </summary>
        UdpConfig_Connect udpConnect;
        /// <summary>
        /// Devices seen in search replies, without duplicates by Name plus IP. It is cleared
        /// together with deviceDgv, so list index and row index stay in step.
        /// </summary>
        public List<DEV_INFO> Dev_List;
        /// <summary>
        /// Becomes true only when a connect reply has a nonzero byte 7. Every action button checks
        /// it before sending anything.
        /// </summary>
        bool udpConnect_flag;//默认未连接
        /// <summary>
        /// The Dev_List entry whose IP equals dest_ip at connect time. It is null when the IP was
        /// typed rather than found by search, and then the MAC and version results are shown but
        /// not cached on a device.
        /// </summary>
        DEV_INFO udpCurrentDevice;//当前连接UDP设备
        /// <summary>
        /// A new random session id is drawn on every connect and put into each later request.
        /// Replies carry it little-endian in bytes 0–3.
        /// </summary>
        int cid = 0;
        string local_ip;
        string dest_ip;
        /// <summary>
        /// The check-code text. It goes into search, connect and disconnect packets, and the
        /// handshake timer reuses it for its forced disconnect.
        /// </summary>
        string synch_code;
        /// <summary>
        /// Counts timer ticks since the last handshake reply (type 16). It is zeroed by start_hand,
        /// by that reply, and after sending reset or preset.
        /// </summary>
        int hand_timeout_count;//握手计时器 超时强制断开连接
        System.Timers.Timer timer;
        /// <summary>
        /// Encoding selector taken from byte 7 of the last custom-command list reply. It is sent
        /// back with the command when executing. It stays 0 if no list has been fetched.
        /// </summary>
        int custom_common_encode;
        /// <summary>
        /// The custom command selected before a list refresh. The type 22 handler reselects it if
        /// the new list still contains it.
        /// </summary>
        string custom_cmd;
        /// <summary>
        /// The MAC and hardware version last sent for writing. The type 5 and type 3 replies
        /// compare the device's echo against these.
        /// </summary>
        string mymac, my_hw_version;
        /// <summary>
        /// Localized message texts, filled once by SetResourceCulture and reused by the failure
        /// callbacks and the click handlers.
        /// </summary>
        string str_search_finish, str_Please_connect_first,str_Please_input_check_code_first,str_Connet, str_Disconnect_fail, str_Read_MAC_fail_please_retry,
            str_Wright_MAC_fail_please_retry, str_Read_device_version_fail_please_retry;

        /// <summary>
        /// Builds the controls, applies localized texts, optionally overrides Config.CustomerName
        /// from the CustomerName app setting, and binds the local IP list. The handshake timer is
        /// created stopped and only started by start_hand after a successful connect.
        /// </summary>
        public Frm_Main()
        {
            InitializeComponent();
            SetResourceCulture();
            string customer_name = ConfigurationManager.AppSettings["CustomerName"];
            if (!string.IsNullOrWhiteSpace(customer_name))
            {
                Config.CustomerName = customer_name;
            }
            udpConnect = null;
            udpConnect_flag = false;
            udpCurrentDevice = null;
            // The list is rebuilt on every drop-down by cboLocalIP_DropDown. Changing the selected
            // text opens a new listener in cboLocalIP_TextChanged.
            cboLocalIP.DataSource = LocalIPHelper.GetLocalIPString();   //初始化本机IP地址
            Dev_List = new List<DEV_INFO>();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // timer_Elapsed updates controls through Invoke.
            timer = new System.Timers.Timer();
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Stop();
        }
        /// <summary>
        /// Replaces the designer's texts with entries looked up through Lang by their Chinese text.
        /// The window title is AppName plus version when AppName is set; otherwise the title is the
        /// localized default name plus version.
        /// </summary>
        void SetResourceCulture()
        {
            string app_name = ConfigurationManager.AppSettings["AppName"];
            if (!String.IsNullOrWhiteSpace(app_name))
            {
                this.Text = app_name + ConfigurationManager.AppSettings["version"];
            }
            else
            {
                this.Text = Lang.ReadResxBystrCommentOfCN("配置工具") + ConfigurationManager.AppSettings["version"];
            }

            btnSearch.Text = Lang.ReadResxBystrCommentOfCN("搜索");
            btnConnect.Text = Lang.ReadResxBystrCommentOfCN("连接");
            btnRead_Version.Text = Lang.ReadResxBystrCommentOfCN("读取");
            btnRead_MAC.Text = Lang.ReadResxBystrCommentOfCN("读取");
            btnWright_MAC.Text = Lang.ReadResxBystrCommentOfCN("写入");
            btnWright_Version.Text = Lang.ReadResxBystrCommentOfCN("写入");
            btnGetCustomCmd.Text = Lang.ReadResxBystrCommentOfCN("获取");
            btnExecuteCustomCmd.Text = Lang.ReadResxBystrCommentOfCN("执行");
            btnReset.Text = Lang.ReadResxBystrCommentOfCN("重启");
            btnRecoverDefaultSetting.Text = Lang.ReadResxBystrCommentOfCN("恢复默认设置");
            btnLeaveFactory.Text = Lang.ReadResxBystrCommentOfCN("出厂预配置");

            lbl_Local_IP.Text = Lang.ReadResxBystrCommentOfCN("本机IP") + ":";
            lbl_Destination_IP.Text = Lang.ReadResxBystrCommentOfCN("目的IP") + ":";
            lbl_Check_Code.Text = Lang.ReadResxBystrCommentOfCN("验证码") + ":";

            tabPage1_Single_mode.Text = Lang.ReadResxBystrCommentOfCN("单机模式");
            label_Software_version.Text = Lang.ReadResxBystrCommentOfCN("软件版本");
            label_Hardware_version.Text = Lang.ReadResxBystrCommentOfCN("硬件版本") + ":";
            // Only the word is translated. The example MAC after it stays literal and shows the
            // colon form that btnWright_MAC_Click produces.
            label_Format.Text = Lang.ReadResxBystrCommentOfCN("格式") + ": 80:7A:7F:00:8A:E4";
            GroupBox_Custom_order.Text = Lang.ReadResxBystrCommentOfCN("自定义指令");
            cbx_Auto_get_Custom_order_when_connected.Text = Lang.ReadResxBystrCommentOfCN("连接自动获取自定义指令");

            帮助ToolStripMenuItem.Text = Lang.ReadResxBystrCommentOfCN("帮助");
            更新说明ToolStripMenuItem.Text = Lang.ReadResxBystrCommentOfCN("更新说明");
            使用说明ToolStripMenuItem.Text = Lang.ReadResxBystrCommentOfCN("使用说明");
            关于ToolStripMenuItem1.Text = Lang.ReadResxBystrCommentOfCN("关于");
            关于软件ToolStripMenuItem.Text = Lang.ReadResxBystrCommentOfCN("关于软件");
            
            deviceDgv.Columns[0].Text = Lang.ReadResxBystrCommentOfCN("设备名");
            deviceDgv.Columns[1].Text = Lang.ReadResxBystrCommentOfCN("IP地址");

            // These are cached once here, so texts shown later by callbacks on other threads do
            // not need a lookup each time.
            str_search_finish = Lang.ReadResxBystrCommentOfCN("搜索完成");
            str_Please_connect_first = Lang.ReadResxBystrCommentOfCN("请先连接！");
            str_Please_input_check_code_first = Lang.ReadResxBystrCommentOfCN("请先输入验证码！");
            str_Connet = Lang.ReadResxBystrCommentOfCN("连接");
            str_Disconnect_fail = Lang.ReadResxBystrCommentOfCN("断开连接失败！");
            str_Read_MAC_fail_please_retry = Lang.ReadResxBystrCommentOfCN("读取MAC失败,请重试！");
            str_Wright_MAC_fail_please_retry = Lang.ReadResxBystrCommentOfCN("写入MAC失败,请重试！");
            str_Read_device_version_fail_please_retry = Lang.ReadResxBystrCommentOfCN("读取设备版本失败,请重试！");
        }
        #region "//发包超时回调"
        /// <summary>
        /// Failure and end callback for the broadcast search. creat_udp_pack calls it with a send
        /// count, and only the count matching the 4 passed in search_dev ends the search. The local
        /// IP stays locked while connected, because changing it would close the socket of the live
        /// session.
        /// </summary>
        void Udp_Pack_Search(int sendtime)
        {
            if (sendtime == 4){
                btnConnect.Invoke(new EventHandler(delegate
                {
                    btnSearch.Enabled = true;
                    if (!udpConnect_flag)
                    {
                        cboLocalIP.Enabled = true;
                    }
                    toolStripStatusLabel2.Text = str_search_finish;
                }));
            }
        }
        /// <summary>
        /// Called when the connect request gets no reply after its last send. Clears the session
        /// state and turns the toggle button back to Connect, since btnConnect_Click already
        /// relabeled it Disconnect.
        /// </summary>
        void Udp_Pack_Connect(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnConnect.Enabled = true;
                    cboLocalIP.Enabled = true;
                    cboDestIP.Enabled = true;
                    cboCheckCode.Enabled = true;
                    udpConnect_flag = false;
                    udpCurrentDevice = null;
                    MessageBox.Show(Lang.ReadResxBystrCommentOfCN("连接失败，请重试！"));
                    btnConnect.Text = str_Connet;
                    toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("连接失败！");
                }));
            }
        }
        /// <summary>
        /// Called when the disconnect request is never answered. The session is still dropped
        /// locally: the flag and device are cleared, and the address fields are unlocked again.
        /// </summary>
        void Udp_Pack_DisConnect(int sendtime)
        {
            if (sendtime == 4)
            {
                udpConnect_flag = false;
                udpCurrentDevice = null;
                this.Invoke(new EventHandler(delegate
                {
                    cboLocalIP.Enabled = true;
                    cboDestIP.Enabled = true;
                    cboCheckCode.Enabled = true;
                    MessageBox.Show(str_Disconnect_fail);
                    toolStripStatusLabel2.Text = str_Disconnect_fail;
                }));
            }
        }
        /// <summary>
        /// Read-MAC timeout: re-enables the button that read_mac disabled and reports the failure.
        /// </summary>
        void Udp_Pack_read_mac(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnRead_MAC.Enabled = true;
                    MessageBox.Show(str_Read_MAC_fail_please_retry);
                    toolStripStatusLabel2.Text = str_Read_MAC_fail_please_retry;
                }));
            }
        }
        /// <summary>
        /// Write-MAC timeout: re-enables the write button that write_mac disabled.
        /// </summary>
        void Udp_Pack_write_mac(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnWright_MAC.Enabled = true;
                    MessageBox.Show(str_Wright_MAC_fail_please_retry);
                    toolStripStatusLabel2.Text = str_Wright_MAC_fail_please_retry;
                }));
            }
        }
        /// <summary>
        /// Version-read timeout: re-enables the read button disabled by read_version.
        /// </summary>
        void Udp_Pack_read_version(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnRead_Version.Enabled = true;
                    MessageBox.Show(str_Read_device_version_fail_please_retry);
                    toolStripStatusLabel2.Text = str_Read_device_version_fail_please_retry;
                }));
            }
        }
        /// <summary>
        /// Hardware-version write timeout: re-enables the button disabled by write_hwversion.
        /// </summary>
        void Udp_Pack_write_hwversion(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnWright_Version.Enabled = true;
                    string str = Lang.ReadResxBystrCommentOfCN("配置硬件版本失败,请重试！");
                    MessageBox.Show(str);
                    toolStripStatusLabel2.Text = str;
                }));
            }
        }
        /// <summary>
        /// Reboot timeout: re-enables the reset button. The session itself is left as it was.
        /// </summary>
        void Udp_Pack_reboot(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnReset.Enabled = true;
                    string str = Lang.ReadResxBystrCommentOfCN("重启设备失败,请重试！");
                    MessageBox.Show(str);
                    toolStripStatusLabel2.Text = str;
                }));
            }
        }
        /// <summary>
        /// Checks 2, not 4, because reset sends its packet with a count of 2. The callback
        /// therefore has to match that smaller count to report the failure.
        /// </summary>
        void Udp_Pack_reset(int sendtime)
        {
            if (sendtime == 2)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnRecoverDefaultSetting.Enabled = true;
                    string str = Lang.ReadResxBystrCommentOfCN("恢复默认设置失败,请重试！");
                    MessageBox.Show(str);
                    toolStripStatusLabel2.Text = str;
                }));
            }
        }
        /// <summary>
        /// Like Udp_Pack_reset: preset is also sent with a count of 2, so failure is reported at
        /// count 2.
        /// </summary>
        void Udp_Pack_preset(int sendtime)
        {
            if (sendtime == 2)
            {
                this.Invoke(new EventHandler(delegate
                {
                    btnLeaveFactory.Enabled = true;
                    string str = Lang.ReadResxBystrCommentOfCN("出厂预配置失败,请重试！");
                    MessageBox.Show(str);
                    toolStripStatusLabel2.Text = str;
                }));
            }
        }
        /// <summary>
        /// A failed list fetch only updates the status bar. No message box is shown, because this
        /// fetch can run automatically right after connecting.
        /// </summary>
        void Udp_Pack_Custom_Info(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("请求自定义指令失败,请重试！");
                }));
            }
        }
        /// <summary>
        /// Custom-command timeout: re-enables the combo box and Execute button that do_custom_cmd
        /// locked, and names the command in the message.
        /// </summary>
        void Udp_Pack_Custom(int sendtime)
        {
            if (sendtime == 4)
            {
                this.Invoke(new EventHandler(delegate
                {
                    cboCustomCmd.Enabled = true;
                    btnExecuteCustomCmd.Enabled = true;
                    string str = string.Format(Lang.ReadResxBystrCommentOfCN("执行自定义指令\\{0}\\失败,请重试！"), cboCustomCmd.Text);
                    MessageBox.Show(str);
                    toolStripStatusLabel2.Text = str;
                }));
            }
        }
        #endregion

        //启动握手
        private void start_hand()
        {
            // Zeroes the counter before starting, so a new session begins with no missed ticks.
            // With a 2000 ms interval and the limit of 3 in timer_Elapsed, the session drops about
            // 6 s after the last handshake reply.
            hand_timeout_count = 0;
            timer.Interval = 2000;
            timer.Start();
        }
        //停止握手
        private void stop_hand()
        {
            // Only stops the tick. The counter is left as it is and is zeroed again by the next
            // start_hand.
            timer.Stop();
        }
        /// <summary>
        /// Clears earlier results, then broadcasts the search request to 255.255.255.255. Each
        /// answering device arrives later as a type 20 reply and is added to Dev_List and the list
        /// view. Search and local IP stay disabled until Udp_Pack_Search runs at send count 4.
        /// </summary>
        public void search_dev(string synchcode)
        {
            Dev_List.Clear();
            deviceDgv.Items.Clear();

            byte[] buff = udpCommanService.creat_search_ask(synchcode);
            //发送UDP广播包
            udpConnect.creat_udp_pack("255.255.255.255", port, buff, buff.Length, 4, 1, 500, Udp_Pack_Search, "search");

            btnSearch.Enabled = false;
            cboLocalIP.Enabled = false;
            toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在搜索...");
        }
        public void connect_dev(string ip,int port)
        {
            // A fresh id for every connect. Replies whose bytes 0–3 carry an older id can then be
            // told apart from the current session.
            cid = UdpCommanService.get_random();
            // Connect and disconnect use the same builder: connect_dev passes 1 and the disconnect
            // paths pass 0, along with the current cid and check code.
            byte[] buff = udpCommanService.creat_connect_ask(1, cid, synch_code);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 500, Udp_Pack_Connect, "connect");

            cboLocalIP.Enabled = false;
            cboDestIP.Enabled = false;
            cboCheckCode.Enabled = false;
            toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在连接...");
        }
        /// <summary>
        /// Reuses the session's cid and check code. The handshake stops at once instead of waiting
        /// for the reply, so the timer cannot force a second disconnect while this one is pending.
        /// </summary>
        public void disconnect_dev(string ip,int port)
        {
            byte[] buff = udpCommanService.creat_connect_ask(0, cid, synch_code);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 500, Udp_Pack_DisConnect, "disconnect");

            this.Invoke(new EventHandler(delegate
            {
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在断开连接...");
            }));
            stop_hand();
        }
        /// <summary>
        /// Uses a 1000 ms interval. The button stays disabled until a type 7 reply or
        /// Udp_Pack_read_mac re-enables it.
        /// </summary>
        public void read_mac(string ip,int port)
        {
            byte[] buff = udpCommanService.creat_read_mac_pack(cid);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 1000, Udp_Pack_read_mac, "read_mac");

            this.Invoke(new EventHandler(delegate
            {
                btnRead_MAC.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在读取MAC...");
            }));
        }
        /// <summary>
        /// mac holds the six bytes already parsed by btnWright_MAC_Click. The 3000 ms interval
        /// leaves the device longer to answer a write than a read.
        /// </summary>
        public void write_mac(string ip,int port, byte[] mac)
        {
            byte[] buff = udpCommanService.creat_write_mac_pack(cid, mac);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 3000, Udp_Pack_write_mac, "write_mac");

            this.Invoke(new EventHandler(delegate
            {
                btnWright_MAC.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在写入MAC...");
            }));
        }
        /// <summary>
        /// The type 9 reply fills both version boxes and caches them on udpCurrentDevice when one
        /// is set.
        /// </summary>
        public void read_version(string ip, int port)
        {
            byte[] buff = udpCommanService.creat_read_version_pack(cid);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 1000, Udp_Pack_read_version, "read_version");

            this.Invoke(new EventHandler(delegate
            {
                btnRead_Version.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在读取设备版本...");
            }));
        }
        /// <summary>
        /// The reply (type 3) is checked against my_hw_version, which the click handler set to the
        /// same text before calling.
        /// </summary>
        public void write_hwversion(string ip, int port, string hw_version)
        {
            byte[] buff = udpCommanService.creat_write_hwversion_pack(cid, hw_version);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 3000, Udp_Pack_write_hwversion, "write_hwversion");

            this.Invoke(new EventHandler(delegate
            {
                btnWright_Version.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在配置设备硬件版本...");
            }));
        }
        /// <summary>
        /// The type 13 reply ends the session whatever its result byte says, because the device
        /// goes offline.
        /// </summary>
        public void reboot(string ip, int port)
        {
            byte[] buff = udpCommanService.creat_reboot_pack(cid);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 1000, Udp_Pack_reboot, "reboot");

            this.Invoke(new EventHandler(delegate
            {
                btnReset.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在重启设备...");
            }));
        }
        /// <summary>
        /// Sent with a count of 2 and a 3000 ms interval. The device can extend this pending packet
        /// through a type 25 reply. The handshake counter is zeroed afterwards, so the timer starts
        /// a full count from this request.
        /// </summary>
        public void reset(string ip, int port)
        {
            byte[] buff = udpCommanService.creat_reset_pack(cid);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 2, 1, 3000, Udp_Pack_reset, "reset");

            this.Invoke(new EventHandler(delegate
            {
                btnRecoverDefaultSetting.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在恢复默认设置...");
            }));
            hand_timeout_count = 0;

        }
        /// <summary>
        /// Like reset: count 2 and 3000 ms, extendable by type 25 with selector 0x11, and the
        /// handshake counter is zeroed.
        /// </summary>
        public void preset(string ip, int port)
        {
            byte[] buff = udpCommanService.creat_preset_pack(cid);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 2, 1, 3000, Udp_Pack_preset, "preset");

            this.Invoke(new EventHandler(delegate
            {
                btnLeaveFactory.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在进行出厂预配置...");
            }));
            hand_timeout_count = 0;
        }
        /// <summary>
        /// The combo box is unbound right away, so an old list is not shown while the new one (type
        /// 22) is on its way.
        /// </summary>
        public void get_custom_cmd(string ip, int port)
        {
            byte[] buff = udpCommanService.creat_custom_info_pack(cid);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 500, Udp_Pack_Custom_Info, "get_coustom_cmd");

            this.Invoke(new EventHandler(delegate
            {
                cboCustomCmd.DataSource = null;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在获取自定义指令...");
            }));
        }

        /// <summary>
        /// Sends the combo box text with the encoding byte from the last list reply. If no list was
        /// fetched, custom_common_encode is still 0.
        /// </summary>
        public void do_custom_cmd(string ip, int port)
        {
            byte[] buff = udpCommanService.creat_custom_pack(cid, cboCustomCmd.Text, custom_common_encode);
            //发送UDP包
            udpConnect.creat_udp_pack(ip, port, buff, buff.Length, 4, 1, 500, Udp_Pack_Custom, "coustom_cmd");

            this.Invoke(new EventHandler(delegate
            {
                cboCustomCmd.Enabled = false;
                btnExecuteCustomCmd.Enabled = false;
                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("正在执行自定义指令...");
            }));
        }
        #region"/搜索"
        /// <summary>
        /// Linear search that returns the index of the first entry whose Name and IP both match, or
        /// -1. The same device under a new name counts as a new entry.
        /// </summary>
        int Dev_list_search(DEV_INFO dev)
        {
            //遍历列表
            for (int i = 0; i < Dev_List.Count; i++)
            {
                if (Dev_List[i].Name == dev.Name && Dev_List[i].IP == dev.IP)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Called from the receive path, so the row is added through Invoke on the list view.
        /// Column 0 holds the name and column 1 the IP; listView1_SelectedIndexChanged_1 reads
        /// column 1.
        /// </summary>
        void listView_add_item(DEV_INFO dev)
        {
            deviceDgv.Invoke(new EventHandler(delegate
            {
                // 显示设备信息
                ListViewItem Devitem = new ListViewItem(dev.Name); // 将DEV_INFO 添加到列表
                Devitem.SubItems.Add(dev.IP);
                deviceDgv.Items.Add(Devitem);
            }));
        }
        #endregion
        //Udp收包处理
        public void Udp_Recv_Deal(string destip, byte[] buff, int len)
        {
            // Anything shorter than the 7-byte header, or claiming more bytes than the buffer
            // holds, is dropped before any index is read.
            if (buff == null || len < 7 || len > buff.Length)
            {
                return;
            }
            // Little-endian 16-bit length: byte 5 = 0x0C and byte 6 = 0x00 give (0 << 8) | 12 =
            // 12.
            int data_len = buff[6];
            data_len =(data_len << 8) | buff[5];

            // Built from byte 3 down to byte 0, so bytes 78 56 34 12 give 0x12345678.
            int CID = buff[3];
            CID <<= 8;
            CID |= buff[2];
            CID <<= 8;
            CID |= buff[1];
            CID <<= 8;
            CID |= buff[0];

            if (CID != cid)
            {
                //不是该CID,有问题

                this.Invoke(new EventHandler(delegate
                {
                }));
            }
            switch (buff[4])
            {
                // Search reply. Bytes from 7 to len are decoded as GBK for the device name, and
                // the sender's address becomes the IP.
                case 20:
                    {
                        byte[] tempBuf = new byte[len];
                        Array.Copy(buff, 7, tempBuf, 0, len - 7);
                        DEV_INFO devtemp = new DEV_INFO();
                        Encoding gbk = Encoding.GetEncoding("GBK");
                        devtemp.Name = gbk.GetString(tempBuf);
                        devtemp.IP = destip;
                        // The name passes through DealDeviceName before the duplicate check, so
                        // the check compares whatever name that call leaves.
                        new ServiceDevice().DealDeviceName(devtemp);
                        if (Dev_list_search(devtemp) == -1)
                        {
                            Dev_List.Add(devtemp);
                            listView_add_item(devtemp);
                            // Only the first device found fills cboDestIP, and only when not
                            // connected, so the target of a live session is never changed.
                            if (Dev_List.Count == 1 && !udpConnect_flag)
                            {
                                this.Invoke(new EventHandler(delegate
                                    {
                                        cboDestIP.Text = destip;
                                    }));
                            }
                        }
                        break;
                    }
                // Connect or disconnect reply. Byte 7 = 0 acknowledges a disconnect, and any other
                // value means connected. The len < 8 guard makes sure byte 7 exists.
                case 1:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //断开连接
                        if (buff[7] == 0)
                        {
                            // Pending packets are keyed by dest_ip, the address that was sent to,
                            // not by the reply's source address.
                            udpConnect.remove_pack(dest_ip, "disconnect");
                            //取消对方连接
                            this.Invoke(new EventHandler(delegate
                            {
                                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("已断开连接！");
                                cboLocalIP.Enabled = true;
                                cboDestIP.Enabled = true;
                                cboCheckCode.Enabled = true;
                            }));

                            udpConnect_flag = false;
                            udpCurrentDevice = null;
                        }
                        //连接
                        else
                        {
                            udpConnect.remove_pack(dest_ip, "connect");
                            udpConnect_flag = true;
                            // Null when dest_ip was typed and not found by search. Later MAC and
                            // version results are then not cached on a device.
                            udpCurrentDevice = Dev_List.Where(d => d.IP.Equals(dest_ip)).FirstOrDefault();
                            start_hand();

                            this.Invoke(new EventHandler(delegate
                            {
                                toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("连接成功！");
                            }));
                            // With the box checked, the custom-command list is requested right
                            // after connecting. The connect click saved the current selection in
                            // custom_cmd, so it can be reselected.
                            if (cbx_Auto_get_Custom_order_when_connected.Checked)
                            {
                                get_custom_cmd(dest_ip, port);
                            }
                        }

                        break;
                    }
                // Handshake reply: clearing the counter keeps the session alive for three more
                // timer ticks.
                case 16:
                    {
                        //接收到握手反馈包
                        hand_timeout_count = 0;
                        break;
                    }
                // MAC reply with six bytes at 7–12, so at least 13 bytes are needed. Each byte
                // becomes two hex digits, for example 0x0a becomes "0a" after PadLeft, joined by
                // colons and uppercased, as in 80:7A:7F:00:8A:E4.
                case 7:
                    {
                        if (len < 13)
                        {
                            break;
                        }
                        //读取MAC
                        udpConnect.remove_pack(dest_ip, "read_mac");
                        string Mac = "";
                        for (int i = 7; i < 13; i++)
                        {
                            Mac = Mac + Convert.ToString(buff[i], 16).PadLeft(2, '0');
                            if (i != 12)
                            {
                                Mac = Mac + ":";
                            }
                        }
                        if (udpCurrentDevice != null)
                        {
                            udpCurrentDevice.Mac = Mac.ToUpper();
                        }

                        this.Invoke(new EventHandler(delegate
                        {
                            txtMac.Text = Mac.ToUpper();
                            btnRead_MAC.Enabled = true;
                            toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("MAC读取成功！");
                        }));

                        break;
                    }
                // The next four reply types only cancel the pending packet of the matching name
                // ("read_id", "read_key", "write_id", "write_key"). Nothing on screen changes.
                case 139:
                    {
                        //MCUID 
                        udpConnect.remove_pack(dest_ip, "read_id");
                        string str_mcu_id = Encoding.UTF8.GetString(buff, 7, buff.Length - 7);
                        break;
                    }
                case 143:
                    {
                        //MCUkey 
                        udpConnect.remove_pack(dest_ip, "read_key");
                        string str_mcu_key = Encoding.UTF8.GetString(buff, 7, buff.Length - 7);
                        break;
                    }
                case 137:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //写MCUID 
                        udpConnect.remove_pack(dest_ip, "write_id");
                        int MCU_ID_result = buff[7];
                        break;
                    }
                case 141:
                    {
                        //写MCUKEY 
                        udpConnect.remove_pack(dest_ip, "write_key");
                        break;
                    }
                // MAC write result: byte 7 = 1 means written. If the payload has at least seven
                // bytes (len ≥ 14), bytes 8–13 echo the MAC and must equal mymac, ignoring case. A
                // reply with only the result byte is accepted without the echo check.
                case 5:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //写MAC
                        udpConnect.remove_pack(dest_ip, "write_mac");
                        this.Invoke(new EventHandler(delegate
                        {

                            btnWright_MAC.Enabled = true;

                            if (buff[7] == 1)
                            {
                                if (len - 7 >= (6 + 1))
                                {
                                    string Mac = "";
                                    for (int i = 8; i < 14; i++)
                                    {
                                        Mac = Mac + Convert.ToString(buff[i], 16).PadLeft(2, '0');
                                        if (i != 13)
                                        {
                                            Mac = Mac + ":";
                                        }
                                    }
                                    if (mymac.ToUpper().Equals(Mac.ToUpper()))
                                    {
                                        if (udpCurrentDevice != null)
                                        {
                                            udpCurrentDevice.Mac = mymac.ToUpper();
                                        }
                                        string str = Lang.ReadResxBystrCommentOfCN("MAC焼写成功！");
                                        MessageBox.Show(str);
                                        toolStripStatusLabel2.Text = str;
                                    }
                                    else
                                    {
                                        string str = Lang.ReadResxBystrCommentOfCN("MAC校验失败！");
                                        MessageBox.Show(str);
                                        toolStripStatusLabel2.Text = str;
                                    }
                                }
                                else
                                {
                                    if (udpCurrentDevice != null)
                                    {
                                        udpCurrentDevice.Mac = mymac.ToUpper();
                                    }
                                    string str = Lang.ReadResxBystrCommentOfCN("MAC焼写成功！");
                                    MessageBox.Show(str);
                                    toolStripStatusLabel2.Text = str;
                                }

                            }
                            else
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("MAC焼写失败，请重试！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                        }));

                        break;
                    }
                // Version reply: data_len ASCII bytes from offset 7, "software;hardware". For
                // example, "V2.1;H3" fills the boxes with "V2.1" and "H3". GetString throws when
                // data_len runs past the buffer, and the catch reports a parse error.
                case 9:
                    {
                        //读取版本
                        udpConnect.remove_pack(dest_ip, "read_version");
                        string verStr = null;
                        try
                        {
                            verStr = Encoding.ASCII.GetString(buff, 7, data_len);
                        }
                        catch (Exception )
                        {
                            string str = Lang.ReadResxBystrCommentOfCN("版本信息解析错误！");
                            MessageBox.Show(str);
                            // This break leaves the switch, so the button stays disabled after a
                            // parse error.
                            break;
                        }
                        string[] strs = verStr.Split(';');
                        if (strs.Length < 2)
                        {
                            string str = Lang.ReadResxBystrCommentOfCN("版本信息解析错误！");
                            MessageBox.Show(str);
                            break;
                        }
                        if (udpCurrentDevice != null)
                        {
                            udpCurrentDevice.Software = strs[0];
                            udpCurrentDevice.Hardware = strs[1];
                        }
                        this.Invoke(new EventHandler(delegate
                        {
                            textBox2.Text = strs[0];
                            txtHardware.Text = strs[1];
                            btnRead_Version.Enabled = true;

                            toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("设备版本读取成功！");
                        }));
                        break;
                    }
                // Hardware-version write result. With byte 7 = 1 and more than one payload byte,
                // data_len − 1 bytes from offset 8 echo the written version. NUL characters are
                // stripped from the echo before comparing it with my_hw_version.
                case 3:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //配置硬件版本
                        udpConnect.remove_pack(dest_ip, "write_hwversion");
                        this.Invoke(new EventHandler(delegate
                        {
                            btnWright_Version.Enabled = true;
                            if (buff[7] == 1)
                            {
                                if ((len - 7) > 1)
                                {
                                    string str_hw_version = null;
                                    try
                                    {
                                        str_hw_version = Encoding.ASCII.GetString(buff, 8, data_len - 1);
                                    }
                                    catch (Exception)
                                    {
                                        string str = Lang.ReadResxBystrCommentOfCN("返回的硬件版本信息解析错误！");
                                        MessageBox.Show(str);
                                        // This return only leaves the delegate run by Invoke; the
                                        // receive handler itself continues.
                                        return;
                                    }
                                    if (my_hw_version.Equals(str_hw_version.Replace("\0", "")))
                                    {
                                        string str = Lang.ReadResxBystrCommentOfCN("设备硬件版本配置成功！");
                                        MessageBox.Show(str);
                                        toolStripStatusLabel2.Text = str;
                                    }
                                    else
                                    {
                                        string str = Lang.ReadResxBystrCommentOfCN("设备硬件版本校验错误！");
                                        MessageBox.Show(str);
                                        toolStripStatusLabel2.Text = str;
                                    }
                                }
                                else
                                {
                                    // A reply with only the result byte counts as success without
                                    // an echo check.
                                    string str = Lang.ReadResxBystrCommentOfCN("设备硬件版本配置成功！");
                                    MessageBox.Show(str);
                                    toolStripStatusLabel2.Text = str;
                                }
                            }
                            else
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("设备硬件版本配置失败，请重试！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                        }));

                        break;
                    }
                // Reboot reply. The device restarts, so the session ends here whatever the result:
                // the handshake stops, state is cleared, the address fields unlock, and the toggle
                // reads Connect again.
                case 13:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //重启设备
                        udpConnect.remove_pack(dest_ip, "reboot");
                        //取消对方连接
                        stop_hand();
                        udpConnect_flag = false;
                        udpCurrentDevice = null;
                        this.Invoke(new EventHandler(delegate
                        {
                            btnReset.Enabled = true;
                            cboLocalIP.Enabled = true;
                            cboDestIP.Enabled = true;
                            cboCheckCode.Enabled = true;
                            btnConnect.Text = str_Connet;
                            if (buff[7] == 1)
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("重启设备成功，已断开连接！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                            else
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("重启设备失败！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                        }));

                        break;
                    }
                // Reset reply: byte 7 = 1 means success. The session stays connected.
                case 11:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //恢复默认设置
                        udpConnect.remove_pack(dest_ip, "reset");
                        this.Invoke(new EventHandler(delegate
                        {
                            btnRecoverDefaultSetting.Enabled = true;
                            if (buff[7] == 1)
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("恢复默认设置成功！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                            else
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("恢复默认设置失败！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                        }));

                        break;
                    }
                // Preset reply, handled like reset, with byte 7 = 1 meaning success.
                case 18:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //出厂预配置
                        udpConnect.remove_pack(dest_ip, "preset");
                        this.Invoke(new EventHandler(delegate
                        {
                            btnLeaveFactory.Enabled = true;
                            if (buff[7] == 1)
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("出厂预配置成功！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                            else
                            {
                                string str = Lang.ReadResxBystrCommentOfCN("出厂预配置失败！");
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                        }));

                        break;
                    }
                // Custom-command list. Byte 7 selects how bytes 8 to len are decoded: 0 ASCII, 1
                // GBK, 2 UTF-16 little-endian (Encoding.Unicode), 3 UTF-8, anything else the
                // system default. The text is split on ';' into the command list.
                case 22:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //获取自定义指令
                        udpConnect.remove_pack(dest_ip, "get_coustom_cmd");
                        // Stored so that do_custom_cmd encodes the chosen command the same way the
                        // device sent the list.
                        custom_common_encode = buff[7];
                        string str_custom;
                        switch (custom_common_encode)
                        {
                            case 0:
                                {
                                    str_custom = Encoding.ASCII.GetString(buff, 8, len - 8);  //ASCII字符编码
                                }
                                break;
                            case 1:
                                {
                                    str_custom = Encoding.GetEncoding("GBK").GetString(buff, 8, len - 8);
                                }
                                break;
                            case 2:
                                {
                                    str_custom = Encoding.Unicode.GetString(buff, 8, len - 8);  //unicode编码
                                }
                                break;
                            case 3:
                                {
                                    str_custom = Encoding.UTF8.GetString(buff, 8, len - 8);  // utf-8 编码
                                }
                                break;
                            default:
                                {
                                    str_custom = Encoding.Default.GetString(buff, 8, len - 8);
                                }
                                break;
                        }

                        string[] custom_cmd_list = str_custom.Split(';');
                        this.Invoke(new EventHandler(delegate
                        {
                            //自定义指令初始化
                            cboCustomCmd.DataSource = custom_cmd_list;
                            // Reselects the command chosen before the refresh if it is still in
                            // the new list. NUL characters are ignored on both sides of the
                            // comparison.
                            for (int i = 0; i < custom_cmd_list.Length; i++)
                            {
                                if (custom_cmd_list[i].Replace("\0", "") == custom_cmd.Replace("\0", ""))
                                {
                                    cboCustomCmd.Text = custom_cmd;
                                }
                            }
                            string str = Lang.ReadResxBystrCommentOfCN("获取自定义指令成功！");
                            toolStripStatusLabel2.Text = str;
                        }));
                        break;
                    }
                // Custom-command result: byte 7 = 1 means success. The controls locked by
                // do_custom_cmd are released either way.
                case 24:
                    {
                        if (len < 8)
                        {
                            break;
                        }
                        //执行自定义指令
                        udpConnect.remove_pack(dest_ip, "coustom_cmd");
                        this.Invoke(new EventHandler(delegate
                        {
                            cboCustomCmd.Enabled = true;
                            btnExecuteCustomCmd.Enabled = true;
                            if (buff[7] == 1)
                            {
                                string str = string.Format(Lang.ReadResxBystrCommentOfCN("执行自定义指令\\\\{0}\\\\成功！"), cboCustomCmd.Text);
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                            else
                            {
                                string str = string.Format(Lang.ReadResxBystrCommentOfCN("执行自定义指令\\\\{0}\\\\失败,请重试！"), cboCustomCmd.Text);
                                MessageBox.Show(str);
                                toolStripStatusLabel2.Text = str;
                            }
                        }));
                        break;
                    }
                // Timing update for a long request. Byte 7 picks the pending packet (0x11 →
                // "preset", 0x0A → "reset"), and byte 8 is multiplied by 1000 before being passed
                // to set_pack_timemap. For example, byte 8 = 10 gives 10000. Other selectors are
                // ignored.
                case 25:
                    {
                        if (len < 9)
                        {
                            break;
                        }
                        switch (buff[7])
                        {
                            case 0x11:
                                {
                                    udpConnect.set_pack_timemap(dest_ip, "preset", ((int)buff[8] * 1000));
                                    break;
                                }
                            case 0x0A:
                                {
                                    udpConnect.set_pack_timemap(dest_ip, "reset", ((int)buff[8] * 1000));
                                    break;
                                }
                        }
                        break;
                    }
			}
		}
		/// <summary>
		/// Splits str into chunks of len characters joined by chr. For example, "807A7F008AE4" with
		/// 2 and ':' gives six chunks, each followed by ':', and the trailing ':' is trimmed:
		/// "80:7A:7F:00:8A:E4". An odd length keeps the remainder, so "12345" gives "12:34:5".
		/// Strings no longer than len are returned unchanged.
		/// </summary>
		string str_insert(string str, int len, char chr)
		{
			string str_temp = "";
			if (str.Length <= len)
			{
				return str;
			}
			for (int i = 0; i < (str.Length / len); i++)
			{
				str_temp = str_temp + str.Substring(i * len, len) + chr;
			}
			if ((str.Length % len) != 0)
			{
				str_temp = str_temp + str.Substring((str.Length / len) * len);
			}
			str_temp = str_temp.Trim(chr);
			return str_temp;
		}

		/// <summary>
		/// Rebinding on every drop-down picks up adapters or addresses added since the form opened.
		/// </summary>
		private void cboLocalIP_DropDown(object sender, EventArgs e)
		{
			cboLocalIP.DataSource = LocalIPHelper.GetLocalIPString();   //刷新本机IP地址
		}

		/// <summary>
		/// Opens the listener on the selected local IP if none exists, then toggles. When
		/// connected, it disconnects from dest_ip. Otherwise it needs a non-empty target and check
		/// code before connecting. The button label flips before any reply arrives; the failure
		/// callbacks and the reboot and timeout paths set it back to Connect.
		/// </summary>
		private void btnConnect_Click(object sender, EventArgs e)
		{
			//端口监听
			if(udpConnect == null){
				try
				{
					udpConnect = new UdpConfig_Connect(cboLocalIP.Text, port);
				}
				catch (Exception)
				{
					string str = Lang.ReadResxBystrCommentOfCN("端口监听失败，可能被其他程序占用");
					MessageBox.Show(str);
					return;
				}
				// The receive delegate must be set before Start_recv, so that no reply arrives
				// without a handler.
				udpConnect.udp_recv_delegate = Udp_Recv_Deal;
				udpConnect.Start_recv();
				toolStripStatusLabel1.Text = "Socket " + Lang.ReadResxBystrCommentOfCN("创建成功，监听端口") + ":" + port;
			}
			//检查是否有目的ip
			if (cboDestIP.Text.Equals(""))
			{
				string str = Lang.ReadResxBystrCommentOfCN("目标ip不能为空！你可以先进行搜索，获取在线的设备列表！");
				MessageBox.Show(str);
			}
			else
			{
				// dest_ip is taken from the combo box on every click. All later requests and
				// remove_pack keys use this value until the next click.
				dest_ip = cboDestIP.Text;
				if (udpConnect_flag)
				{
					btnConnect.Text = str_Connet;
					disconnect_dev(dest_ip, port);
				}
				else
				{
					synch_code = cboCheckCode.Text;
					if (synch_code.Equals(""))
					{
						string str = Lang.ReadResxBystrCommentOfCN("验证码不能为空！");
						MessageBox.Show(str);
					}
					else
					{
						btnConnect.Text = Lang.ReadResxBystrCommentOfCN("断开");
						// Saves the current custom-command choice, so the list fetched
						// automatically after connecting can reselect it.
						custom_cmd = cboCustomCmd.Text;
						connect_dev(dest_ip, port);
					}
				}

			}
		}

		/// <summary>
		/// Opens the listener the same way as Connect, then needs a check code before broadcasting
		/// the search. The code is stored in synch_code, which a later connect reads again from the
		/// combo box.
		/// </summary>
		private void btnSearch_Click(object sender, EventArgs e)
		{
			//端口监听
			if (udpConnect == null)
			{
				try
				{
					udpConnect = new UdpConfig_Connect(cboLocalIP.Text, port);
				}
				catch (Exception)
				{
					string str = Lang.ReadResxBystrCommentOfCN("端口监听失败，可能被其他程序占用");
					MessageBox.Show(str);
					return;
				}
				udpConnect.udp_recv_delegate = Udp_Recv_Deal;
				udpConnect.Start_recv();
				toolStripStatusLabel1.Text = "Socket " + Lang.ReadResxBystrCommentOfCN("创建成功，监听端口") + ":" + port;
			}

			synch_code = cboCheckCode.Text;
			if (synch_code.Equals(""))
			{
				MessageBox.Show(str_Please_input_check_code_first);
			}
			else
				search_dev(synch_code);
		}

		/// <summary>
		/// Returns early when the text has not changed. Otherwise it closes the old listener and
		/// binds a new one to the selected local IP. On failure udpConnect becomes null, so the
		/// next Search or Connect click tries to create it again.
		/// </summary>
		private void cboLocalIP_TextChanged(object sender, EventArgs e)
		{
			if (cboLocalIP.Text.Equals(local_ip))
			{
				return;
			}
			local_ip = cboLocalIP.Text;
			if (udpConnect != null)
			{
				udpConnect.Close();
			}
			try
			{
				udpConnect = new UdpConfig_Connect(cboLocalIP.Text, port);
			}
			catch (Exception)
			{
				udpConnect = null;
				string str = Lang.ReadResxBystrCommentOfCN("端口监听失败，可能被其他程序占用");
				MessageBox.Show(str);
				return;
			}
			udpConnect.udp_recv_delegate = Udp_Recv_Deal;
			udpConnect.Start_recv();
			toolStripStatusLabel1.Text = "Socket " + Lang.ReadResxBystrCommentOfCN("创建成功，监听端口") + ":" + port;
		}

		/// <summary>
		/// Copies the selected row's IP (column 1) into the destination box. While connected the
		/// box is left alone, so the live session's target is not changed.
		/// </summary>
		private void listView1_SelectedIndexChanged_1(object sender, EventArgs e)
		{
			if ((deviceDgv.SelectedIndices.Count > 0) && (!udpConnect_flag))//连接后不改变选择
			{
				int index = deviceDgv.SelectedIndices[0];
				ListViewItem item = deviceDgv.Items[index];
				cboDestIP.Text = item.SubItems[1].Text;
			}
		}

		/// <summary>
		/// Environment.Exit ends the whole process, including the timer and the receive loop,
		/// instead of closing only this form.
		/// </summary>
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{

			Environment.Exit(0);
		}

		/// <summary>
		/// Runs every 2 s while connected. Trace from a reply: tick 1 makes the count 1 and sends a
		/// handshake, tick 2 makes it 2 and sends another, tick 3 reaches 3 and ends the session. A
		/// type 16 reply at any point sets the count back to 0.
		/// </summary>
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			hand_timeout_count++;
			if (hand_timeout_count >= 3)
			{
				stop_hand();
				udpConnect_flag = false;
				// The forced disconnect is sent twice with no callback, so no failure is reported.
				// The session is already treated as closed locally.
				byte[] buff = udpCommanService.creat_connect_ask(0, cid, synch_code);
				udpConnect.creat_udp_pack(dest_ip, port, buff, buff.Length, 2, 1, 500, null,null);
				this.Invoke(new EventHandler(delegate
				{
					toolStripStatusLabel2.Text = Lang.ReadResxBystrCommentOfCN("已断开连接！");
					cboLocalIP.Enabled = true;
					cboDestIP.Enabled = true;
					cboCheckCode.Enabled = true;
					btnConnect.Text = str_Connet;
					string str = Lang.ReadResxBystrCommentOfCN("握手超时，已断开连接！");
					MessageBox.Show(str);
				}));
			}
			else
			{
				// Handshake packet with the session cid, sent twice and without a callback. A
				// missing reply only shows up as the counter growing.
				byte[] buff = udpCommanService.creat_hand_pack(cid);
				udpConnect.creat_udp_pack(dest_ip, port, buff, buff.Length, 2, 1, 500,null, null);
			}
		}

		/// <summary>
		/// Reboot, reset and preset each need only an active session; no confirmation is asked
		/// before sending.
		/// </summary>
		private void btnReset_Click(object sender, EventArgs e)
		{
			if (udpConnect_flag)
			{
				reboot(dest_ip, port);
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}

		}

		private void btnRecoverDefaultSetting_Click(object sender, EventArgs e)
		{
			if (udpConnect_flag)
			{

				reset(dest_ip, port);
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		private void btnLeaveFactory_Click(object sender, EventArgs e)
		{

			if (udpConnect_flag)
			{
				preset(dest_ip, port);
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		/// <summary>
		/// Needs an active session and a non-empty command. The command text itself is read from
		/// the combo box inside do_custom_cmd.
		/// </summary>
		private void btnExecuteCustomCmd_Click(object sender, EventArgs e)
		{
			if (udpConnect_flag)
			{
				if (cboCustomCmd.Text.Equals(""))
				{
					string str = Lang.ReadResxBystrCommentOfCN("自定义指令不能为空！");
					MessageBox.Show(str);
				}
				else
				{
					do_custom_cmd(dest_ip, port);
				}

			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		/// <summary>
		/// Saves the current choice before refetching, so the type 22 handler can reselect it in
		/// the new list.
		/// </summary>
		private void btnGetCustomCmd_Click(object sender, EventArgs e)
		{
			if (udpConnect_flag)
			{
				custom_cmd = cboCustomCmd.Text;
				get_custom_cmd(dest_ip, port);
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		/// <summary>
		/// Reads both software and hardware versions in one request. The reply is handled by case 9
		/// in Udp_Recv_Deal.
		/// </summary>
		private void btnRead_Version_Click(object sender, EventArgs e)
		{
			if (udpConnect_flag)
			{
				read_version(dest_ip, port);
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		/// <summary>
		/// The empty check comes before the session check, so an empty box is reported even when
		/// not connected. The text is kept in my_hw_version for the echo comparison in the type 3
		/// reply.
		/// </summary>
		private void btnWright_Version_Click(object sender, EventArgs e)
		{
			if (txtHardware.Text.Equals(""))
			{
				string str = Lang.ReadResxBystrCommentOfCN("硬件版本不能为空！");
				MessageBox.Show(str);
			}
			else if (udpConnect_flag)
			{
				my_hw_version = txtHardware.Text;
				write_hwversion(dest_ip, port, txtHardware.Text);
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		/// <summary>
		/// Sends the read request only while a session is active. The reply (type 7) fills txtMac.
		/// </summary>
		private void btnRead_MAC_Click(object sender, EventArgs e)
		{
			if (udpConnect_flag)
			{
				read_mac(dest_ip, port);
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		/// <summary>
		/// Accepts the MAC with or without colons. Twelve hex digits are regrouped by str_insert,
		/// and the result must split into exactly six parts that each parse as hex. The first byte
		/// must be even: 80:7A:7F:00:8A:E4 starts with 0x80 = 128 and passes, while 81:… is
		/// rejected.
		/// </summary>
		private void btnWright_MAC_Click(object sender, EventArgs e)//mac
		{
			if (txtMac.Text.Equals(""))
			{
				string str = Lang.ReadResxBystrCommentOfCN("MAC地址不能为空！");
				MessageBox.Show(str);
			}
			else if (udpConnect_flag)
			{
				byte[] mac_data = new byte[6];

				if (txtMac.Text.IndexOf(':') == -1)
				{
					txtMac.Text = str_insert(txtMac.Text,2,':');
				}
				// Keeps the uppercased colon form for comparing with the MAC echoed in the type 5
				// reply.
				mymac = txtMac.Text.ToUpper();
				string[] strs = txtMac.Text.Split(':');
				if (strs.Length != 6)
				{
					string str = Lang.ReadResxBystrCommentOfCN("MAC地址输入有误！");
					MessageBox.Show(str);
				}
				else
				{
					for (int i = 0; i < 6; i++)
					{
						try
						{
							mac_data[i] = Convert.ToByte(strs[i], 16);
						}
						catch (Exception)
						{
							string str = Lang.ReadResxBystrCommentOfCN("MAC地址输入有误！");
							MessageBox.Show(str);
							return;
						}
					}
					if ((mac_data[0] % 2) != 0)
					{
						string str = Lang.ReadResxBystrCommentOfCN("MAC地址输入有误！") + "\r\n" + Lang.ReadResxBystrCommentOfCN("MAC地址首字节必须为偶数！"); ;
						MessageBox.Show(str);
					}
					else
					{
						// The text box is cleared before sending. The value written remains in
						// mymac and, on success, on udpCurrentDevice.
						txtMac.Text = "";
						write_mac(dest_ip, port, mac_data);
					}
				}
			}
			else
			{
				MessageBox.Show(str_Please_connect_first);
			}
		}

		/// <summary>
		/// Shows fixed release notes in a message box. The menu item is hidden in the designer.
		/// </summary>
		private void 更新说明ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MessageBox.Show("版本更新说明:\nv1.54\n" +
				"1、增加了批量模式相关功能;\n" +
				"v1.53\n"+
				"1、修复执行自定义指令bug;\n" +
				"v1.52\n" +
				"1、修复界面bug;\n" +
				"v1.51\n" +
				"1、解决由于vs801那边发送UDP时长度会固定补为偶数，当UDP包长度为奇数时取返回的硬件版本时会多出一个字节，导致一直校验错误，从而配置失败的问题；\n" +
				"v1.5\n" +
				"1、增加了更新说明；\n" +
                "2、解决焼写MAC和硬件版本程序崩溃的问题，兼容旧协议；\n(上一版本协议焼写MAC和硬件版本时只返回了结果，为了焼写的准确性，后续增加返回\"结果+MAC/硬件版本；\")");
		}

		/// <summary>
		/// Wired to the usage menu item. It shows the Chinese usage text when
		/// ResxEdit.Lang.languageflag is 1, and the English text otherwise.
		/// </summary>
		private void 关于ToolStripMenuItem_Click(object sender, EventArgs e)
		{
         if (ResxEdit.Lang.languageflag == 1)
         {
            MessageBox.Show("使用说明：\n1、配置好本机IP，子网掩码（不清楚可以配成\"255.0.0.0\"），需与设备处于同一网段；\n2、输入验证码，一般为客户代码，点击搜索；\n3、选中右侧列表里的设备，点击连接；\n3、连接成功后即可进行相应的操作；\n4、批量模式：设备连接好后，先激活批量模式再执行相关操作。\n每次激活批量模式的有效时间为90s，90s后如需操作需重新激活。\n有新的设备接入时，也需重新激活。\n");
         }
         else
         {
            MessageBox.Show("Instructions: \n" +
                  "1.Configure the local IP, subnet mask (not clearly can be dubbed \"255.0.0.0\"), need to be in the same network segment with the equipment; \n" +
                  "2.Enter the verification code, usually the client code, click search; \n\n" +
                  "3.Select the right list of devices, click the connection; \n\n"+
                  "4.the connection is successful after the appropriate operation; \n\n" +
                  "5.Batch mode: After the device is connected, activate the batch mode and then perform related operations." +
                  "The valid time of batch mode is 90s each time. It needs to be reactivated after 90s. Renew when there is new device access.");
         }
		}

		/// <summary>
		/// Shows a fixed about text. This menu item is also hidden in the designer.
		/// </summary>
		private void 关于软件ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MessageBox.Show("配置工具v1.5 by jdoe 2016/01/07");
		}

		#region "//批量模式部分"
	
		/// <summary>
		/// Each batch action first removes any pending packet with its name, so repeated clicks do
		/// not leave several copies queued. It then broadcasts the packet twice, with no failure
		/// callback and no session check.
		/// </summary>
		private void button13_Click(object sender, EventArgs e)
		{
			byte[] buff = udpCommanService.creat_batch_set_num_pack();
			udpConnect.remove_pack("set_room");
			udpConnect.creat_udp_pack("255.255.255.255", port, buff, buff.Length, 2, 1, 500, null, "set_room");
		}

		private void button14_Click(object sender, EventArgs e)//批量模式 恢复出厂设置
		{
			byte[] buff = udpCommanService.creat_batch_reset_pack();
			udpConnect.remove_pack("batch_reset");
			udpConnect.creat_udp_pack("255.255.255.255", port, buff, buff.Length, 2, 1, 500, null, "batch_reset");
		}

		private void button16_Click(object sender, EventArgs e)//批量模式 重启
		{
			byte[] buff = udpCommanService.creat_batch_reboot_pack();
			udpConnect.remove_pack("batch_reboot");
			udpConnect.creat_udp_pack("255.255.255.255", port, buff, buff.Length, 2, 1, 500, null, "batch_reboot");
		}

		private void button15_Click(object sender, EventArgs e)//批量模式 预配置
		{
			byte[] buff = udpCommanService.creat_batch_preset_pack();
			udpConnect.remove_pack("batch_preset");
			udpConnect.creat_udp_pack("255.255.255.255", port, buff, buff.Length, 2, 1, 500, null, "batch_preset");
		}
		#endregion

		/// <summary>
		/// Sorts the device list by the clicked column using ListViewItemComparer. Replacing the
		/// sorter on each click makes the newest column the sort key.
		/// </summary>
		private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			ListView list_view_Box = sender as ListView;
			if (list_view_Box == null)
				return;
			if (e == null)
				return;
			list_view_Box.ListViewItemSorter = new ListViewItemComparer(e.Column); //创建一个列表项比较器对象
			list_view_Box.Sort(); 
		}
	}
}
