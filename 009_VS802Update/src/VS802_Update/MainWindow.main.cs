using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using ManagerCenter;
using VS802_Update.Cls;
using VS802_Update.Models;
using VS802_Update.Server;
using Common = VS802_Update.Cls.Common;

namespace VS802_Update
{
    /// <summary>
    /// Main window: searches devices on UDP 16802 and stores them, imports an update file and
    /// updates the chosen devices, one DeviceTask each, at most transfer_max_devices at once.
    /// With arguments (Config.PCUpdateFlag) it updates Config.Updatelist, prints the result line
    /// and exits.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static int transfer_limit_devices = 50;
        public static int language_flag = 0;
        public static bool abort = false;
        public static bool select_device_ok = false;
        public static List<DEVICE_INFO> dev_info_list = new List<DEVICE_INFO>();
        public static string Local_ip;

        const string BROCAST_IP = "255.255.255.255";
        const int COMMON_PORT = 16802;
        static readonly string[] cultures = { "en-US", "zh-CN" };
        int transfer_max_devices = 10;
        Udp_Connect udp_connect;
        byte[] search_cid;
        string search_sec_code = "";
        List<DEVICE_BASE_INFO> device_search_list = new List<DEVICE_BASE_INFO>();
        List<DeviceTask> device_task_list = new List<DeviceTask>();
        readonly object device_lock = new object();
        string version_file;
        Myprogressbar progressbar;

        public MainWindow()
        {
            InitializeComponent();
        }

        public static byte[] strToToHexByte(string hexString)
        {
            return DeviceTask.strToToHexByte(hexString);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "temp\\loader");
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "temp\\files");
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "data");
            ResxEdit.Lang.Init();
            if (Config.PCUpdateFlag)
                language_flag = Config.UpadateLanguage_type;
            ResxEdit.Lang.languageflag = language_flag;
            ResourceCulture.SetCurrentCulture(cultures[language_flag % cultures.Length]);
            set_captions();
            new CheckVersonSv().ReadConfige();
            Local_ip = Config.localIp ?? Array.Find(System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()),
                a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToString();
            try
            {
                udp_connect = new Udp_Connect(Local_ip, COMMON_PORT);
            }
            catch (Exception)
            {
                if (Config.PCUpdateFlag)
                {
                    Common.PrintUpdateErrorByPort();
                    Environment.Exit(0);
                }
                CYMessageBox.Show(Local_ip + ":" + COMMON_PORT);
                Close();
                return;
            }
            udp_connect.udp_recv_delegate = Udp_Recv_Deal;
            udp_connect.start_recv();
            foreach (Dev.DEV_TYPE type in Enum.GetValues(typeof(Dev.DEV_TYPE)))
                if (type != Dev.DEV_TYPE.DEV_ALL && type != Dev.DEV_TYPE.DEV_PC)
                    dev_type_combo.Items.Add(new DevTypeInfo { Type = type, Name = Dev.GetDev_TypeStr(type) });
            dev_type_combo.SelectedIndex = 0;
            from_date.SelectedDate = to_date.SelectedDate = DateTime.Today;

            if (Config.PCUpdateFlag)
            {
                version_file = Config.UpadateVersion_file;
                if (!import_file(Config.UpadateFilePath, Config.UpadateUpgrade_type))
                {
                    Common.PrintUpdateError();
                    Environment.Exit(0);
                }
                dev_info_list = (Config.Updatelist ?? new List<Equipment>()).ConvertAll(to_dev_info);
                if (dev_info_list.Count == 0)
                {
                    Common.PrintUpdateError();
                    Environment.Exit(0);
                }
                update_device();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (udp_connect != null)
                udp_connect.close();
            Environment.Exit(0);
        }

        #region 搜索
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            Dev.DEV_TYPE type = ((DevTypeInfo)dev_type_combo.SelectedItem).Type;
            search_sec_code = sec_code_box.Text;
            device_search_list.Clear();
            search_cid = Get_Cid();
            List<DEVICE_ADDR> addr_list = new List<DEVICE_ADDR>();
            for (int version = 0; version < 2; version++)
            {
                DEVICE_ADDR addr = new DEVICE_ADDR { search_version = version };
                addr.addr[0] = (byte)type;
                addr_list.Add(addr);
            }
            foreach (DEVICE_ADDR addr in addr_list)
            {
                Protocol.SEND_BUFF buff = Protocol.Creat_DeviceSearch_Pack(search_cid, addr.addr, "", "SecCode=" + search_sec_code + "\n", addr.search_version);
                udp_connect.creat_udp_pack(BROCAST_IP, COMMON_PORT, buff.buff, buff.len, 3, 1, 500,
                    sendtime => { if (sendtime == 3 && addr == addr_list[1]) Dispatcher.BeginInvoke(new Action(() => search_finish(type))); },
                    "DeviceSearch" + addr.search_version);
            }
        }

        private void deal_search(string destip, byte[] buff, bool v10)
        {
            if (buff.Length < 64)
                return;
            DEVICE_BASE_INFO device = new DEVICE_BASE_INFO();
            Array.Copy(buff, 8, device.dest_addr, 0, 6);
            device.dev_model = Encoding.ASCII.GetString(buff, 14, 50).Split('\0')[0];
            string sdp = Encoding.ASCII.GetString(buff, 64, buff.Length - 64);
            device.hardware_version = Get_SDP_value(sdp, v10 ? Protocol.SDP_HARDWARE_V10 : Protocol.SDP_HARDWARE);
            device.software_version = Get_SDP_value(sdp, v10 ? Protocol.SDP_SOFTWARE_V10 : Protocol.SDP_SOFTWARE);
            device.mcu_version = Get_SDP_value(sdp, v10 ? Protocol.SDP_MCU_V10 : Protocol.SDP_MCU);
            device.mac = Get_SDP_value(sdp, v10 ? Protocol.SDP_MAC_V10 : Protocol.SDP_MAC);
            device.android_version = Get_SDP_value(sdp, Protocol.SDP_ANDROIDVER_V10);
            device.protocol = v10 ? Get_SDP_value(sdp, Protocol.SDP_PROTOCOL_V10) : "V0.0";
            device.search_version = v10 ? 1 : 0;
            device.dest_ip = destip;
            device.sec_code = search_sec_code;
            lock (device_search_list)
            {
                if (device_search_list.Find(d => d.dest_ip == destip) == null)
                    device_search_list.Add(device);
            }
        }

        private void search_finish(Dev.DEV_TYPE type)
        {
            EquipmenAgency agency = new EquipmenAgency();
            agency.Del();
            lock (device_search_list)
            {
                foreach (DEVICE_BASE_INFO device in device_search_list)
                    agency.Add(device);
            }
            equip_list_datagrid.ItemsSource = agency.GetListByEquip_type(((int)type).ToString("X2"));
            if (CheckVersionConfige.checkversion_enable)
                new CheckVersonSv().ShowCheckResult(device_search_list, equip_list_datagrid);
            else
                CYMessageBox.Show(ResourceCulture.GetString("searching_finished"));
        }
        #endregion

        #region 导入、选择、设置
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (device_task_list.Count > 0)
                return;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            if (dialog.ShowDialog() != true)
                return;
            FileAnalyzeVS802.bootloader_check = bootloader_box.IsChecked == true;
            FileAnalyzeVS802.recovery_check = recovery_box.IsChecked == true;
            version_file = import_file(dialog.FileName, upgrade_type_combo.SelectedIndex) ? dialog.SafeFileName : null;
            if (version_file != null)
                CYMessageBox.Show(version_file);
        }

        private static bool import_file(string file_name, int upgrade_type)
        {
            FileAnalyzeVS802.upgrade_type_combo = upgrade_type;
            FileAnalyze analyze = upgrade_type == 2 ? (FileAnalyze)new FileAnalyzeAndroid() : new FileAnalyzeVS802();
            analyze.import_file_name = file_name;
            analyze.import_safefile_name = Path.GetFileName(file_name);
            return analyze.Aanalyze();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (device_task_list.Count > 0)
                return;
            new Select_device(((DevTypeInfo)dev_type_combo.SelectedItem).Type) { Owner = this }.ShowDialog();
        }

        private void Set_Click(object sender, RoutedEventArgs e)
        {
            Concurrency_count_set dialog = new Concurrency_count_set { Owner = this, transfer_max_devices = transfer_max_devices, language_flag = language_flag };
            dialog.ShowDialog();
            transfer_max_devices = dialog.transfer_max_devices;
            language_flag = dialog.language_flag;
            ResourceCulture.SetCurrentCulture(cultures[language_flag % cultures.Length]);
            ResxEdit.Lang.languageflag = language_flag;
            set_captions();
        }

        private void set_captions()
        {
            sec_code_box.ToolTip = ResourceCulture.GetString("sec_code");
            search_button.Content = ResourceCulture.GetString("search");
            full_item.Content = ResourceCulture.GetString("full_image");
            import_button.Content = ResourceCulture.GetString("import");
            select_button.Content = ResourceCulture.GetString("select");
            update_button.Content = ResourceCulture.GetString("update");
            set_button.Content = ResourceCulture.GetString("system_set");
            search_number_label.Content = ResourceCulture.GetString("equip_list_datagrid_header1");
            from_label.Content = ResourceCulture.GetString("time_from");
            to_label.Content = ResourceCulture.GetString("time_to");
            failed_item.Content = ResourceCulture.GetString("result_failed");
            succeeded_item.Content = ResourceCulture.GetString("result_succeeded");
            all_item.Content = ResourceCulture.GetString("result_all");
            query_button.Content = ResourceCulture.GetString("query");
        }

        private static DEVICE_INFO to_dev_info(Equipment equip)
        {
            DEVICE_INFO dev_info = new DEVICE_INFO();
            dev_info.dest_addr[0] = strToToHexByte(equip.equip_type)[0];
            byte[] equip_number = strToToHexByte(equip.equip_number);
            Array.Copy(equip_number, 0, dev_info.dest_addr, 1, Math.Min(equip_number.Length, 5));
            dev_info.dest_ip = equip.IP;
            dev_info.sec_code = equip.sec_code;
            dev_info.dev_model = equip.equip_xinghao;
            if (!string.IsNullOrEmpty(equip.protocol))
                dev_info.protocol = equip.protocol;
            dev_info.software_version = equip.software_version;
            return dev_info;
        }
        #endregion

        #region 升级
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            if (select_device_ok && dev_info_list.Count > 0 && version_file != null && device_task_list.Count == 0)
                update_device();
        }

        private void update_device()
        {
            abort = false;
            foreach (DEVICE_INFO dev_info in dev_info_list)
            {
                dev_info.stat = DEVICE_STATE.STA_IDEL;
                dev_info.result = false;
                dev_info.progress = 0;
                dev_info.local_port = COMMON_PORT;
                dev_info.version = version_file;
            }
            Fs_agency.CreateInstance().creat_file_buff_list(DeviceTask.get_all_files(DeviceTask.file_path1));
            Fs_agency.CreateInstance().creat_file_buff_list(DeviceTask.get_all_files(DeviceTask.file_path2));
            progressbar = new Myprogressbar { Owner = this };
            progressbar.Closed += (s, e) =>
            {
                lock (device_lock)
                {
                    if (abort)
                        device_task_list.ForEach(task => task.Device_Task_Destroy());
                }
            };
            progressbar.Show();
            toggle_device_update();
        }

        private void toggle_device_update()
        {
            lock (device_lock)
            {
                while (!abort && device_task_list.Count < transfer_max_devices)
                {
                    DEVICE_INFO dev_info = dev_info_list.Find(d => d.stat == DEVICE_STATE.STA_IDEL);
                    if (dev_info == null)
                        return;
                    dev_info.stat = DEVICE_STATE.STA_UPDATING;
                    dev_info.cid = Get_Cid();
                    DeviceTask.DEVICE_TASK_DESC desc = new DeviceTask.DEVICE_TASK_DESC
                    {
                        cid = dev_info.cid, dest_addr = dev_info.dest_addr, dest_ip = dev_info.dest_ip, dest_port = COMMON_PORT,
                        local_port = dev_info.local_port, dev_model = dev_info.dev_model, sec_code = dev_info.sec_code,
                        version = dev_info.version, protocol = dev_info.protocol
                    };
                    device_task_list.Add(new DeviceTask(desc, udp_connect, DeviceTask_Finish_CallBack, DeviceTask_Progress_CallBack, true));
                }
            }
        }

        private void DeviceTask_Finish_CallBack(DeviceTask.DEVICE_TASK_DESC task_desc, Protocol.UPDATE_FLAG result)
        {
            lock (device_lock)
            {
                DEVICE_INFO dev_info = dev_info_list.Find(d => d.cid == task_desc.cid);
                device_task_list.RemoveAll(task => task.devic_desc == task_desc);
                dev_info.stat = DEVICE_STATE.STA_FINISHED;
                dev_info.result = result == Protocol.UPDATE_FLAG.UPDATE_FLAG_OK;
                dev_info.progress = 100;
                new Update_historyAgency().Add(dev_info);
                toggle_device_update();
                if (device_task_list.Count == 0)
                {
                    new Update_historyAgency().Del_exceed_5000_records();
                    DeviceTask.get_all_files(DeviceTask.file_path1).ForEach(Fs_agency.Fs_agencySingle.remove_file_buff);
                    DeviceTask.get_all_files(DeviceTask.file_path2).ForEach(Fs_agency.Fs_agencySingle.remove_file_buff);
                    Dispatcher.BeginInvoke(new Action(update_finish));
                }
            }
        }

        private void DeviceTask_Progress_CallBack(DeviceTask.DEVICE_TASK_DESC task_desc, int progress)
        {
            int total = 0;
            lock (device_lock)
            {
                dev_info_list.Find(d => d.cid == task_desc.cid).progress = progress;
                dev_info_list.ForEach(d => total += d.progress);
            }
            Dispatcher.BeginInvoke(new Action(() => progressbar.progress1.Value = total / dev_info_list.Count));
        }

        private void update_finish()
        {
            int success = dev_info_list.FindAll(d => d.result).Count;
            progressbar.label.Content = string.Format("{0}/{1}", success, dev_info_list.Count);
            if (Config.PCUpdateFlag)
            {
                if (abort)
                    Common.PrintUpdateErrorByCancel();
                else
                    Common.PrintVS802UpdateResult(dev_info_list);
                Close();
            }
        }
        #endregion

        #region 升级记录
        private void Query_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan from_time, to_time;
            if (from_date.SelectedDate == null || to_date.SelectedDate == null || !TimeSpan.TryParse(from_time_box.Text, out from_time) || !TimeSpan.TryParse(to_time_box.Text, out to_time))
                return;
            history_datagrid.ItemsSource = new Update_historyAgency().GetListBy(((int)((DevTypeInfo)dev_type_combo.SelectedItem).Type).ToString("X2"),
                search_number_box.Text, from_date.SelectedDate.Value + from_time, to_date.SelectedDate.Value + to_time, result_combo.SelectedIndex);
        }
        #endregion

        #region 接收
        private void Udp_Recv_Deal(string destip, byte[] recv, int len, int port)
        {
            bool v10 = len > 4 && (recv[4] & 0x80) != 0;
            byte[] buff = Protocol.RE_BUFF_Modify_V10(recv, len);
            if (buff == null || buff.Length < 8)
                return;
            byte[] cid = new byte[4];
            Array.Copy(buff, 0, cid, 0, 4);
            Protocol.FUNC_CODE func = (Protocol.FUNC_CODE)(buff[4] & 0x7F);
            if (func == Protocol.FUNC_CODE.FUNC_UPDATE_MANAGE && buff[5] == (byte)Protocol.UPDATE_MANAGE_COMMON.CMD_SEARCH_REPLY)
            {
                if (search_cid != null && DeviceTask.Equals(cid, search_cid, 4))
                    deal_search(destip, buff, v10);
                return;
            }
            lock (device_lock)
            {
                DeviceTask device_task = device_task_list.Find(task => DeviceTask.Equals(task.devic_desc.cid, cid, 4));
                if (device_task != null)
                    dispatch(device_task, destip, buff, func);
            }
        }

        private static void dispatch(DeviceTask device_task, string destip, byte[] buff, Protocol.FUNC_CODE func)
        {
            DeviceTask.DEVICE_TASK_MSG device_msg = new DeviceTask.DEVICE_TASK_MSG { argc = buff, dest_ip = destip };
            FileTask.FILE_TASK_MSG file_msg = new FileTask.FILE_TASK_MSG { argc = buff, dest_ip = destip };
            int fid_index = 24;
            switch (func)
            {
                case Protocol.FUNC_CODE.FUNC_UPDATE_MANAGE:
                    if (buff[5] == (byte)Protocol.UPDATE_MANAGE_COMMON.CMD_UPDATE_START_REPLY)
                        device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_START_REPLY;
                    else if (buff[5] == (byte)Protocol.UPDATE_MANAGE_COMMON.CMD_UPDATE_END_REPLY)
                        device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_END_REPLY;
                    else
                        return;
                    device_task.send_msg(device_msg);
                    return;
                case Protocol.FUNC_CODE.FUNC_PROTOCOL_DETECT:
                    if (buff[5] != (byte)Protocol.PROTOCOL_DETECT_COMMON.CMD_PROTOCOL_REPLY)
                        return;
                    device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_PROTOCOL_REPLY;
                    device_task.send_msg(device_msg);
                    return;
                case Protocol.FUNC_CODE.FUNC_FILE_TRANSFER:
                    switch ((Protocol.FILE_TRANSFER_COMMON)buff[5])
                    {
                        case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_STAR_REPLY:
                            file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_START_REPLY;
                            break;
                        case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_END_ASK:
                            file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_END_ASK;
                            break;
                        case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_END_REPLY:
                            file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_END_REPLY;
                            break;
                        case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_DATA_ASK:
                            file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_DATA_ASK;
                            fid_index = 8;
                            break;
                        default:
                            return;
                    }
                    if (buff.Length < fid_index + 2)
                        return;
                    FileTask file_task = device_task.search_file_task_list2(new byte[] { buff[fid_index], buff[fid_index + 1] });
                    if (file_task != null)
                        file_task.send_msg(file_msg);
                    return;
            }
        }

        private static byte[] Get_Cid()
        {
            return BitConverter.GetBytes(uint.Parse(Guid.NewGuid().ToString().Split('-')[0], System.Globalization.NumberStyles.AllowHexSpecifier));
        }

        private static string Get_SDP_value(string sdp, string key)
        {
            foreach (string line in sdp.Split('\n'))
            {
                if (line.StartsWith(key + "="))
                    return line.Substring(key.Length + 1).TrimEnd('\0', '\r');
            }
            return "";
        }
        #endregion
    }
}
