/*
 * Sets up the main window and drives device discovery and connection over UDP. The constructor
 * fills the option combo boxes from enum descriptions, reads app settings and two XML files, and
 * prepares a System.Timers.Timer whose Elapsed handler sends handshake packets to the connected
 * device. The Search and Connect clicks create one shared UDP connection object, bound to the
 * chosen local IP and port, the first time it is needed. Search then runs an async device search;
 * Connect runs a sequence that connects, reads a custom command, then the version and MAC. The
 * Udp_Pack_* handlers receive a send count and, when it reaches a set value, restore controls and
 * report failure on the UI thread through Dispatcher.BeginInvoke. udpConnect, udpConnect_flag,
 * udpCurrentDevice, synch_code and dest_ip are the state these paths share.
 */
using Common;
using GalvaNo.Data;
using ResxEdit;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Configuration;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Resources;
using System.Xml.Linq;
using System.Linq;
using System.IO.Ports;
using System.Windows.Interop;
using PrivaLor.Common;
using PrivaLor.Model;
using PrivaLor.ViewModel;
using PrivaLor.Service;
using System.ComponentModel;
using PrivaLor.ComEnum;
using System.Windows.Threading;
using System.Diagnostics;
using ManagerCenter.Cls;
using System.Management;

namespace PrivaLor
{
    public partial class MainFrame : Window
    {
        // flag
        private bool searchFlag = false; // 搜索标志

        private readonly Object dev_ListLock = new Object();

        /// <summary>
        /// Starts as "ALL" and is overwritten from cboCheckCode on every search or connect attempt;
        /// timer_Elapsed passes the current value into the disconnect request it builds.
        /// </summary>
        private string synch_code = "ALL";

        /// <summary>
        /// Builds the byte payloads, such as the connect request and the handshake packet, that
        /// timer_Elapsed hands to udpConnect for sending.
        /// </summary>
        private UdpCommanService udpCommanService = new UdpCommanService();

        private string[] custom_cmd_list = null;

        /// <summary>
        /// These WinForms controls are created in code rather than in the window markup.
        /// cboCustomCmd.Text feeds custom_cmd on connect and the custom-command failure message,
        /// and the two buttons are re-enabled through Enabled rather than IsEnabled.
        /// </summary>
        private System.Windows.Forms.ComboBox cboCustomCmd = new System.Windows.Forms.ComboBox();
        private System.Windows.Forms.Button btnRead_MAC = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button btnRead_Version = new System.Windows.Forms.Button();
       
        private List<Equipment> realUpdateList = new List<Equipment>(); // 升级参数
        private DispatcherTimer autoDetectionTimer = new DispatcherTimer(); // 自动探测定时器
        private DispatcherTimer autoSendTimer = new DispatcherTimer(); // 自动发送定时器
        private DispatcherTimer clockTimer = new DispatcherTimer(); // 时间显示定时器
        private DispatcherTimer recTimer = new DispatcherTimer(); // 串口接收定时器
        private DispatcherTimer cmdTimer = new DispatcherTimer(); // 命令延时器
        private SerialPort serial = new SerialPort();
        private string sendData = "";
        private ushort waterId = 0;
        private uint waterAddrSW = 0;
        private ulong newAddr = 0x10203040506070UL;
        private ulong newTime = 0x20170807113045UL;
        private Queue<byte> gRecByteQueue = new Queue<byte>();
        private readonly Object thisObject = new Object();
        /// <summary>
        /// Constructing the searcher only stores the WMI query over all Plug and Play entities;
        /// nothing is queried until Get is called on it.
        /// </summary>
        private ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
        private Stopwatch sw = new Stopwatch();

        /// <summary>
        /// InitializeComponent must run first so that every named control used below exists. The
        /// two XML files are loaded by relative path, so they resolve against the process working
        /// directory, and a missing file throws out of the constructor.
        /// </summary>
        public MainFrame()
        { 
            InitializeComponent();
            mainVM = new PrivaLor.ViewModel.MainVM(); // 初始化ViewModel实例
            DataContext = mainVM;  // 设置窗口的数据上下文为ViewModel实例
            gridListTable.DataContext = mainVM; // 设置gridListTable的数据上下文为ViewModel实例

            // Each enum entry becomes a pair whose key is the entry's integer value and whose text
            // is the dictionary value passed through Lang.ReadResxBystrKey, so the list shows text
            // in the language Lang is currently set to.
            List<KeyValuePair<int, string>> sourcelist = EnumHelper<DescriptionAttribute>.
                                    GetDescriptionDictionary<WriteDeviceTypeEnum>()
                                    .Select(d => new KeyValuePair<int, string>(d.Key, Lang.ReadResxBystrKey(d.Value)))
                                    .ToList(); // 获取写入设备类型枚举的描述字典，并将其转换为List<KeyValuePair<int, string>>类型
            cboWriteDeviceType.ItemsSource = sourcelist; // 将转换后的List赋值给cboWriteDeviceType控件的ItemsSource属性
            cboWriteDeviceType.Tag = sourcelist; // 将List赋值给cboWriteDeviceType控件的Tag属性

            List<KeyValuePair<int, string>> sourcelist_NetworkNumber = new List<KeyValuePair<int, string>>(); // 创建一个新的List<KeyValuePair<int, string>>类型的对象
            // Network numbers run from 1 to 16 inclusive, and key and text carry the same number;
            // for example, key 3 is shown as "3".
            for (int i = 1; i <= 16; i++)
            {
                sourcelist_NetworkNumber.Add(new KeyValuePair<int, string>(i, i.ToString())); // 向新的List中添加元素
            }
            cboNetDeviceNum.ItemsSource = sourcelist_NetworkNumber; // 将新的List赋值给cboNetDeviceNum控件的ItemsSource属性
            cboNetDeviceNum.Tag = sourcelist_NetworkNumber; // 将新的List赋值给cboNetDeviceNum控件的Tag属性

            List<KeyValuePair<int, string>> sourcelist1 = EnumHelper<DescriptionAttribute>.
                                    GetDescriptionDictionary<HouseTypeEnum>()
                                    .Select(d => new KeyValuePair<int, string>(d.Key, Lang.ReadResxBystrKey(d.Value)))
                                    .ToList(); // 获取房屋类型枚举的描述字典，并将其转换为List<KeyValuePair<int, string>>类型
            cboEquipHouseType.ItemsSource = sourcelist1; // 将转换后的List赋值给cboEquipHouseType控件的ItemsSource属性
            cboEquipHouseType.Tag = sourcelist1; // 将List赋值给cboEquipHouseType控件的Tag属性

            // Unlike the other lists, this one skips the resx lookup: the text is the numeric key
            // plus " s", so key 5 shows "5 s" and the text does not change with the language.
            List<KeyValuePair<int, string>> sourcelist2 = EnumHelper<DescriptionAttribute>.
                                    GetDescriptionDictionary<UnlockTimeTypeEnum>()
                                    .Select(d => new KeyValuePair<int, string>(d.Key, d.Key.ToString() + " s"))
                                    .ToList(); // 获取解锁时间类型枚举的描述字典，并将其转换为List<KeyValuePair<int, string>>类型
            cboUnlockTime.ItemsSource = sourcelist2; // 将转换后的List赋值给cboUnlockTime控件的ItemsSource属性

            List<KeyValuePair<int, string>> sourcelist3 = EnumHelper<DescriptionAttribute>.
                                    GetDescriptionDictionary<CallVolumeTypeEnum>()
                                    .Select(d => new KeyValuePair<int, string>(d.Key, Lang.ReadResxBystrKey(d.Value)))
                                    .ToList(); // 获取呼叫音量类型枚举的描述字典，并将其转换为List<KeyValuePair<int, string>>类型
            cboCallVolume.ItemsSource = sourcelist3; // 将转换后的List赋值给cboCallVolume控件的ItemsSource属性

            List<KeyValuePair<int, string>> sourcelist4 = EnumHelper<DescriptionAttribute>.
                                    GetDescriptionDictionary<RingingVolumeTypeEnum>()
                                    .Select(d => new KeyValuePair<int, string>(d.Key, Lang.ReadResxBystrKey(d.Value)))
                                    .ToList(); // 获取响铃音量类型枚举的描述字典，并将其转换为List<KeyValuePair<int, string>>类型
            cboRingingVolume.ItemsSource = sourcelist4; // 将转换后的List赋值给cboRingingVolume控件的ItemsSource属性

            string appName = System.Configuration.ConfigurationManager.AppSettings["CustomerName"]; // 从配置文件中获取客户名称
            // The setting overrides Config.CustomerName only when present and not blank; otherwise
            // whatever value Config already holds stays.
            if (!string.IsNullOrWhiteSpace(appName)) // 如果客户名称不为空
            {
                Config.CustomerName = appName; // 将客户名称赋值给Config类的静态属性CustomerName
            }

            // The two click handlers test udpConnect for null to decide whether to open the
            // socket, so it must start null here.
            udpConnect = null; // 将udpConnect设为null，表示未建立UDP连接
            udpConnect_flag = false; // 将udpConnect_flag设为false，表示UDP连接未成功
            udpCurrentDevice = null; // 将udpCurrentDevice设为null，表示当前设备未定义

            cboLocalIP.ItemsSource = LocalIPHelper.GetLocalIPString(); // 获取本地IP字符串数组并赋值给cboLocalIP控件的ItemsSource属性
            // If no local address is found, nothing is selected and cboLocalIP.Text stays empty.
            // That empty text is what later reaches the UdpConfig_Connect constructor.
            if (cboLocalIP.Items.Count > 0) // 如果cboLocalIP控件中有元素
            {
                cboLocalIP.SelectedIndex = 0; // 将第一个元素设为cboLocalIP控件的选定项
            }

            // Starts empty; btnSearch_Click later swaps it for a sorted, renumbered collection.
            Dev_List = new ObservableCollection<DEV_INFO>(); // 初始化Dev_List为PrivaLor.Model.DEV_INFO类型的可观察集合

            // Created but not started. start_hand sets the 2000 ms interval and starts it. Elapsed
            // is raised on a thread-pool thread, which is why timer_Elapsed posts its UI changes
            // through the Dispatcher.
            timer = new System.Timers.Timer(); // 初始化timer为System.Timers.Timer类型的定时器
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed); // 将timer_Elapsed方法绑定到timer定时器的Elapsed事件
            timer.Stop(); // 停止timer定时器

            // Besides the title, this caches localized texts in the str_* fields that the
            // Udp_Pack_* handlers show later, so it has to run before any of them can fire.
            SetResourceCulture(); // 设置资源的区域性

            deviceViewModel = new DeviceViewModel(); // 初始化deviceViewModel为DeviceViewModel类型的实例
            gridDeviceInfo.DataContext = deviceViewModel; // 将deviceViewModel赋值给gridDeviceInfo控件的数据上下文

            seriesInit();
            f = this;

            // 加载配置数据
            XDocument updateXml = XDocument.Load("VS802UpdateDevice.xml");
            // Products are ordered by their Name attribute. A missing attribute becomes null
            // through the string cast instead of throwing.
            IEnumerable<UpdateConfigModel> updateXmls =
                from p in updateXml.Descendants("Product").OrderBy(p => (string)p.Attribute("Name"))
                    select new UpdateConfigModel()
                    {
                        Name = (string)p.Attribute("Name"),
                        Extension = (string)p.Attribute("Extension"),
                        Example = (string)p.Attribute("Example")
                    };

            Header.VS802UpdateConfigModel = updateXmls.ToList();
            // 加载配置数据
            XDocument otherNameXml = XDocument.Load("OtherName.xml");
            IEnumerable<OtherNameModel> otherNameXmls =
                from p in otherNameXml.Descendants("Product")
                    select new OtherNameModel()
                    {
                        Name = (string)p.Attribute("Name"),
                        OtherName = (string)p.Attribute("OtherName"),
                    };

            Header.OtherNameModelList = otherNameXmls.ToList();
            // Copies each product's Name and OtherName pair into DeviceNameReplaceDc in file
            // order.
            foreach (var item in Header.OtherNameModelList)
            {
                DeviceNameReplaceDc.Add(item.Name, item.OtherName);
            }

            // Reaches the MainModel instance through the binding on cboUnlockTime.Text. If that
            // property has no binding, GetBinding returns null and reading Source throws. If the
            // source is some other type, mainModel becomes null.
            Binding binding = BindingOperations.GetBinding(this.cboUnlockTime, ComboBox.TextProperty);
            mainModel = binding.Source as MainModel;

            // The language handler is attached only once the window has loaded, so any selection
            // set on cboLanguage during construction does not trigger a language switch.
            Loaded += MainFrame_Loaded;

            // 任务信息委托绑定
            PrivaLor.Common.Publisher.Instance.ExecuteInfoEvent += new Publisher.ExecuteInfoEventHandler(ExecuteLabelShow);
        }

        private void MainFrame_Loaded(object sender, RoutedEventArgs e)
        {
            cboLanguage.SelectionChanged += cboLanguageType_SelectionChanged;
        }

        // 将资源文件名设置为对应的语言类型
        private static void setResxEditLang(string resourceName)
        {
            // string.Equals here is ordinal and case-sensitive, so "en-us" falls through to the
            // default branch and gets 0; a null resourceName throws before any branch runs.
            if (resourceName.Equals("en-US"))
            {
                ResxEdit.Lang.languageflag = 0; // 系统语言常量为0
            }
            else if (resourceName.Equals("zh-CN"))
            {
                ResxEdit.Lang.languageflag = 1; // 系统语言常量为1
            }
            else if (resourceName.Equals("it-IT"))
            {
                ResxEdit.Lang.languageflag = 2; // 系统语言常量为2
            }
            else
            {
                ResxEdit.Lang.languageflag = 0; // 默认系统语言常量为0
            }
        }
        // 载入资源文件
        private ResourceDictionary loadResource(string resourceName)
        {
            // The pack URI names the assembly "BRIBELIA VIIP Config", including the spaces.
            ResourceDictionary curResource = new ResourceDictionary() { Source = new Uri("pack://application:,,,/BRIBELIA VIIP Config;component/Resources/Resource." + resourceName + ".xaml") };
            // Setting Source loads the XAML at once, so every call builds a fresh dictionary
            // instead of reusing the one already merged into the application.
            return curResource;
        }

        // 根据key查找资源文件
        private string findResourceBykey(string resourceName, string key)
        {
            // Each lookup loads the whole dictionary again. The result is null when the key is
            // absent; otherwise it is the stored resource's ToString.
            ResourceDictionary curResource = new ResourceDictionary() { Source = new Uri("pack://application:,,,/BRIBELIA VIIP Config;component/Resources/Resource." + resourceName + ".xaml") };
            string value = null;
            if (curResource.Contains(key))
            {
                value = curResource[key].ToString();
            }
            return value;
        }

        // 切换语言
        private void changeLanguage(string resourceName)
        {
            // Searches a copy because the live MergedDictionaries collection is modified below.
            List<ResourceDictionary> values = Application.Current.Resources.MergedDictionaries.ToList();
            // Matching is exact against the Source text as written in the application resources;
            // for "zh-CN" it looks for "Resources\Resource.zh-CN.xaml". Every merged dictionary
            // must have a Source for the lambda to run.
            string requestedCulture = @"Resources\Resource." + resourceName + ".xaml";
            ResourceDictionary resourceDictionary = values.FirstOrDefault(d =>
                d.Source.OriginalString.Equals(requestedCulture));

            // 如果找到对应的资源文件，则将其移到资源集合末尾使其生效
            if (null != resourceDictionary)
            {
                // Removing and re-adding moves the dictionary to the end. WPF resolves a key from
                // the last merged dictionary that defines it, so its strings take effect. If
                // nothing matched, resources stay as they were.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        //方法：设置窗口标题
        private void SetResourceCulture()
        {
            String appName = System.Configuration.ConfigurationManager.AppSettings["AppName"];
            // The version setting is appended with no separator; for example, AppName "Tool" and
            // version "V1.2" give the title "ToolV1.2".
            if (!string.IsNullOrWhiteSpace(appName))
            {
                Title = appName + System.Configuration.ConfigurationManager.AppSettings["version"];
            }
            else
            {
                Title = Lang.ReadResxBystrKey("33") + System.Configuration.ConfigurationManager.AppSettings["version"];
            }

            // These lookups follow Lang's language at the moment this method runs. The cached
            // str_* fields keep that language until the method runs again.
            btnSearch.Content = Lang.ReadResxBystrKey("1");
            btnConnect.Content = Lang.ReadResxBystrKey("2");

            str_search_finish = Lang.ReadResxBystrKey("42");
            str_Please_connect_first = Lang.ReadResxBystrKey("43");
            str_Please_input_check_code_first = Lang.ReadResxBystrKey("36");
            str_Connet = Lang.ReadResxBystrKey("2");
            str_Disconnect_fail = Lang.ReadResxBystrKey("44");
            str_Read_MAC_fail_please_retry = Lang.ReadResxBystrKey("45");
            str_Wright_MAC_fail_please_retry = Lang.ReadResxBystrKey("46");
            str_Read_device_version_fail_please_retry = Lang.ReadResxBystrKey("47");
        }

        /// <summary>
        /// 发送探测命令
        /// </summary>
        private void Udp_Pack_Search(int sendtime)
        {
            // Only a send count of 4 has an effect. It re-enables Search, unlocks the local IP box
            // only while no device is connected, shows the finish text and clears searchFlag;
            // other counts do nothing.
            if (sendtime == 4)
            {
                // The task only posts work to the Dispatcher. Its finally clears searchFlag on the
                // worker thread, so the flag is already false before the posted UI update runs.
                Task task = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(() =>
                                {
                                    btnSearch.IsEnabled = true;
                                    if (!udpConnect_flag)
                                    {
                                        cboLocalIP.IsEnabled = true;
                                    }
                                    toolStripStatusLabel2.Content = str_search_finish;
                                    searchFlag = false;
                                }));
                        }
                        catch (System.Exception ex)
                        {
                            LogWrite.Add_log_unusual(ex.Message + ex.ToString());
                        }
                        finally 
                        {
                            searchFlag = false;
                        }
                    });
            }
        }

        public void enable()
        {

            // Posting to the Dispatcher lets this be called from any thread, not just the UI
            // thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                               new ThreadStart(() =>
                               {
                                   this.IsEnabled = true;
                               }));

            
        }

        /// <summary>
        /// 发送连接命令
        /// </summary>
        private void Udp_Pack_Connect(int sendtime)
        {
            // At a send count of 4 the connect attempt is given up: the inputs are unlocked, the
            // connection state is cleared, and a message plus the status text are shown. The state
            // is reset inside the posted callback, not on the calling thread.
            if (sendtime == 4)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        btnConnect.IsEnabled = true;
                        cboLocalIP.IsEnabled = true;
                        cboDestIP.IsEnabled = true;
                        cboCheckCode.IsEnabled = true;
                        this.udpConnect_flag = false;
                        this.udpCurrentDevice = null;
                        MessageBox.Show(Lang.ReadResxBystrKey("41"));
                        btnConnect.Content = str_Connet;
                        toolStripStatusLabel2.Content = Lang.ReadResxBystrKey("40");
                    }));
            }
        }

        /// <summary>
        /// 断开连接的命令
        /// </summary>
        private void Udp_Pack_DisConnect(int sendtime)
        {
            if (sendtime == 4)
            {
                // Unlike the connect handler, the flag and current device are cleared on the
                // calling thread before the UI callback is posted, so other threads see the
                // disconnected state at once.
                udpConnect_flag = false;
                udpCurrentDevice = null;

                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        cboLocalIP.IsEnabled = true;
                        cboDestIP.IsEnabled = true;
                        cboCheckCode.IsEnabled = true;
                        MessageBox.Show(str_Disconnect_fail);
                        toolStripStatusLabel2.Content = str_Disconnect_fail;
                    }));
            }
        }

        /// <summary>
        /// 读MAC命令超时
        /// </summary>
        private void Udp_Pack_read_mac(int sendtime)
        {
            if (sendtime == 4)
            {
                // btnRead_MAC is one of the code-created WinForms buttons, so it is re-enabled
                // through Enabled.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        btnRead_MAC.Enabled = true;
                        MessageBox.Show(str_Read_MAC_fail_please_retry);
                        toolStripStatusLabel2.Content = str_Read_MAC_fail_please_retry;
                    }));
            }
        }

        /// <summary>
        /// 写MAC命令超时
        /// </summary>
        private void Udp_Pack_write_mac(int sendtime)
        {
            if (sendtime == 4)
            {
                // At a count of 4 this re-enables the write-MAC button and shows the cached
                // write-MAC failure text in a message box and the status bar.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        btnWright_MAC.IsEnabled = true;
                        MessageBox.Show(str_Wright_MAC_fail_please_retry);
                        toolStripStatusLabel2.Content = str_Wright_MAC_fail_please_retry;
                    }));
            }
        }

        /// <summary>
        /// 读取版本号命令超时
        /// </summary>
        private void Udp_Pack_read_version(int sendtime)
        {
            if (sendtime == 4)
            {

                // btnRead_Version is a code-created WinForms button, so Enabled is used here as
                // well.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        btnRead_Version.Enabled = true;
                        MessageBox.Show(str_Read_device_version_fail_please_retry);
                        toolStripStatusLabel2.Content = str_Read_device_version_fail_please_retry;
                    }));
            }
        }

        /// <summary>
        /// 写硬件版本号命令超时
        /// </summary>
        private void Udp_Pack_write_hwversion(int sendtime)
        {
            if (sendtime == 4)
            {
                // The failure text is read from the resx at the time of failure rather than from a
                // cached field, so it follows the language current at that moment.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        btnWright_Version.IsEnabled = true;
                        string result = Lang.ReadResxBystrKey("53");
                        MessageBox.Show(result);
                        toolStripStatusLabel2.Content = result;
                    }));
            }
        }

        /// <summary>
        /// 重启命令超时
        /// </summary>
        private void Udp_Pack_reboot(int sendtime)
        {
            if (sendtime == 4)
            {
                // Re-enables btnReset and reports the resx text for key "54" in a message box and
                // the status bar.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        btnReset.IsEnabled = true;
                        string result = Lang.ReadResxBystrKey("54");
                        MessageBox.Show(result);
                        toolStripStatusLabel2.Content = result;
                    }));
            }
        }

        private void Udp_Pack_reset(int sendtime)
        {

        }

        /// <summary>
        /// 出厂命令超时
        /// </summary>
        private void Udp_Pack_preset(int sendtime)
        {
            // Unlike the other handlers, this one reacts when the send count reaches 2, not 4.
            if (sendtime == 2)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        btnLeaveFactory.IsEnabled = true;
                        string result = Lang.ReadResxBystrKey("56");
                        MessageBox.Show(result);
                        toolStripStatusLabel2.Content = result;
                    }));
            }
        }

        private void Udp_Pack_Custom_Info(int sendtime)
        {
            // At a count of 4 this only updates the status bar: no message box appears and no
            // control is re-enabled.
            if (sendtime == 4)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        toolStripStatusLabel2.Content = Lang.ReadResxBystrKey("79");
                    }));
            }
        }

        /// <summary>
        /// 自定义命令超时
        /// </summary>
        private void Udp_Pack_Custom(int sendtime)
        {
            if (sendtime == 4)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        // Uses cboCustomCmd.Text as it is when the failure fires. If the resx text
                        // has no {0} placeholder, string.Format just leaves the command name out.
                        string result = string.Format(Lang.ReadResxBystrKey("57"), cboCustomCmd.Text);
                        MessageBox.Show(result);
                        toolStripStatusLabel2.Content = result;
                    }));
            }
        }

        private void start_hand()//启动预连接（协商过程）
        {
            // The miss counter is reset before the timer starts so a count left over from an
            // earlier session cannot cut the new one short; ticks then come every 2000 ms.
            hand_timeout_count = 0;
            timer.Interval = 2000;
            timer.Start();
        }

        private void stop_hand()//终止预连接（协商过程）
        {
            // Stopping leaves hand_timeout_count as it is; only start_hand resets it.
            timer.Stop();
        }

        private void ExecuteLabelShow(string message)
        {
            // Subscribed to Publisher in the constructor. The event may be raised off the UI
            // thread, so the label update is posted to the Dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    toolStripStatusLabel2.Content = message;
                }));
        }

        /// <summary>
        /// A linear scan that matches on both Name and IP and returns the first matching index, or
        /// -1. The same name at a different IP therefore counts as a separate device.
        /// </summary>
        private int Dev_list_search(DEV_INFO dev)
        {
            for (int i = 0; i < Dev_List.Count; i++)
            {
                if (Dev_List[i].Name == dev.Name && Dev_List[i].IP == dev.IP)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// 与设备三次握手计时器
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Without a current device the tick returns before counting, so the counter does
                // not move and the timer keeps running.
                if (this.udpCurrentDevice == null)
                    return;

                // Nothing in this method resets the counter. With ticks 2000 ms apart, the third
                // tick, about 6 s after start_hand, takes the give-up branch.
                this.hand_timeout_count++;//握手计时+1
                if (this.hand_timeout_count >= 3)
                {
                    //握手超时达到3次
                    this.stop_hand();

                    // On giving up, the timer is stopped first so no further ticks arrive. The
                    // flag is then cleared and a connect request with 0 as its first argument is
                    // sent; udpCurrentDevice is left set.
                    this.udpConnect_flag = false;

                    //发送断开连接
                    byte[] data = udpCommanService.creat_connect_ask(0, this.udpCurrentDevice.CID, this.synch_code);
                    udpConnect.creat_udp_pack(this.dest_ip, port, data, data.Length, 2, 1, 500, null, null, null);

                    Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            toolStripStatusLabel2.Content = Lang.ReadResxBystrKey("62");
                            cboLocalIP.IsEnabled = true;
                            cboDestIP.IsEnabled = true;
                            cboCheckCode.IsEnabled = true;
                            btnConnect.Content = str_Connet;

                            string result = Lang.ReadResxBystrKey("76");
                        }));

                }
                else
                {
                    //发送设备连接状态握手包
                    byte[] data = udpCommanService.creat_hand_pack(this.udpCurrentDevice.CID);
                    udpConnect.creat_udp_pack(this.dest_ip, port, data, data.Length, 2, 1, 500, null, null, null);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged with their message and full text and then swallowed, so
                // one failed tick does not escape the timer's thread-pool callback.
                LogWrite.Add_log_unusual(ex.Message + ex.ToString());
            }
        }

        private void cboLocalIP_DropDownOpened(object sender, EventArgs e)
        {
            // The address list is rebuilt every time the drop-down opens, so addresses that appear
            // after startup become selectable.
            cboLocalIP.ItemsSource = LocalIPHelper.GetLocalIPString();
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e) //搜索
        {
            // The socket is opened on the first search only. If the constructor throws, a message
            // is shown and udpConnect stays null, so the next click tries again.
            if (udpConnect == null)
            {
                try
                {
                    udpConnect = new UdpConfig_Connect(cboLocalIP.Text, port);
                }
                catch (System.Exception)
                {
                    string result = Lang.ReadResxBystrKey("37");
                    MessageBox.Show(result );
                    return;
                }

                // The receive delegate is set before Start_recv so incoming packets have a handler
                // from the start.
                udpConnect.udp_recv_delegate = new UdpConfig_Connect.Udp_Recv_Delegate(Udp_Recv_Deal);
                udpConnect.Start_recv();

                toolStripStatusLabel1.Content = "Socket " + Lang.ReadResxBystrKey("32") + ":" + port.ToString();
            }

            synch_code = cboCheckCode.Text; // 搜索的时候读取检查码
            // Only an exactly empty check code stops the search; whitespace passes. Note that the
            // socket may already be open by this point.
            if (synch_code.Equals(""))
            {
                MessageBox.Show(str_Please_input_check_code_first);
                return;
            }

            Header.localIp = cboLocalIP.Text;
            // After the search completes, Dev_List is copied in Name order into a new collection
            // and IDs are renumbered from 1; for example, devices named B, A, C become A=1, B=2,
            // C=3. The items are the same objects, so their ID fields change in place.
            await search_devAsync(synch_code);
            ObservableCollection<DEV_INFO> list = new ObservableCollection<DEV_INFO>();
            int index = 1;
            foreach (var item in Dev_List.OrderBy(d => d.Name))
            {
                item.ID = index++;
                list.Add(item);
            }

            // Because the collection object is replaced, the grid's ItemsSource and Tag must be
            // pointed at the new instance.
            Dev_List = list;

            deviceDgv.ItemsSource = Dev_List;
            deviceDgv.Tag = Dev_List;
        }
        /// <summary>
        /// 连接到设备
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)//点击连接触发器
        {
            // Opens the shared socket the same way btnSearch_Click does if no search has opened it
            // yet.
            if (this.udpConnect == null)
            {
                try
                {
                    this.udpConnect = new UdpConfig_Connect(cboLocalIP.Text, port);
                }
                catch (System.Exception)
                {
                    string result = Lang.ReadResxBystrKey("37");
                    MessageBox.Show(result);
                    return;
                }

                this.udpConnect.udp_recv_delegate = new UdpConfig_Connect.Udp_Recv_Delegate(Udp_Recv_Deal);
                this.udpConnect.Start_recv();
                toolStripStatusLabel1.Content = "Socket " + Lang.ReadResxBystrKey("32") + ":" + port.ToString();
            }

            if (cboDestIP.Text.Equals(""))
            {
                string result = Lang.ReadResxBystrKey("49");
                MessageBox.Show(result);
                return;
            }

            // The device comes from cboDestIP.Tag; if the Tag is not a DEV_INFO, `as` yields null
            // and that null is passed on to connect or disconnect.
            DEV_INFO curDevinfo = cboDestIP.Tag as DEV_INFO;
            this.dest_ip = cboDestIP.Text;


            // The button toggles: while connected it restores the Connect label and disconnects;
            // otherwise it starts a connect attempt.
            if (this.udpConnect_flag)
            {
                btnConnect.Content = str_Connet;
                this.disconnect_dev(curDevinfo, port);
            }
            else
            {
                synch_code = cboCheckCode.Text; // 读取检查码

                if (synch_code.Equals(""))
                {
                    string result = Lang.ReadResxBystrKey("39");
                    MessageBox.Show(result); // 如果检查码为空，则显示提示信息
                    return;
                }

                btnConnect.Content = Lang.ReadResxBystrKey("38");
                custom_cmd = cboCustomCmd.Text;
                // The three inputs stay locked during the attempt. They are unlocked again by the
                // connect timeout, the disconnect timeout, or the give-up branch of timer_Elapsed.
                cboLocalIP.IsEnabled = false;
                cboDestIP.IsEnabled = false;
                cboCheckCode.IsEnabled = false;

                toolStripStatusLabel2.Content = Lang.ReadResxBystrKey("81");
                readMacAndVersionTask(curDevinfo);
            }
        }

        /// <summary>
        /// Same as the connect branch of btnConnect_Click but without the toggle, so it always
        /// starts a connect attempt, even when udpConnect_flag is already set.
        /// </summary>
        private void connect_Click()//点击连接触发器
        {
            if (this.udpConnect == null)
            {
                try
                {
                    this.udpConnect = new UdpConfig_Connect(cboLocalIP.Text, port);
                }
                catch (System.Exception)
                {
                    string result = Lang.ReadResxBystrKey("37");
                    MessageBox.Show(result);
                    return;
                }

                this.udpConnect.udp_recv_delegate = new UdpConfig_Connect.Udp_Recv_Delegate(Udp_Recv_Deal);
                this.udpConnect.Start_recv();
                toolStripStatusLabel1.Content = "Socket " + Lang.ReadResxBystrKey("32") + ":" + port.ToString();
            }

            if (cboDestIP.Text.Equals(""))
            {
                string result = Lang.ReadResxBystrKey("49");
                MessageBox.Show(result);
                return;
            }

            DEV_INFO curDevinfo = cboDestIP.Tag as DEV_INFO;
            this.dest_ip = cboDestIP.Text;

            {
                synch_code = cboCheckCode.Text; // 读取检查码

                if (synch_code.Equals(""))
                {
                    string result = Lang.ReadResxBystrKey("39");
                    MessageBox.Show(result); // 如果检查码为空，则显示提示信息
                    return;
                }

                btnConnect.Content = Lang.ReadResxBystrKey("38");
                custom_cmd = cboCustomCmd.Text;
                cboLocalIP.IsEnabled = false;
                cboDestIP.IsEnabled = false;
                cboCheckCode.IsEnabled = false;

                toolStripStatusLabel2.Content = Lang.ReadResxBystrKey("81");
                readMacAndVersionTask(curDevinfo);
            }
        }


        /// <summary>
        /// async void, so callers cannot await it or catch its exceptions. Reading the custom
        /// command happens only after a successful connect, and its failure shows a message without
        /// stopping the version and MAC reads, which follow in that order.
        /// </summary>
        private async void readMacAndVersionTask(DEV_INFO dev_Param)
        {
            bool result_connect_dev = await this.connect_devAsync(dev_Param, port);
            if (result_connect_dev)
            {
                bool result_get_custom = await this.get_custom_cmdAsync(dev_Param, port);
                if (!result_get_custom)
                {
                    string msg = Lang.ReadResxBystrKey("79");
                    MessageBox.Show(msg);
                }
                this.read_version(dev_Param, port);
                this.read_mac(dev_Param, port);               
            }
        }


        /// <summary>
        /// Takes object so it fits a start-parameter signature. It runs connect_devAsync on a
        /// separate task and blocks the calling thread on Result until the connect finishes, then
        /// reads version and MAC, skipping the custom-command step.
        /// </summary>
        private void readMacAndVersionTaskAndDelay(object dev_Param)
        {
            Task<bool> task = new Task<bool>((object dev_Param2) =>
            {
                Task<bool> task_inner = this.connect_devAsync((DEV_INFO)dev_Param2, port);
                return task_inner.Result;
            }, dev_Param);
            task.Start();
            bool result_connect_dev = task.Result;
            if (result_connect_dev)
            {
                this.read_version((DEV_INFO)dev_Param, port);
                this.read_mac((DEV_INFO)dev_Param, port);
            }
        }
    }
}
