/*
 * Drives a main window's serial-port panel, device writes, and card-list file handling. Toggling
 * the serial switch opens or closes `serial` at 19200 baud, 8 data bits, no parity, one stop bit.
 * Received bytes are pushed into `gRecByteQueue` under `thisObject`. They are drained on a new
 * thread once 128 are queued, or when the 50 ms `recTimer` tick fires. A 500 ms detection timer
 * either watches the open port or rebuilds the port list. The hardware-version and MAC buttons
 * validate input and send it to `udpCurrentDevice` over UDP. Card lists are imported from `.xls`
 * with NPOI, exported through `ExportTableHelper`, and downloaded over USB serial or the network
 * depending on `mainVM.CurrentConnectTypeEnum`.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Text;
using System.Net.Sockets;
using System.Management;
using PrivaLor.ViewModel;
using System.IO;
using System.Data;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Windows.Controls;
using PrivaLor.Model;
using System.Windows.Media.Imaging;
using PrivaLor.ComEnum;
using PrivaLor.Util;
using PrivaLor.Service;
using PrivaLor.Common;
using PrivaLor.Dravevio.Tool.Protocol;
using PrivaLor.Server;

namespace PrivaLor
{
    /// <summary>
    /// Interaction logic for mainFrame.xaml
    /// </summary>
    public partial class MainFrame : Window
    {
        #region 方法
        /// <summary>
        /// 升级文件浏览
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdatePathSelect_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog op = new System.Windows.Forms.OpenFileDialog();
            op.Filter = @"(*.apk;*.tar;*.bin;)|*.apk;*.tar;*.bin;";
            // The whole-update button is hidden before the dialog opens. It therefore stays hidden
            // on cancel and reappears only when the chosen path contains one of the two marker
            // strings tested below.
            btnAllSoftUpdate.Visibility = Visibility.Hidden;
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtUpdatePath.Text = op.FileName;
                // Both sides are upper-cased, so the match ignores case; a path ending in
                // `viip-pit4b_x.bin` still shows the button.
                if (txtUpdatePath.Text.ToUpper().Contains("VIIP-PIT4B".ToUpper()))
                {
                    btnAllSoftUpdate.Visibility = Visibility.Visible;
                }
                if (txtUpdatePath.Text.ToUpper().Contains("VIIP-PICAB".ToUpper()))
                {
                    btnAllSoftUpdate.Visibility = Visibility.Visible;
                }


                // The `.bin` test looks at the whole path and is case-sensitive, so `X.BIN` goes
                // through the signing check too. On a false result from the check the path box is
                // cleared, leaving no file selected for the update.
                if (!op.FileName.Contains(".bin"))
                {
                    bool signFlag = ApkSignerHelper.ExecuteCommandInDirectory(op.FileName, deviceViewModel.ApplicationId);
                    if (!signFlag)
                    {
                        System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("202502032801"));
                        txtUpdatePath.Text = "";
                    }
                }
            }
            
            
        }

        private void btnWright_Version_Click(object sender, RoutedEventArgs e)
        {
            // An empty hardware field is rejected before the connection state is looked at, so
            // this message wins over the connect prompt.
            if (txtHardware.Text.Equals(""))
            {
                string msg = Lang.ReadResxBystrKey("50");
                System.Windows.MessageBox.Show(msg);
                return;
            }
            // Writing needs both `udpConnect_flag` and a selected `udpCurrentDevice`.
            // `my_hw_version` keeps the typed text before `write_hwversion` sends it on `port`.
            if (udpConnect_flag)
            {
                if (udpCurrentDevice == null)
                {
                    System.Windows.MessageBox.Show(str_Please_connect_first);
                    return;
                }
                my_hw_version = txtHardware.Text;
                write_hwversion(udpCurrentDevice, port, txtHardware.Text);
            }
            else
            {
                System.Windows.MessageBox.Show(str_Please_connect_first);
            }
        }
        /// <summary>
        /// 每len个字符插入chr字符
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <param name="chr"></param>
        /// <returns></returns>
        private string str_insert(string str, int len, char chr)
        {
            // Cuts `str` into chunks of `len` characters and joins them with `chr`. Text of length
            // `len` or less is returned unchanged.
            string str1 = "";
            if (str.Length <= len)
            {
                return str;
            }
            else
            {
                // For "AABBCCDDEEFF" with `len` 2, the loop runs 6 times and builds
                // "AA:BB:CC:DD:EE:FF:".
                for (int i = 0; i < str.Length / len; i++)
                {
                    str1 = str1 + str.Substring(i * len, len) + chr.ToString();
                }
                // A trailing partial chunk is appended without a separator, so "ABC" with `len` 2
                // becomes "AB:C".
                if (str.Length % len != 0) str1 = str1 + str.Substring(str.Length / len * len);

                // Trim removes the trailing separator left by the loop. It also strips any `chr`
                // characters the input already had at its start or end.
                str1 = str1.Trim(chr);

                return str1;
            }
        }

        private void btnWright_MAC_Click(object sender, RoutedEventArgs e)
        {
            // An empty MAC field is rejected before the connection state is checked.
            if (txtMac.Text.Equals(""))
            {
                string msg = Lang.ReadResxBystrKey("51");
                System.Windows.MessageBox.Show(msg);
                return;
            }
            if (udpConnect_flag)
            {
                byte[] bmac_add = new byte[6];
                // Only text with no colon at all is regrouped into pairs. Text that already has
                // colons is split exactly as typed.
                if (txtMac.Text.IndexOf(':') == -1)
                {
                    txtMac.Text = str_insert(txtMac.Text, 2, ':');//每两位插入‘:’
                }
                // `mymac` is assigned before any validation, so it holds the typed text even when
                // the checks below reject it.
                mymac = txtMac.Text.ToUpper();
                string[] strarr_add = txtMac.Text.Split(':');
                // Exactly six groups are required; "AA:BB:CC" or a 14-digit string grouped into
                // seven pairs fails here.
                if (strarr_add.Length != 6)
                {
                    string msg = Lang.ReadResxBystrKey("52");
                    System.Windows.MessageBox.Show(msg);
                    return;
                }

                for (int i = 0; i < 6; i++)
                {
                    try
                    {
                        // Base-16 parsing throws on non-hex digits or values over FF, for example
                        // "1G" or "100". The catch turns that into the same invalid-address
                        // message.
                        bmac_add[i] = Convert.ToByte(strarr_add[i], 16);
                    }
                    catch (Exception)
                    {
                        string msg = Lang.ReadResxBystrKey("52");
                        System.Windows.MessageBox.Show(msg);
                        return;
                    }

                }

                // The low bit of the first byte must be clear: "01:..." is rejected, "02:..." is
                // accepted.
                if (bmac_add[0] % 2 != 0)
                {
                    string msg = Lang.ReadResxBystrKey("52") + "\r\n" + Lang.ReadResxBystrKey("95"); //"错误的MAC地址. 单播MAC的首字节必须是偶数！"
                    System.Windows.MessageBox.Show(msg);
                    return;
                }
                else
                {
                    // The text box is cleared as soon as the address passes validation, before the
                    // device check. A missing device therefore still empties the field.
                    txtMac.Text = "";
                }
                if (udpCurrentDevice == null)
                {
                    System.Windows.MessageBox.Show(str_Please_connect_first);
                    return;
                }
                // The six parsed bytes, not the text, are what `write_mac` sends.
                write_mac(udpCurrentDevice, port, bmac_add);

            }
            else
            {
                System.Windows.MessageBox.Show(str_Please_connect_first);
            }
        }

        private void btnSeriesSwitch_Checked(object sender, RoutedEventArgs e)
        {


            // With no port chosen, only the status text changes and the port is not touched.
            if (cboPorts.Text != "")
            {
                try
                {
                    string serialsel = cboPorts.Text;         //添加串口，打开串口
                    serial.PortName = serialsel;
                    serial.Parity = System.IO.Ports.Parity.None;
                    serial.StopBits = System.IO.Ports.StopBits.One;
                    serial.BaudRate = 19200;
                    serial.DataBits = 8;
                    serial.RtsEnable = false;
                    serial.Encoding = System.Text.Encoding.ASCII;
                    serial.DiscardNull = false;
                    // A threshold of 1 raises `DataReceived` as soon as any byte is buffered, so
                    // `ReceiveData` sees small, frequent batches.
                    serial.ReceivedBytesThreshold = 1;
                    // `int.MaxValue` read and write timeouts mean a blocking call waits without a
                    // time limit.
                    serial.ReadTimeout = int.MaxValue;
                    serial.ReadBufferSize = 4096;
                    serial.WriteBufferSize = 2048;
                    serial.WriteTimeout = int.MaxValue;
                    serial.DataReceived += new SerialDataReceivedEventHandler(ReceiveData);
                    // The discard calls come after `Open` because `SerialPort` throws
                    // `InvalidOperationException` when buffers are discarded on a closed port.
                    serial.Open();
                    serial.DiscardInBuffer();
                    serial.DiscardOutBuffer();

                    btnSeriesSwitch.Content = "Close";
                    // `gOperate.serialSwitch` is what `AutoDetectionTimer_Tick` reads to decide
                    // between watching this port and refreshing the port list.
                    gOperate.serialSwitch = true;
                    tbStatusInfo.Text = "serial is Opened!";
                }
                catch
                {
                    // Any failure in configuring or opening the port, such as a port held by
                    // another program, ends up only as this status text.
                    tbStatusInfo.Text = "serial Config erro!";
                }
            }
            else
            {
                tbStatusInfo.Text = "serial no port is selected!";
            }
        }

        private void btnSeriesSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both timers are stopped before the port closes. Passing `true` to
                // `serialSettingControlState` then re-enables the port selector.
                recTimer.Stop();
                autoSendTimer.Stop();
                serial.Close();
                serialSettingControlState(true);

                tbStatusInfo.Text = "serial is closed!";
                btnSeriesSwitch.Content = "Open";
                // Clearing the flag puts `AutoDetectionTimer_Tick` back into list-refresh mode.
                gOperate.serialSwitch = false;
            }
            catch
            {
                tbStatusInfo.Text = "serial Close erro!";
            }
        }

        /// <summary>
        /// 串口禁用状态
        /// </summary>
        /// <param name="state"></param>
        private void serialSettingControlState(bool state)
        {
            cboPorts.IsEnabled = state;
        }

        /// <summary>
        /// 串口数据接收处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceiveData(object sender, SerialDataReceivedEventArgs e)
        {
            // `SerialPort` raises this handler on a worker thread, not the UI thread. Only the
            // bytes counted at this moment are read; later arrivals trigger another call.
            int n = serial.BytesToRead;
            byte[] buf = new byte[n];
            serial.Read(buf, 0, n);

            // `thisObject` is the lock shared with `RecDataHandler`, which empties `gRecByteQueue`
            // under the same lock.
            lock (thisObject)
            {
                foreach (byte b in buf)
                {
                    gRecByteQueue.Enqueue(b);
                }
            }

            // At 128 or more queued bytes a drain thread starts at once. Smaller amounts wait for
            // the `recTimer` tick.
            if (gRecByteQueue.Count >= 128)
            {
                Thread thread_comhandle = new Thread(RecDataHandler);
                thread_comhandle.Start();
            }

            // The timer is armed on every arrival, so a burst under 128 bytes is still drained
            // when the 50 ms tick fires.
            recTimer.Start();
        }

        private void RecDataHandler()
        {

            // `sw` is stopped here and its elapsed time is stored in `tSpace` for each drain.
            sw.Stop();
            tSpace = sw.Elapsed;

            Queue<byte> RecQueue = new Queue<byte>();

            RecQueue.Clear();
            // Exactly `count` items are moved while the lock is held. Bytes enqueued after this
            // belong to the next drain.
            lock (thisObject)
            {
                int count = gRecByteQueue.Count;
                for (int i = 0; i < count; i++)
                {
                    RecQueue.Enqueue(gRecByteQueue.Dequeue());
                }
            }
            // `recByteCount` is a running total across all drains since it was last reset.
            recByteCount += (uint)RecQueue.Count;

            byte[] byIF = RecQueue.ToArray();
            string asciiValue = "";
            string hexValue = "";
            // Builds an ASCII view and an upper-case hex view of the same bytes. Bytes 0x41 0x0A
            // give "A\n " and "41 0A ".
            asciiValue += Encoding.ASCII.GetString(RecQueue.ToArray()) + " ";
            foreach (byte b in RecQueue)
            {
                hexValue += string.Format("{0:x2}", b).ToUpper() + " ";

            }

        }
        /// <summary>
        /// serial port launch Timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoDetectionTimer_Tick(object sender, EventArgs e)
        {
            // Runs every 500 ms (see `seriesInit`) and compares against the names Windows
            // currently reports.
            string[] currentPorts = SerialPort.GetPortNames();

            // While the port is open, the tick only checks that its name is still present. If it
            // is missing, unchecking the toggle raises the Unchecked handler, which closes the
            // port.
            if (gOperate.serialSwitch)
            {
                foreach (string s in currentPorts)
                {
                    if (s == serial.PortName)
                        return;
                }
                btnSeriesSwitch.IsChecked = false;
                cboPorts.Items.Remove(serial.PortName);
                cboPorts.SelectedIndex = 0;
                tbStatusInfo.Text = "serial invalid!";
                return;
            }

            // The list is rebuilt only when the item count differs from the system's count. One
            // port swapped for another keeps the count and goes unnoticed.
            if (cboPorts.Items.Count != currentPorts.Length)
            {
                cboPorts.Items.Clear();
                string strSelN = "";
                // Names come from the `mos` query results rather than from `GetPortNames`. Only
                // entries whose `Name` contains "(COM" are listed.
                ManagementObjectCollection dContainer = mos.Get();
                foreach (ManagementBaseObject dObject in dContainer)
                {
                    if (dObject.Properties["Name"].Value != null)
                    {
                        if (dObject.Properties["Name"].Value.ToString().Contains("(COM"))
                        {
                            string strSelPort = dObject.Properties["Name"].Value.ToString();

                            // For "USB Serial Device (COM3)", the substring starts after the last
                            // '(' and its length drops the closing ')', giving "COM3".
                            int FindIndex = strSelPort.LastIndexOf('(');
                            string ConNum = strSelPort.Substring(FindIndex + 1, strSelPort.Length - FindIndex - 2);
                            strSelN = ConNum;
                            cboPorts.Items.Add(strSelN);
                        }
                    }
                }

                cboPorts.SelectedIndex = 0;

                tbStatusInfo.Text = "serial has updated!";
            }



        }

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            string dateStr = "";
            DateTime imeNow = DateTime.Now;
            // Zero-pads month, day and time parts; a time of 9:05:03 is written as "09:05:03".
            dateStr = string.Format("{0}-{1}-{2} {3}:{4}:{5}", imeNow.Year, imeNow.Month.ToString("00"), imeNow.Day.ToString("00"), imeNow.Hour.ToString("00"), imeNow.Minute.ToString("00"), imeNow.Second.ToString("00"));
        }

        private void RecTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so each arming by `ReceiveData` yields a single tick.
            recTimer.Stop();

            // Only the under-128 case is drained here; `ReceiveData` already starts a thread when
            // 128 or more bytes are queued.
            if (gRecByteQueue.Count < 128)
            {
                Thread thread_comhandle = new Thread(RecDataHandler);
                thread_comhandle.Start();
            }
        }

        private void seriesInit()
        {
            // Each call adds the Tick handlers again, so this runs once. `recTimer` is configured
            // but not started here; `ReceiveData` starts it.
            autoDetectionTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            autoDetectionTimer.Tick += new EventHandler(AutoDetectionTimer_Tick);

            clockTimer.Interval = new TimeSpan(0, 0, 0, 1);
            clockTimer.Tick += new EventHandler(ClockTimer_Tick);

            recTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            recTimer.Tick += new EventHandler(RecTimer_Tick);

            autoDetectionTimer.Start();
            clockTimer.Start();

            tbStatusInfo.Text = "serial is ready!";
        }
        #endregion

        /// <summary>
        /// 导入卡片文件Xls格式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImportCardFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Data.DataTable dt = null;
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "Excel files(*.xls)|*.xls";
                string strFileName = "";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    strFileName = openFileDialog.FileName;
                    string oErrorString = string.Empty;
                    // `ReadExcel2` returns null and fills the error string on any read failure, so
                    // a non-empty string means `dt` cannot be used.
                    dt = ReadExcel2(strFileName, ref oErrorString);
                    if (oErrorString != string.Empty)
                    {
                        LogWrite.Add_log_unusual("xls文件读取结果出错，错误信息为：" + oErrorString);
                        System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("operateFail") + "\r\n" + oErrorString, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }
                else
                {
                    return;
                }

                // The first ten columns are renamed by position. A sheet narrower than ten columns
                // throws `IndexOutOfRangeException`, which the first catch below logs.
                int n = 0;
                dt.Columns[n++].ColumnName = "ID";
                dt.Columns[n++].ColumnName = "Unit";
                dt.Columns[n++].ColumnName = "Floor";
                dt.Columns[n++].ColumnName = "House";
                dt.Columns[n++].ColumnName = "PhysicalAddress";
                dt.Columns[n++].ColumnName = "UserName1";
                dt.Columns[n++].ColumnName = "UserName2";
                dt.Columns[n++].ColumnName = "LogicAddress";
                dt.Columns[n++].ColumnName = "CardNum";
                dt.Columns[n++].ColumnName = "UserPwd";

                // The first two sheet rows are dropped as header rows. Row 1 is removed before row
                // 0 so the index still points at the intended row.
                if (dt.Rows.Count >= 2)
                {
                    dt.Rows.Remove(dt.Rows[1]);
                    dt.Rows.Remove(dt.Rows[0]);
                }
                else
                {
                    LogWrite.Add_log_unusual("xls文件读取结果dt.Rows.Count<2导致出错");
                    System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // A row is removed when physical address, first name, card number and password are
                // all empty.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (dr["PhysicalAddress"].ToString() == string.Empty
                        && dr["UserName1"].ToString() == string.Empty
                        && dr["CardNum"].ToString() == string.Empty
                        && dr["UserPwd"].ToString() == string.Empty)
                    {
                        dt.Rows.Remove(dt.Rows[i]);
                        // `i` is stepped back after removal so the row that moved into this index
                        // is not skipped. For rows A, blank, B, B is tested at index 1 after the
                        // blank goes.
                        i--;
                        continue;
                    }

                    string exportListError = "";
                    if (!string.IsNullOrEmpty(exportListError))
                    {
                        System.Windows.MessageBox.Show(exportListError, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                if (dt == null)
                    return;
                ObservableCollection<UserInfo> importedUsers = new ObservableCollection<UserInfo>();
                // IDs are renumbered from 1 in sheet order; the file's own ID column is not used.
                int count = 1;
                foreach (DataRow s in dt.Rows)
                {
                    BitmapImage targetProductImage = new BitmapImage();
                    // `UserName2` is treated as an image path relative to the spreadsheet's
                    // folder, with forward slashes turned into backslashes.
                    if (!string.IsNullOrEmpty(s["UserName2"].ToString().Trim().Replace("/", "\\")))
                    {
                        // The folder is found by removing the file name from the full path:
                        // "D:\cards\list.xls" plus "img/a.png" gives "D:\cards\img\a.png". A
                        // missing image throws, and the general catch aborts the whole import.
                        string path = strFileName.Replace(openFileDialog.SafeFileName, "") + s["UserName2"].ToString().Trim().Replace("/", "\\");
                        using (MemoryStream memory = new MemoryStream(File.ReadAllBytes(path)))
                        {
                            targetProductImage = new BitmapImage();
                            targetProductImage.DecodePixelHeight = 100;
                            targetProductImage.BeginInit();
                            // `OnLoad` makes `EndInit` read the whole stream, so the bitmap stays
                            // valid after the `using` block disposes the memory stream. `Freeze`
                            // makes it read-only and usable across threads.
                            targetProductImage.CacheOption = BitmapCacheOption.OnLoad;
                            targetProductImage.StreamSource = memory;
                            targetProductImage.EndInit();
                            targetProductImage.Freeze();
                        }
                    }
                    importedUsers.Add(new PrivaLor.Model.UserInfo() { ID = (count++).ToString(), Unit = s["Unit"].ToString().Trim(), Floor = s["Floor"].ToString().Trim(), House = s["House"].ToString().Trim(), PhysicalAddress = s["PhysicalAddress"].ToString().Trim(), UserName1 = s["UserName1"].ToString().Trim(), UserName2 = s["UserName2"].ToString().Trim(), AvatarImage = targetProductImage, LogicAddress = s["LogicAddress"].ToString().Trim(), CardNumStr = s["CardNum"].ToString().Trim(), UserPwd = s["UserPwd"].ToString().Trim() });
                }

                int totalCount = importedUsers.Count;
                ObservableCollection<UserInfo> listImported = new ObservableCollection<UserInfo>();
                // Each row goes to the check service for the current connection type along with
                // `listImported`. Whatever is not in `listImported` afterwards is reported as not
                // imported.
                foreach (UserInfo item in importedUsers)
                {
                    if (mainVM.CurrentConnectTypeEnum == ConnectTypeEnum.USB)
                    {
                        new UserInfoCheckService().Check(item, listImported);
                    }
                    else
                    {
                        new IpDeviceUserInfoCheckService().Check(item, listImported);
                    }
                }
                string importSuccessTip = Lang.ReadResxBystrKey("ConfigUserListAlreadImported") + string.Format("{0}", listImported.Count);
                string importFailTip = Lang.ReadResxBystrKey("ConfigUserListAlreadNoImported") + string.Format("{0}", totalCount - listImported.Count);
                // The source is cleared before reassigning so the grid rebinds to the new
                // collection.
                cardDataGrid.ItemsSource = null;
                cardDataGrid.ItemsSource = listImported;
                // `cardFilePath` is read later by the network name download in
                // `btnDownCardFile_ClickAsync`.
                cardFilePath = strFileName;

                string msg = importSuccessTip + "\r\n" + importFailTip;
                System.Windows.MessageBox.Show(msg, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Exclamation);

            }
            catch (System.IndexOutOfRangeException ex)
            {
                LogWrite.Add_log_unusual("xls文件读取发生IndexOutOfRangeException异常，异常信息：" + ex.ToString());
                System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual("xls文件读取发生Exception异常，异常信息：" + ex.ToString());
                System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// 使用NPOI读取xls格式
        /// </summary>
        /// <param name="fileName">文件路径</param>
        public static DataTable ReadExcel2(string fileName, ref string errorString)
        {
            DataTable dt = null;
            try
            {

                // `FileShare.ReadWrite` lets the file be opened while another program has it open
                // for writing.
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {

                    // `HSSFWorkbook` parses the binary `.xls` format only, which matches the
                    // import dialog's filter.
                    IWorkbook hssfworkbook = new HSSFWorkbook(stream);
                    // The loop bound of 1 means only the first sheet is read.
                    for (int i = 0; i < 1; i++)
                    {
                        ISheet sheet = hssfworkbook.GetSheetAt(i);

                        //get rows
                        int rowCount = sheet.LastRowNum + 1;
                        // The column count is the widest row's `LastCellNum`, which NPOI gives as
                        // the last cell index plus one. Starting at 1 means an empty sheet still
                        // yields one column.
                        int cellCount = 1;
                        for (int j = 0; j < rowCount; j++)
                        {
                            IRow rowValue = sheet.GetRow(j);
                            cellCount = rowValue != null && rowValue.LastCellNum >= cellCount ? rowValue.LastCellNum : cellCount;
                        }

                        dt = new DataTable();
                        //get column
                        for (int k = 0; k < cellCount; k++)
                        {
                            dt.Columns.Add();
                        }
                        // Missing rows, where `GetRow` returns null, still add a row whose values
                        // are all null. These read back as empty strings, so the import's
                        // blank-row filter drops them.
                        for (int l = 0; l < sheet.LastRowNum + 1; l++)
                        {
                            IRow rowValue = sheet.GetRow(l);
                            String[] values = new string[cellCount];
                            for (int r = 0; rowValue != null && r < rowValue.LastCellNum; r++)
                            {
                                // Missing cells become "". Other cells use NPOI's text form of the
                                // cell value.
                                values[r] = rowValue.GetCell(r) == null ? "" : rowValue.GetCell(r).ToString();
                            }
                            dt.Rows.Add(values);

                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Only the exception message is passed back; the caller logs and shows it.
                errorString = ex.Message;

                return null;
            }
            return dt;
        }

        /// <summary>
        /// 导出卡片文件Xls格式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExportCardFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int rowLen = 0;
                int colLen = 0;
                int visRowLen = 0;
                int visColLen = 0;

                // A grid bound to anything other than this collection type gives null, which is
                // replaced with an empty list so only headers are exported.
                ObservableCollection<UserInfo> userInfoSource = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;
                System.Windows.Controls.DataGrid myDataGrid = cardDataGrid;

                if (userInfoSource == null)
                {
                    userInfoSource = new ObservableCollection<UserInfo>();

                }

                string tipMsg = Lang.ReadResxBystrKey("CartList_String14");
                if (userInfoSource == null)
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String36");
                    System.Windows.MessageBox.Show(msg, tipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                rowLen = userInfoSource.Count;
                // The column count comes from the grid, while the row values below are always the
                // ten fixed `UserInfo` fields.
                colLen = myDataGrid.Columns.Count;

                if (colLen <= 0 && !(visColLen > 0))
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String36");
                    System.Windows.MessageBox.Show(msg, tipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Exports with more than 65536 rows or more than 255 columns are refused with a
                // message rather than written.
                if (rowLen > 65536 || visRowLen > 65536)
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String37");
                    System.Windows.MessageBox.Show(msg, tipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (colLen > 255 || visColLen > 255)
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String37");
                    System.Windows.MessageBox.Show(msg, tipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                int j = 0;

                // A Windows Forms `ListView` is built only to carry headers and rows into
                // `ExportTableHelper`. Each grid column header becomes a list column 120 wide.
                System.Windows.Forms.ListView lstV = new System.Windows.Forms.ListView();
                foreach (DataGridColumn column in myDataGrid.Columns)
                {
                    j++;
                    lstV.Columns.Add(column.Header.ToString(), 120);
                }
                foreach (UserInfo SysCardInfoModel in userInfoSource)
                {
                    System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
                    item.SubItems.Clear();
                    // Sub-items follow the same ten-field order the import renames columns to,
                    // starting with ID.
                    item.SubItems[0].Text = SysCardInfoModel.ID.ToString();
                    item.SubItems.Add(SysCardInfoModel.Unit);
                    item.SubItems.Add(SysCardInfoModel.Floor);
                    item.SubItems.Add(SysCardInfoModel.House);
                    item.SubItems.Add(SysCardInfoModel.PhysicalAddress);
                    item.SubItems.Add(SysCardInfoModel.UserName1);
                    item.SubItems.Add(SysCardInfoModel.UserName2);
                    item.SubItems.Add(SysCardInfoModel.LogicAddress);
                    item.SubItems.Add(SysCardInfoModel.CardNumStr);
                    item.SubItems.Add(SysCardInfoModel.UserPwd);
                    lstV.Items.Add(item);
                }
                // One width per exported field, ten in all, handed to the export helper.
                List<int> colSize = new List<int>()
                {
                    20, 20, 20, 20,20,20,20,20,20,20
                };
                // The text block placed at the head of the file differs by connection type: three
                // resource lines for USB, six for network.
                if (mainVM.CurrentConnectTypeEnum == ConnectTypeEnum.USB)
                {
                    string exportListHead = Lang.ReadResxBystrKey("2024011705") + "\r\n";
                    exportListHead += Lang.ReadResxBystrKey("2024011702") + "\r\n";
                    exportListHead += Lang.ReadResxBystrKey("2024011706") + "\r\n";
                    string state = Util.ExportTableHelper.ExportListViewSave(lstV, colSize, exportListHead, "");
                    printExportCardFileResult(state);
                }
                else
                {
                    string exportListHead = Lang.ReadResxBystrKey("2024011701") + "\r\n";
                    exportListHead += Lang.ReadResxBystrKey("2024011702") + "\r\n";
                    exportListHead += Lang.ReadResxBystrKey("2024011703") + "\r\n";
                    exportListHead += Lang.ReadResxBystrKey("2024011704") + "\r\n";
                    exportListHead += Lang.ReadResxBystrKey("2024120301") + "\r\n";
                    exportListHead += Lang.ReadResxBystrKey("2024120302") + "\r\n";
                    string state = Util.ExportTableHelper.ExportListViewSave(lstV, colSize, exportListHead, "");
                    printExportCardFileResult(state);
                }
            }
            catch
            {

            }
        }

        private void printExportCardFileResult(string state)
        {
            string tipMsg = Lang.ReadResxBystrKey("CartList_String14");
            // Only the exact string "SUCCESSFULL" counts as success; any other state shows the
            // failure message.
            if (state == "SUCCESSFULL")
            {
                string msg = Lang.ReadResxBystrKey("EquipHitchManage_String12");
                System.Windows.MessageBox.Show(msg, tipMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                string msg = Lang.ReadResxBystrKey("operateFail");
                System.Windows.MessageBox.Show(msg, tipMsg, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// 下发文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void btnDownCardFile_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (mainVM.CurrentConnectTypeEnum == ConnectTypeEnum.USB)
            {
                ObservableCollection<UserInfo> list = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;

                string msg = Lang.ReadResxBystrKey("UsernameAreYouSureDownloader");
                string tip = Lang.ReadResxBystrKey("menuVerifytPassword");
                MessageBoxResult result = System.Windows.MessageBox.Show(msg, tip, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {

                    // USB download needs a chosen port name. `setSerialPort` returns a code that
                    // `checkSeriportIsCanOperate` turns into a message or a go-ahead.
                    var comIndString = cboPorts.Text;
                    if (string.IsNullOrEmpty(comIndString))
                    {
                        var msg1 = Lang.ReadResxBystrKey("UserListComNoExist");
                        var tip1 = Lang.ReadResxBystrKey("CartList_String14");
                        System.Windows.MessageBox.Show(f, msg1, tip1, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    var server = new Dravevio.Tool.Protocol.SerialOperate();
                    var result1 = server.setSerialPort(cboPorts.Text);
                    if (!checkSeriportIsCanOperate(result1))
                    {
                        return;
                    }
                    SysDowLoad down = new SysDowLoad(list, 255);
                    // The static `ComUserdInConfig` is set to "use" before `runAsync` starts the
                    // serial transfer of the whole grid list.
                    Dravevio.Tool.Protocol.ConfigUserList.ComUserdInConfig = "use";
                    await down.runAsync();
                }
            }
            else
            {
                // For network mode the wire and device check runs before the confirmation dialog,
                // so no question is asked without a connection.
                if (!CheckWireAndDeviceConnet())
                {
                    return;
                }
                ObservableCollection<UserInfo> list = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;
                string msg = Lang.ReadResxBystrKey("UsernameAreYouSureDownloader");
                string tip = Lang.ReadResxBystrKey("menuVerifytPassword");
                MessageBoxResult result = System.Windows.MessageBox.Show(msg, tip, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {

                    DEV_INFO device = udpCurrentDevice;

                    List<RegisterCardParams> listCard = new List<RegisterCardParams>();
                    foreach (UserInfo item in list)
                    {
                        if (!string.IsNullOrEmpty(item.CardNumStr))
                        {
                            // Each entry in `CardNumList` becomes one card record of type 1.
                            // `Int64.Parse` throws `FormatException` on a non-numeric entry, and
                            // this method has no catch for it.
                            foreach (string cardNum in item.CardNumList)
                            {
                                long cardnum = Int64.Parse(cardNum);
                                listCard.Add(new RegisterCardParams() { Cardnum = cardnum, Cardtype = 1 });
                            }
                        }
                    }
                    // Cards are sent first. Names are sent only if the card transfer succeeded and
                    // the device's software string starts with "VIIP-PE7T_", and they use the last
                    // imported file path.
                    DowMulCardLoadByNet down = new DowMulCardLoadByNet(listCard, device, 1);
                    var result_DownCard = await down.RunAsync();
                    if (result_DownCard)
                    {
                        if (device.Software.StartsWith("VIIP-PE7T_"))
                        {
                            DowMulNameLoadByNet downName = new DowMulNameLoadByNet(list.ToList(), device, cardFilePath);
                            var result_DownName = await downName.RunAsync();
                            if (result_DownName)
                            {
                                //下载成功
                                var msg123 = Lang.ReadResxBystrKey("msgDownloadSuccessful");
                                var tip123 = Lang.ReadResxBystrKey("CartList_String14");
                                System.Windows.MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.None);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(downName.ErrorMsg))
                                {
                                    var msg123 = downName.ErrorMsg;
                                    var tip123 = Lang.ReadResxBystrKey("CartList_String14");
                                    System.Windows.MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                            }
                        }
                        else
                        {
                            var msg123 = Lang.ReadResxBystrKey("msgDownloadSuccessful");
                            var tip123 = Lang.ReadResxBystrKey("CartList_String14");
                            System.Windows.MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.None);
                        }
                    }
                    else
                    {
                        // A failed card transfer shows a message only when `ErrorMsg` is set;
                        // otherwise the failure passes silently.
                        if (!string.IsNullOrEmpty(down.ErrorMsg))
                        {
                            var msg123 = down.ErrorMsg;
                            var tip123 = Lang.ReadResxBystrKey("CartList_String14");
                            System.Windows.MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
            }
        }

        private bool checkSeriportIsCanOperate(int result)
        {
            var tip1 = Lang.ReadResxBystrKey("UserListErrorMessage");
            // Results of -1 and 0 show the "ComSetFail" message, -2 "ComAlreadyUsed", and -3
            // "ComSetDeviceNoConnect". Any other value, such as 1, counts as a usable port.
            if (result == -1 || result == 0)
            {
                var msg1 = Lang.ReadResxBystrKey("ComSetFail");
                System.Windows.MessageBox.Show(f, msg1, tip1, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            else if (result == -2)
            {
                var msg1 = Lang.ReadResxBystrKey("ComAlreadyUsed");
                System.Windows.MessageBox.Show(f, msg1, tip1, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            else if (result == -3)
            {
                var msg1 = Lang.ReadResxBystrKey("ComSetDeviceNoConnect");
                System.Windows.MessageBox.Show(f, msg1, tip1, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
    }
}
