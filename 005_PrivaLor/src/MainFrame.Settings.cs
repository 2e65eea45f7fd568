/*
 * Handles the settings area of the main window: reading the button address table from a device,
 * switching between wired and USB connection, and sending device settings such as mode, unlock
 * time, volumes and intercom switch. Over the network, these handlers send text commands through
 * do_custom_cmdAsync or do_custom_cmd to the device held in udpCurrentDevice or cboDestIP.Tag.
 * Over USB, they work through SerialOperate and the SysUpButtonLoad loader. Most selection
 * handlers act only on a real user change and after a yes/no confirmation. The buttonGrid and
 * cardDataGrid collections are shared state: they are created on demand and cleared when the
 * connection type changes.
 */
using PrivaLor;
using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool.Protocol;
using PrivaLor.ComEnum;
using PrivaLor.Model;
using PrivaLor.Service;
using PrivaLor.Util;
using PrivaLor.ViewModel;
using ManagerCenter.Cls;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace PrivaLor
{
    /// <summary>
    /// MainFrame.xaml 的交互逻辑
    /// </summary>
    public partial class MainFrame : Window
    {
        /// <summary>
        /// Reads the device's button address table into buttonGrid. Over USB the work is handed to
        /// SysUpButtonLoad. Otherwise addresses 1 to 36 are queried one by one over the network,
        /// with a progress dialog, and each reply is parsed into ButtonInfo rows.
        /// </summary>
        public async void btnUpButtonFile_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (mainVM.CurrentConnectTypeEnum ==ConnectTypeEnum.USB)
            {//读按键文件
                // The grid may not have a collection yet, so one is created and bound. Later code
                // can then rely on list being non-null.
                ObservableCollection<ButtonInfo> list = buttonGrid.ItemsSource as ObservableCollection<ButtonInfo>;
                if (list == null)
                {
                    list = new ObservableCollection<ButtonInfo>();
                    buttonGrid.ItemsSource = list;
                }
                //其他人使用时，提示“其他人正在操作……”
                if (!ConfigUserList.ComUserdInConfig.Equals("use"))
                {
                    string msgTitle = Lang.ReadResxBystrKey("UserListErrorMessage");
                    //USB
                    if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
                    {
                        string nameCom = cboPorts.Text;//串口名称
                                                       //是否需要重新扫描？
                        if (string.IsNullOrEmpty(nameCom))
                        {
                            string msg = Lang.ReadResxBystrKey("UserListComNoExist");
                            System.Windows.MessageBox.Show(f, msg, msgTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        else
                        {//检测设备是否存在
                            SerialOperate serialOperate = new SerialOperate();
                            // setSerialPort returns a status code, and checkSeriportIsCanOperate
                            // decides from it whether the port can be used. If it can't, the
                            // handler returns without loading.
                            int result1 = serialOperate.setSerialPort(cboPorts.Text);
                            if (!checkSeriportIsCanOperate(result1)) //检测串口设备状态是否条件进行操作函数
                            {
                                return;
                            }
                            else
                            {
                                String comName = SerialOperate.getStr_Com();
                            }
                        }
                    }
                    // If the grid already holds rows, the user must confirm before they are
                    // cleared and reloaded. Answering anything but Yes leaves the list and the
                    // "use" flag unchanged.
                    if (list.Count() > 0)
                    {
                        string msg = Lang.ReadResxBystrKey("UserListReadEmptyList");
                        MessageBoxResult result = System.Windows.MessageBox.Show(msg, msgTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                        {
                            list = SysUpButtonLoad.clearTable(list);
                            SysUpButtonLoad run = new SysUpButtonLoad(list, 255);
                            //设置使用权限
                            ConfigUserList.ComUserdInConfig = "use";
                            await run.runAsync();
                        }
                    }
                    else
                    {
                        //多人访问限制
                        SysUpButtonLoad run = new SysUpButtonLoad(list, 255);
                        ConfigUserList.ComUserdInConfig = "use";
                        await run.runAsync();
                    }
                }
            }
            else
            {
                try
                {
                    // The connection is checked once before the grid is cleared. It is checked
                    // again before each command, so losing the link part way stops the loop and
                    // leaves the rows read so far in place.
                    if (!CheckWireAndDeviceConnet()) return;
                    ObservableCollection<ButtonInfo> list = buttonGrid.ItemsSource as ObservableCollection<ButtonInfo>;
                    if (list == null)
                    {
                        list = new ObservableCollection<ButtonInfo>();
                        buttonGrid.ItemsSource = list;
                    }
                    // The list is emptied up front because rows are appended as each address
                    // answers, so old rows would otherwise mix with the new ones.
                    list.Clear();


                    int cnt = 36;
                    
                    //添加进度条
                    var dialog = new ProgressMonitor(f, Lang.ReadResxBystrKey("msgUpLoadingKeyConfig"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled")+ "0/{0}", cnt), 0, cnt);
                    dialog.setMillisToDecideToPopup(0);
                    dialog.setProgress(0);
                    dialog.Show();

                    // The try/finally makes sure every early return inside the loop (lost link,
                    // empty reply, parse error, cancel) still closes the progress dialog, unless
                    // it was cancelled.
                    try
                    {
                        int index = 0;
                        for (int i = 1; i <= cnt; i++)
                        {
                            string cmd = string.Empty;
                            // The address is padded by device type. For i = 5 a Phone gets
                            // "ReadButton Addr(xx):05"; any other type gets "ReadButton
                            // Addr(xxx):005".
                            if (udpCurrentDevice.Equip.EType == ManagerCenter.Cls.Equipment.Equipment_Type.Phone)
                            {
                                cmd = "ReadButton Addr(xx):" + i.ToString("D2");
                            }
                            else
                            {
                                cmd = "ReadButton Addr(xxx):" + i.ToString("D3");
                            }
                            if (!CheckWireAndDeviceConnet()) return;
                            // This overload takes a predicate and returns the reply text. Only a
                            // reply that starts with the command just sent is accepted, so an
                            // answer to an earlier address is not taken for this one.
                            string resultSend = await do_custom_cmdAsync(udpCurrentDevice, port, cmd, arg => arg.StartsWith(cmd));
                            //出错停止
                            if (string.IsNullOrEmpty(resultSend))
                            {
                                string str = string.Format(Lang.ReadResxBystrKey("57"), cmd);
                                toolStripStatusLabel2.Content = str;
                                System.Windows.MessageBox.Show(str);
                                return;
                            }
                            else
                            {
                                string str = string.Format(Lang.ReadResxBystrKey("75"), cmd);
                                toolStripStatusLabel2.Content = str;
                                // A reply without a line break adds no rows for this address, but
                                // progress still advances.
                                if (resultSend.Contains("\r\n"))
                                {
                                    //解析数据
                                    int x = resultSend.IndexOf("\r\n");
                                    str = resultSend.Substring(0, x);
                                    string json = resultSend.Substring(x + 2);
                                    ButtonAddrInfo result = null;
                                    try
                                    {
                                        List<string> resultStrings = new List<string>();
                                        // Splitting on both '\r' and '\n' with RemoveEmptyEntries
                                        // means CR LF pairs and blank lines produce no empty
                                        // items.
                                        var strs = json.Split(new char[] { '\r','\n' },StringSplitOptions.RemoveEmptyEntries);
                                        foreach (string s in strs)
                                        {
                                            if (string.IsNullOrEmpty(s)) continue;
                                            result = JsonConvert.DeserializeObject<ButtonAddrInfo>(s);
                                            if (!string.IsNullOrEmpty(result.ButtonAddr))
                                            {
                                                // ButtonAddr is a dash-separated address. A Phone
                                                // expects three parts: "2-5-101" gives ID 2, Build
                                                // 5, Room 101. Other types expect two parts: "2-101"
                                                // gives ID 2, Room 101.
                                                string[] arr = result.ButtonAddr.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                                ButtonInfo buttonInfo = new ButtonInfo();
                                                if (udpCurrentDevice.Equip.EType == ManagerCenter.Cls.Equipment.Equipment_Type.Phone)
                                                {
                                                    buttonInfo.ID = arr[0];
                                                    buttonInfo.Build = arr[1];
                                                    buttonInfo.Room = arr[2];
                                                }
                                                else
                                                {
                                                    buttonInfo.ID = arr[0];
                                                    buttonInfo.Room = arr[1];
                                                }
                                                list.Add(buttonInfo);
                                            }
                                        }
                                    }
                                    catch (Exception ex) {
                                        MessageBox.Show(ex.Message);
                                        return;
                                    }
                                    result = null;
                                }
                            }

                            // index runs one behind i, so after the 36th address the note reads
                            // "36/36" and the progress bar is full.
                            string note = string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled")+ "{0}/{1}", index + 1, cnt);
                            dialog.setNote(note);
                            dialog.setProgress(index + 1);
                            // Cancelling returns straight away. The success message below is then
                            // not shown, and the finally block leaves the cancelled dialog to
                            // itself.
                            if (dialog.isCanceled())
                            {
                                return;
                            }
                            index++;
                        }
                    }
                    finally
                    {
                        if (!dialog.isCanceled())
                        {
                            dialog.Close();
                        }
                    }

                    String msgReadSuccess = Lang.ReadResxBystrKey("msgReadSuccess");
                    toolStripStatusLabel2.Content = msgReadSuccess;
                    MessageBox.Show(msgReadSuccess);
                }
                catch (Exception ia)
                {
                    LogWrite.Add_log_unusual(ia.Message + ia.ToString());
                }
            }
        }

        /// <summary>
        /// Switches the window between wired and USB mode. It stores the choice in mainVM, shows
        /// the matching panel, and clears the device and grid data that came from the previous
        /// connection.
        /// </summary>
        private void cboConnectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            mainVM.CurrentConnectTypeEnum = (ConnectTypeEnum)cbo.SelectedValue;
            // OtherName defaults to "Network" and is changed to "USB" in the USB branch. The
            // visibility helpers below read it to decide which main page buttons to show.
            deviceViewModel.OtherName = "Network";
            if (mainVM.CurrentConnectTypeEnum == ConnectTypeEnum.Wire)
            {
                gridWire.Visibility = System.Windows.Visibility.Visible;
                gridUSB.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                //WIRE
                Dev_List.Clear();

                //USB
                gridWire.Visibility = System.Windows.Visibility.Hidden;
                gridUSB.Visibility = System.Windows.Visibility.Visible;
                cboPorts.SelectedIndex = -1;//下拉项目
                deviceViewModel.Mac = "";
                deviceViewModel.Name = "";
                deviceViewModel.ApplicationId = "";
                deviceViewModel.IP = "";
                deviceViewModel.Hardware = "";
                deviceViewModel.Software = "";
                deviceViewModel.Mcu = "";
                if (deviceViewModel.Equip != null)
                {
                    deviceViewModel.Equip.Build = -1;
                    deviceViewModel.Equip.Unit = -1;
                }
                deviceViewModel.DeviceBUTypeStr = "";
                deviceViewModel.BuildUnit = null;
                deviceViewModel.Num = null;
                deviceViewModel.No5 = null;
                deviceViewModel.OtherName = "USB";
            }
            //设置主页面按钮是否可见
            PrivaLor.Service.MainViewVisibitily.IsVisibitily(deviceViewModel);
            PrivaLor.Service.MainViewVisibitily.IsVisibitily(deviceViewModel.OtherName,mainVM);

            // The card and button grids are emptied in both modes, creating their collections
            // first if they are unbound, so neither grid keeps rows read over the other
            // connection.
            ObservableCollection<UserInfo> items = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;
            if (items == null)
            {
                items = new ObservableCollection<UserInfo>();
                cardDataGrid.ItemsSource = items;
            }
            items.Clear();

            ObservableCollection<ButtonInfo> items1 = buttonGrid.ItemsSource as ObservableCollection<ButtonInfo>;
            if (items1 == null)
            {
                items1 = new ObservableCollection<ButtonInfo>();
                buttonGrid.ItemsSource = items1;
            }
            items1.Clear();
        }


        //设备编号变更事件
        private void cboEquipNum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        //设备编号变更事件
        private void cboEquipHouseNum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        //设备楼栋变更事件
        private void cboEquipBuildNum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }



        /// <summary>
        /// 写设备类型-（发送自定义指令：Mode）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboWriteDeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //选项发生变化
            if (e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                // The build, house and relay combo lists are rebuilt for the new type before
                // anything is written to the device.
                cboWriteDeviceTypeSelectionChanged();


                //只有VIIP-RELAY（继电器）类型才设置BuildUnit值
                if (txtName.Text.Trim() == "VIIP-RELAY")
                {
                    // For a relay, nothing is written when the chosen type already matches
                    // BuildUnit: type "2" with BuildUnit 0, or type "1" with a nonzero BuildUnit.
                    // The unit and number write runs only when they differ.
                    if (cboWriteDeviceType.SelectedValue?.ToString() == "2" && deviceViewModel.BuildUnit == 0) return;
                    if (cboWriteDeviceType.SelectedValue?.ToString() == "1" && deviceViewModel.BuildUnit != 0) return;
                    btnWriteUnitDeviceNum_Version_Click(deviceViewModel);
                }
                else
                {
                    // DeviceNumberStr is read as "build-number". "7" (one part) or "0-7" (build 0)
                    // sends the Mode command only when type "1" is chosen. "3-7" sends it only
                    // when type "2" is chosen. The first part must be numeric or int.Parse throws.
                    var codeB = deviceViewModel.DeviceNumberStr.Split('-');
                    if (codeB.Length == 1 || int.Parse(codeB[0]) == 0)
                    {
                        if (cboWriteDeviceType.SelectedValue?.ToString() == "1")
                        {
                            if (!CheckWireAndDeviceConnet()) return;
                            // The value is parsed and appended after the prompt text, giving for
                            // example "Mode(x :1=OS/2=GS):1".
                            string cmd = string.Format("{0}{1}", "Mode(x :1=OS/2=GS):", int.Parse(cboWriteDeviceType.SelectedValue?.ToString()));
                            var cmdResult = do_custom_cmdAsync(udpCurrentDevice, port, cmd);
                        }
                    }
                    else
                    {
                        if (cboWriteDeviceType.SelectedValue?.ToString() == "2")
                        {
                            if (!CheckWireAndDeviceConnet()) return;
                            string cmd = string.Format("{0}{1}", "Mode(x :1=OS/2=GS):", int.Parse(cboWriteDeviceType.SelectedValue?.ToString()));
                            var cmdResult = do_custom_cmdAsync(udpCurrentDevice, port, cmd);
                        }
                    }
                }
            }
        }



        private async void cboWriteDeviceType_DropDownClosed(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// Refills the build, house and related-relay combo boxes to the ranges allowed by the
        /// device model in txtName and the selected type. Where possible it reselects the device's
        /// current values.
        /// </summary>
        private void cboWriteDeviceTypeSelectionChanged()
        {
            if (txtName.Text.Trim() == "VIIP-RELAY" || txtName.Text.Trim() == "VIIP-PE" || txtName.Text.Trim()=="VIIP-PE7T")
            {
                // Type "1" offers builds 1 to 999, houses 1 to 16 and relays 0 to 16. A stored
                // BuildUnit of 0 is shown as build 1, since 0 is not in the list.
                if (cboWriteDeviceType.SelectedValue?.ToString() == "1")
                {
                    List<KeyValuePair<int, string>> typeList = new List<KeyValuePair<int, string>>();
                    for (int i = 1; i <= 999; i++)
                    {
                        typeList.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                    cboEquipBuildNum.ItemsSource = typeList;
                    cboEquipBuildNum.SelectedValue = ((cboDestIP.Tag as DEV_INFO).BuildUnit == 0 ? 1 : (cboDestIP.Tag as DEV_INFO).BuildUnit);

                    typeList = new List<KeyValuePair<int, string>>();
                    for (int i = 1; i <= 16; i++)
                    {
                        typeList.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                    cboEquipHouseNum.ItemsSource = typeList;
                    int i1 = deviceViewModel.Equip.Num;
                    cboEquipHouseNum.SelectedValue = i1.ToString();

                    typeList = new List<KeyValuePair<int, string>>();
                    
                    // Entry 0 is shown as "null" so a relay link can be left unset. Both relay
                    // combo boxes are bound to the same list instance.
                    for (int i = 0; i <= 16; i++)
                    {
                        if (i == 0)
                        {
                            typeList.Add(new KeyValuePair<int, string>(i, "null"));
                        }
                        else
                            typeList.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                    RelatedRelay1ComboBox.ItemsSource = typeList;
                    RelatedRelay2ComboBox.ItemsSource = typeList;
                }
                // 代表门口机
                // 门口机只有一个单元号设置
                if (cboWriteDeviceType.SelectedValue?.ToString() == "2")
                {
                    List<KeyValuePair<int, string>> typeList = new List<KeyValuePair<int, string>>();
                    typeList.Add(new KeyValuePair<int, string>(0, "0"));
                    cboEquipBuildNum.ItemsSource = typeList;
                    // The list was just given one entry, so this always selects its value "0".
                    cboEquipBuildNum.SelectedValue = typeList.Count == 0 ? "-1" : typeList[0].Value;

                    typeList = new List<KeyValuePair<int, string>>();
                    for (int i = 1; i <= 32; i++)
                    {
                        typeList.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                    cboEquipHouseNum.ItemsSource = typeList;
                    int i1 = deviceViewModel.Equip.Num;
                    cboEquipHouseNum.SelectedValue = i1.ToString();

                    typeList = new List<KeyValuePair<int, string>>();

                    for (int i = 0; i <= 32; i++)
                    {
                        if (i == 0)
                        {
                            typeList.Add(new KeyValuePair<int, string>(i, "null"));
                        }
                        else
                            typeList.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                    RelatedRelay1ComboBox.ItemsSource = typeList;
                    RelatedRelay2ComboBox.ItemsSource = typeList;
                }
            }

            // These two models are matched by substring rather than exact name. This check runs
            // after the block above and, for them, replaces only the house list with 1 to 200.
            if (txtName.Text.Trim().Contains("VI2F-PIT7WF") || txtName.Text.Trim().Contains("VI2F-PIT5WF"))
            {
                List<KeyValuePair<int, string>> typeList = new List<KeyValuePair<int, string>>();
                for (int i = 1; i <= 200; i++)
                {
                    typeList.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }
                cboEquipHouseNum.ItemsSource = typeList;
                cboEquipHouseNum.SelectedValue = deviceViewModel.Equip.Num.ToString();
            }
        }
        private void cboEquipBuildType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cboEquipNumType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// On a USB device number choice, checks the serial port, asks that device for its settings
        /// frame, and marks the unlock setting radio button that matches the answer.
        /// </summary>
        private void cboDeviceNum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb == null) return;
            if (cb.SelectedIndex == -1) return;
            //检测串口设备状态是否条件进行操作函数
            string nameCom = cboPorts.Text;//串口名称
                                           //是否需要重新扫描？
            if (string.IsNullOrEmpty(nameCom))
            {
                MessageBox.Show(f, Lang.ReadResxBystrKey("UserListComNoExist"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            SerialOperate serialOperate = new SerialOperate();
            int result = serialOperate.setSerialPort(cboPorts.Text);
            if (!checkSeriportIsCanOperate(result)) //检测串口设备状态是否条件进行操作函数
            {
                return;
            }
            // The selected item's content is parsed as a byte and stored as the third destination
            // address byte. A value above 255 or non-numeric text throws.
            string deviceNumber = ((GroupItem)(cb.SelectedItem)).Content.ToString();
            WelnonorCMD.DestAdd[2] = byte.Parse(deviceNumber);
            byte[] data = { 0x01, 0x00, 0x2B, 0x01 };//发送一副本机地址
            // The frame is sent to WelnonorCMD.DestAdd with the data bytes above. The reply is
            // then collected below by polling for key 209 with the value 500.
            SerialOperate.sendMsg((byte)81, WelnonorCMD.DestAdd, data, (ushort)136);


            //监听返回结果
            CodeStruct result1 = AssignProtocol_M.getKeyValue((byte)209, 500, new TimeSpanHelper().GetTimeSpanReturnInt64());
            // No matching reply means nothing on screen changes.
            if (result1 == null)
            {
                return;
            }
            PrivaLor.Service.MainViewVisibitily.IsVisibitily("USB", mainVM);
            // 0成员;1内线;2围墙机
            int init = result1.Data[15];
            switch (init)
            {
                case 0:
                    {
                        // The Checked handler is detached while IsChecked is set, so showing the
                        // value read from the device does not run
                        // UnlockSetting_RadioButton_Checked as if the user had clicked it.
                        UnlockSetting1.Checked -= UnlockSetting_RadioButton_Checked;
                        UnlockSetting1.IsChecked = true;
                        UnlockSetting1.Checked += UnlockSetting_RadioButton_Checked;
                        break;
                    }
                case 1:
                    {
                        UnlockSetting2.Checked -= UnlockSetting_RadioButton_Checked;
                        UnlockSetting2.IsChecked = true;
                        UnlockSetting2.Checked += UnlockSetting_RadioButton_Checked;
                        break;
                    }
                case 2:
                    {
                        UnlockSetting3.Checked -= UnlockSetting_RadioButton_Checked;
                        UnlockSetting3.IsChecked = true;
                        UnlockSetting3.Checked += UnlockSetting_RadioButton_Checked;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Sends the unlock time, call volume and ringback volume from MainModel to the network
        /// device. A setting is sent only if it has a value and the device's custom_cmd_list offers
        /// that prompt.
        /// </summary>
        private async void btnSaveAllConfig_ClickAsync(object sender, RoutedEventArgs e)
        {
            MainFrame frm = this;
            bool result1 = false;
            bool result2 = false;
            bool result3 = false;
            if (!frm.MainModel.UnlockTime.HasValue)
            {
            }
            else
            {
                int type = (int)frm.MainModel.UnlockTime.Value;
                string cmd = string.Empty;
                // The prompt must appear in the device's command list. For UnlockTime 5 the
                // command sent is "Unlock2 timer(01-30s):5".
                if (custom_cmd_list!= null && custom_cmd_list.Contains("Unlock2 timer(01-30s):"))
                {
                    cmd = "Unlock2 timer(01-30s):" + type.ToString();
                    // A lost connection before any of the three commands ends the handler with no
                    // success message.
                    if (!CheckWireAndDeviceConnet()) return;
                    var result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);
                    // A failed send is reported straight away. The method still goes on to the
                    // next setting.
                    if (!result)
                    {
                        showSendCustomCommanResult(cmd, result);
                    }
                    result1 = result;
                }
            }
            if (!frm.MainModel.CallVolume.HasValue)
            {
            }
            else
            {
                int time = (int)frm.MainModel.CallVolume.Value;
                string cmd = string.Empty;
                if (custom_cmd_list != null && custom_cmd_list.Contains("Call volume(0~2):"))
                {
                    cmd = "Call volume(0~2):" + time.ToString();
                    if (!CheckWireAndDeviceConnet()) return;
                    var result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);
                    if (!result)
                    {
                        showSendCustomCommanResult(cmd, result);
                    }
                    result2 = result;
                }
            }
            if (!frm.MainModel.RingingVolume.HasValue)
            {
            }
            else
            {
                int time = (int)frm.MainModel.RingingVolume.Value;
                string cmd = string.Empty;
                if (custom_cmd_list != null && custom_cmd_list.Contains("Ringback volume(0~2):"))
                {
                    cmd = "Ringback volume(0~2):" + time.ToString();
                    if (!CheckWireAndDeviceConnet()) return;
                    var result = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);
                    if (!result)
                    {
                        showSendCustomCommanResult(cmd, result);
                    }
                    result3 = result;
                }
            }


            // Success is shown only when all three commands were sent and accepted. If any setting
            // had no value or no matching prompt, its flag stays false and no message appears,
            // even if the others worked.
            if (result1 & result2 & result3)
            {
                string msg = Lang.ReadResxBystrKey("msgSaveSuccess");
                System.Windows.MessageBox.Show(msg);
            }
        }
        private void cboPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cboDeviceNum_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Saves the chosen language as its integer value to the language file, applies it, and
        /// then asks the host to exit so the change takes effect after a restart.
        /// </summary>
        private async void cboLanguageType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            if (cbo == null) return;
            if (cbo.SelectedIndex == -1) return;
            LanguageTypeEnum type = (LanguageTypeEnum)cbo.SelectedValue;
            LogWrite.Add_log_common("保存语言参数" + ((int)type).ToString());
            File.WriteAllText(Header.FileLanguagePath, ((int)type).ToString());
            new LanguageHelper().SetLanguage(type);
            // The short delay comes before the restart message, which is read from the resources
            // only after SetLanguage has run.
            await Task.Delay(500);
            string msgTitle = Lang.ReadResxBystrKey( "menuMessageTitle");
            string msg = Lang.ReadResxBystrKey("messageLanguageChangesRestartSoftware");
            var rt = System.Windows.MessageBox.Show(msg, msgTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            // ExitEvent is invoked only if something subscribed to it, and its bool result is not
            // used.
            if (ExitEvent != null)
            {
                ExitEvent();
            }
        }
        /// <summary>
        /// Raised after a language change. The subscriber is expected to close the application.
        /// </summary>
        public event Func<bool> ExitEvent;

        private void btnTestConfig_Click(object sender, RoutedEventArgs e)
        {
            // Sends a fixed lock time of 100 to the device stored in cboDestIP.Tag.
            var b = cboDestIP.Tag as DEV_INFO;
            do_custom_cmd(b, port, "Lock1Time(1~600s):100");
        }

        private void DoorToDoor_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Each check change is confirmed first. Answering No sends nothing.
            MessageBoxResult result = System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            var d = cboDestIP.Tag as DEV_INFO;
            // A ticked box maps to 1 and a cleared box to 0. The command goes out only when the
            // device's cached Intercom value is known and differs. That value is updated first, so
            // a repeat event with the same state sends nothing.
            int tag = DoorToDoorCheckBox.IsChecked.Value ? 1 : 0;
            if (d.Intercom == null || d.Intercom == tag.ToString()) return;
            d.Intercom = tag.ToString();
            do_custom_cmd(d, port, string.Format("Intercom Switch(0/1):{0}", tag));
        }


        private void cboUnlockTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //选项发生变化
            if (e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                // "-1" marks an empty choice, and nothing is sent for it. Any other value is
                // appended after the prompt, for example "Unlock2 timer(01-30s):10".
                if (cboUnlockTime.SelectedValue?.ToString() != "-1")
                {
                    var b = cboDestIP.Tag as DEV_INFO;
                    do_custom_cmd(b, port, "Unlock2 timer(01-30s):" + this.cboUnlockTime.SelectedValue?.ToString());
                }
            }
        }

        private void cboCallVolume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //选项发生变化
            if (e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                // Same flow as the unlock time: "-1" sends nothing, and 2 becomes "Call
                // volume(0~2):2".
                if (cboCallVolume.SelectedValue?.ToString() != "-1")
                {
                    var b = cboDestIP.Tag as DEV_INFO;
                    var callvol = cboCallVolume.SelectedValue?.ToString();
                    do_custom_cmd(b, port, "Call volume(0~2):" + callvol);
                }
            }
        }
        private void cboRingingVolume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //选项发生变化
            if (e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                if (cboRingingVolume.SelectedValue?.ToString() != "-1")
                {
                    var b = cboDestIP.Tag as DEV_INFO;
                    // The value is trimmed before being appended, so 1 becomes "Ringback
                    // volume(0~2):1" with no stray spaces.
                    var ringvol = cboRingingVolume.SelectedValue?.ToString()?.Trim();
                    do_custom_cmd(b, port, "Ringback volume(0~2):" + ringvol);
                }
            }
        }
    }
}
