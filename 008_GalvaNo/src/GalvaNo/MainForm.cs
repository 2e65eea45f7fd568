// GalvaNo's window, started by Program.Main; it drives UpdateManage.
// It searches the devices, updates the checked ones with a chosen file, switches developer mode and pushes a
// resource image; in command-line mode (Config.PCUpdateFlag) it updates the devices of data\updatelist.bin and exits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using GalvaNo.UpdateProtocol;
using ManagerCenter;
using ResConvert;
using VS802_Update;
using VS802_Update.Cls;
using ZalraTec;
using Common = VS802_Update.Cls.Common;

namespace GalvaNo
{
    public class MainForm : Form
    {
        #region 变量与类型定义

        public static bool update_cancel_flag = false;
        public static DEVICE_BASE_INFO current_device;

        public static string bytetostring(byte[] b)
        {
            return UpdateManage.ByteToString(b, b.Length);
        }

        public UpdateManage manage;
        private string resource_file;
        private ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
        private FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private ProgressBar progress = new ProgressBar { Dock = DockStyle.Bottom };
        private Label status = new Label { Dock = DockStyle.Bottom };
        private ComboBox res_type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(ResourceType)) };
        private CheckBox developer = new CheckBox { Appearance = Appearance.Button, AutoSize = true, Text = ResourceCulture.GetString("Developer") };
        private TextBox sec_code, account, password;

        #endregion

        #region 界面

        public MainForm()
        {
            Text = "GalvaNo";
            Width = 760;
            string local_ip = Config.localIp;
            if (!Config.PCUpdateFlag)
            {
                local_ip = Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
            }
            manage = new UpdateManage(local_ip);
            manage.group_Device_Search_finesh += manage_group_Device_Search_finesh;
            manage.event_rec_resource += Send_resource;
            foreach (string key in new[] { "IP", "MAC", "Software" })
            {
                list.Columns.Add(ResourceCulture.GetString(key), 160);
            }
            Add_button("Search", btnSearch_Click);
            Add_button("Cancel", btnCancel_Click);
            Add_button("Update", btnUpdate_Click);
            developer.Click += developer_Click;
            bar.Controls.Add(developer);
            Add_button("PushResource", btnPushResource_Click);
            bar.Controls.Add(res_type);
            sec_code = Add_field("SecCode");
            account = Add_field("Account");
            password = Add_field("Password");
            Controls.AddRange(new Control[] { list, bar, progress, status });
        }

        private DEVICE_BASE_INFO Selected
        {
            get
            {
                return list.SelectedItems.Count > 0 ? (DEVICE_BASE_INFO)list.SelectedItems[0].Tag : null;
            }
        }

        private void Add_button(string key, EventHandler click)
        {
            Button b = new Button { Text = ResourceCulture.GetString(key), AutoSize = true };
            b.Click += click;
            bar.Controls.Add(b);
        }

        private TextBox Add_field(string key)
        {
            bar.Controls.Add(new Label { Text = ResourceCulture.GetString(key), AutoSize = true });
            TextBox t = new TextBox();
            bar.Controls.Add(t);
            return t;
        }

        private string Choose_file()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.FileName;
                }
            }
            return null;
        }

        private void Ui(Action a)
        {
            if (IsHandleCreated)
            {
                BeginInvoke(a);
            }
        }

        private void Say(string text)
        {
            Ui(() => status.Text = text);
        }

        private void Show_progress(int p)
        {
            Ui(() => progress.Value = p);
        }

        #endregion

        #region 按钮事件

        private void btnSearch_Click(object sender, EventArgs e)
        {
            Search(sec_code.Text);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            update_cancel_flag = true;
            manage.search_stop();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            string file = Choose_file();
            if (file != null)
            {
                List<DEVICE_INFO> devices = new List<DEVICE_INFO>();
                foreach (ListViewItem item in list.CheckedItems)
                {
                    devices.Add(To_device_info((DEVICE_BASE_INFO)item.Tag));
                }
                Update_devices(file, Path.GetFileName(file), 1, devices);
            }
        }

        private void developer_Click(object sender, EventArgs e)
        {
            if (Selected != null)
            {
                manage.Developer_Control(account.Text, password.Text, Selected.dev_model, Selected.dest_ip, Selected.dest_addr,
                    developer.Checked ? Protocol.DEVELOPER_CONTROL.DEVELOPER_ENTER : Protocol.DEVELOPER_CONTROL.DEVELOPER_EXITS, Developer_done);
            }
        }

        private void Developer_done(string ip, byte[] addr, Protocol.DEVELOPER_CONTROL type, bool ok)
        {
            Say(ip + " " + type + ": " + ok);
        }

        private void btnPushResource_Click(object sender, EventArgs e)
        {
            if (Selected != null)
            {
                string file = Choose_file();
                if (file != null)
                {
                    Push(Selected, (ResourceType)res_type.SelectedItem, file);
                }
            }
        }

        #endregion

        #region 设备搜索

        public void Search(string sec)
        {
            list.Items.Clear();
            manage.search_device(sec, "", new List<UpdateManage.DEVICE_ADDR> { new UpdateManage.DEVICE_ADDR { addr = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff } } },
                Show_progress, Show_devices);
        }

        private void manage_group_Device_Search_finesh(UpdateManage.DEVICE_ADDR addr, List<DEVICE_BASE_INFO> found)
        {
            Show_devices(found);
        }

        private void Show_devices(List<DEVICE_BASE_INFO> found)
        {
            Ui(() => Fill_list(found));
        }

        private void Fill_list(List<DEVICE_BASE_INFO> found)
        {
            list.Items.Clear();
            foreach (DEVICE_BASE_INFO d in found.ToArray())
            {
                list.Items.Add(new ListViewItem(new[] { d.dest_ip, d.mac, d.software_version }) { Tag = d, Checked = true });
            }
        }

        #endregion

        #region 设备升级

        private static DEVICE_INFO To_device_info(DEVICE_BASE_INFO d)
        {
            return new DEVICE_INFO { dest_ip = d.dest_ip, dest_addr = d.dest_addr, dev_model = d.dev_model, sec_code = d.sec_code };
        }

        private static DEVICE_INFO To_device_info(Equipment q)
        {
            return new DEVICE_INFO { dest_ip = q.IP, dest_addr = UpdateManage.strToToHexByte(q.equip_type + q.equip_number), dev_model = q.equip_xinghao, sec_code = q.sec_code, protocol = q.protocol };
        }

        /// <summary>Splits the file into temp\loader and temp\files (type 0 incremental, 1 full image) and updates the devices.</summary>
        public void Update_devices(string file, string version, int type, List<DEVICE_INFO> devices)
        {
            string error = null;
            try
            {
                foreach (DEVICE_INFO d in devices)
                {
                    d.version = version;
                }
                if (devices.Count > 0 && new FileAnalyzeVS802().Analyze_all_files(file, false, false, type, out error) && manage.update_device(devices, Updated, Show_progress))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (Config.PCUpdateFlag)
            {
                Common.PrintUpdateError();
                Environment.Exit(0);
            }
            Say(error);
        }

        private void Updated(List<DEVICE_INFO> devices, int success, int fail)
        {
            if (Config.PCUpdateFlag)
            {
                Common.PrintVS802UpdateResult(devices);
                Environment.Exit(0);
            }
            Say(ResourceCulture.GetString("Update") + ": " + success + " / " + (success + fail));
        }

        #endregion

        #region 资源推送

        public void Push(DEVICE_BASE_INFO device, ResourceType type, string image)
        {
            resource_file = image;
            current_device = device;
            manage.push.ResourceAsk(new IPEndPoint(IPAddress.Parse(device.dest_ip), ProtocolConf.VS801ProtocalCommanPort), device, type);
        }

        // The device answered the resource ask with the size it takes: send Start, then the image as JPEG.
        private void Send_resource(string ip, byte[] buff, int len, ResourceState sta)
        {
            MemoryStream jpeg = new MemoryStream();
            JpegConvert.SaveToJpeg(resource_file, jpeg, sta.Resolution.w, sta.Resolution.h, sta.SizeMax);
            byte[] answer = manage.push.ResourceSendState(sta, PushResource.ResourceStateType.Start);
            byte[] pack = new Header().CommonDataHead(sta.dstAddr, 0x20, 0x11, (short)(answer.Length + 42)).Concat(answer).ToArray();
            manage.udp_connect2.creat_udp_pack_new1115(ip, sta.dstAddr, ProtocolConf.VS801ProtocalCommanPort, pack, pack.Length);
            manage.file_transfer(sta.FilePath, jpeg.ToArray(), (uint)jpeg.Length, Protocol.FILE_TRANSFER_TYPE.TYPE_DOWMLOAD, ip, Resource_sent, Resource_progress);
        }

        private void Resource_sent(FileTask.FILE_TASK_DESC d, Protocol.FILE_FLAG r)
        {
            Say(d.file_name + ": " + r);
        }

        private void Resource_progress(FileTask.FILE_TASK_DESC d, int p)
        {
            Show_progress(p);
        }

        #endregion

        #region 窗口事件

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Config.PCUpdateFlag)
            {
                List<DEVICE_INFO> devices = new List<DEVICE_INFO>();
                if (Config.Updatelist != null)
                {
                    foreach (Equipment q in Config.Updatelist)
                    {
                        devices.Add(To_device_info(q));
                    }
                }
                Update_devices(Config.UpadateFilePath, Config.UpadateVersion_file, Config.UpadateUpgrade_type, devices);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            manage.udp_connect.close();
            manage.udp_connect2.close();
            base.OnFormClosed(e);
        }

        #endregion
    }
}
