/*
 * Keeps the device settings panel in step with the selected device and runs reboot, factory reset
 * and firmware upgrade for it. Selecting a grid row copies the device into udpCurrentDevice,
 * CurrentDevice and deviceViewModel, and the buttons below then act on those fields. A firmware
 * upgrade goes through SoftUpdate, which picks one of three routes from the device's OtherName and
 * software string: an in-process MainWindow dialog for each device, a SIP service call, or an
 * external upgrade process. The external process is given a binary-serialized device list and
 * command-line arguments, and it reports success through its output lines. realUpdateList is
 * shared between SoftUpdate and the output handler, which uses it to split devices into successes
 * and failures.
 */
using PrivaLor.Common;
using PrivaLor.ComEnum;
using PrivaLor.Data;
using PrivaLor.Model;
using PrivaLor.Properties;
using PrivaLor.Service;
using PrivaLor.Service.Relay;
using PrivaLor.Update;
using PrivaLor.ViewModel;
using LightningUpgrade;
using ManagerCenter.Cls;
using ManagerCenter.Data;
using Microsoft.Win32;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Runtime.Serialization.Formatters.Binary;
using VS802_Update.Cls;
using ManagerCenter.Confige;
using System.Diagnostics;
using Equipment = ManagerCenter.Cls.Equipment;


namespace PrivaLor
{
    public partial class MainFrame
    {

        #region 窗口加载
        #endregion

        #region 是否选择及选中设备触发的方法 data grid
        /// <summary>
        /// is select device data grid,update four elememts for settings,when selected device data changed 
        /// </summary>        
        private void deviceGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Clears the camera text and both grids before checking the new selection, so a
            // deselected or null row still leaves them empty.
            CustomIPCameraControl.ClearTextBlock();
            buttonGrid.ItemsSource = null;
            cardDataGrid.ItemsSource = null;
            DataGrid senderdatagrid = sender as DataGrid;

            // A null item (nothing selected, or a row that is not a DEV_INFO) stops here, after
            // the grids were already cleared.
            DEV_INFO dataitem = senderdatagrid.SelectedItem as DEV_INFO;
            if (dataitem == null)
                return;

            // Only an exact OtherName match gets the longer "cards and namelist" header. Only the
            // two checked language values change the header; any other language keeps its current
            // header text.
            if (dataitem.OtherName == "VIIP-PE7T")
            {
                //若该设备类型为这个，修改tab文字
                if ((int)cboLanguage.SelectedValue == (int)LanEnum.Chinese)
                {
                    this.CarAndNameConfigTabItem.Header = "Cards and namelist configuration";
                }
                else if ((int)cboLanguage.SelectedValue == (int)LanEnum.Italy)
                {
                    this.CarAndNameConfigTabItem.Header = "Configurazione carte e lista nomi";
                }
            }
            else
            {
                if ((int)cboLanguage.SelectedValue == (int)LanEnum.Chinese)
                {
                    this.CarAndNameConfigTabItem.Header = "Cards configuration";
                }
                else if ((int)cboLanguage.SelectedValue == (int)LanEnum.Italy)
                {
                    this.CarAndNameConfigTabItem.Header = "Configurazione carte";
                }
            }

            // Both fields receive the same item, so later code that reads either one (reboot,
            // upgrade) acts on this row.
            udpCurrentDevice = dataitem;
            CurrentDevice = dataitem;
           
            cboDestIP.Text = dataitem.IP;
            cboDestIP.Tag = dataitem;

            deviceViewModel.Mac = dataitem.Mac;
            deviceViewModel.Name = dataitem.Name;
            deviceViewModel.IP = dataitem.IP;
            deviceViewModel.NetMask = dataitem.NetMask;
            deviceViewModel.Gateway = dataitem.Gateway;
            deviceViewModel.Hardware = dataitem.Hardware;
            deviceViewModel.Software = dataitem.Software;
            deviceViewModel.Mcu = dataitem.Mcu;
            deviceViewModel.Lock1Time = dataitem.Lock1Time;
            deviceViewModel.Lock2Time = dataitem.Lock2Time;
            deviceViewModel.CompareVersion = dataitem.CompareVersion;
            deviceViewModel.AssociateMode = dataitem.AssociateMode;
            deviceViewModel.SettingType = dataitem.SettingType;
            deviceViewModel.EquipNo = dataitem.Equip.EQUIP_NUMBER_ALL;
            deviceViewModel.Equip = dataitem.Equip;
            deviceViewModel.ApplicationId = dataitem.ApplicationId;
            cboUnlockTime.Text = dataitem.DoorOpenTime2;

            if (!string.IsNullOrEmpty(dataitem.TalkVol))
            {
                // The second assignment replaces the IndexOf result, so the stored volume string
                // is used directly as the item index; a non-numeric value makes int.Parse throw.
                cboCallVolume.SelectedIndex = cboCallVolume.Items.IndexOf(dataitem.TalkVol);
                cboCallVolume.SelectedIndex = int.Parse(dataitem.TalkVol);
            }

            if (!string.IsNullOrEmpty(dataitem.TipVol))
            {
                // As with call volume, the parsed TipVol number is what ends up selected, not the
                // IndexOf position.
                cboRingingVolume.SelectedIndex = cboRingingVolume.Items.IndexOf(dataitem.TipVol);
                cboRingingVolume.SelectedIndex = int.Parse(dataitem.TipVol);
            }

            Equipment findEq = deviceViewModel.Equip;

            // The device category comes from Equip.Type and decides whether the
            // building/unit/house layout or the flat 1–32 numbering is shown.
            Data.Device findDevice = new PrivaLor.Data.Device(findEq.Type);


            //当前为单元设备,进行设备楼栋户号设置
            if (findDevice.IsUnitDevice())
            {
                // A unit device whose Build and Unit are both 0 is shown as a villa; any other
                // unit device falls into the normal-building branch below.
                if (findDevice.IsUnitDevice() && findEq.Build == 0 && findEq.Unit == 0)
                {
                    HouseAboutServiceBase houseAboutService = HouseAboutServiceFactory.CreatInstance();
                    cboEquipBuildNum.ItemsSource = houseAboutService.GetBuildList(HouseTypeEnum.Villa, findDevice.type);
                    cboEquipHouseNum.ItemsSource = houseAboutService.GetHouseList(HouseTypeEnum.Villa, findDevice.type);
                    cboEquipNumType.ItemsSource = houseAboutService.GetNo5List(HouseTypeEnum.Villa);
                    
                    // The house-type box shows the localized villa label read from the resource
                    // key.
                    cboEquipHouseType.Text = Lang.ReadResxBystrKey("2022081704");

                    // The villa branch leaves the building box empty when BuildUnit has no
                    // value.
                    cboEquipBuildNum.Text = dataitem.BuildUnit.HasValue ? dataitem.BuildUnit.Value.ToString() : null;

                    // No5 is shown as text, while the house number is set through SelectedValue,
                    // so it matches only if the house list has an entry whose value equals Num as
                    // a string.
                    cboEquipNumType.Text = findEq.No5.ToString();
                    
                    // Both branches select the same house number; the device name box only chooses
                    // which path does it.
                    if (txtName.Text.Trim() == "VIIP-RELAY")
                    {
                        int num = findEq.Num;
                        cboEquipHouseNum.SelectedValue = num.ToString();
                        
                    }
                    else
                    {
                        cboEquipHouseNum.SelectedValue = findEq.Num.ToString();
                        
                    }
                }
                else if (findDevice.IsUnitDevice())
                {
                    // Normal buildings load their lists with HouseTypeEnum.Nomal and show the
                    // building label instead of the villa label.
                    HouseAboutServiceBase houseAboutService = HouseAboutServiceFactory.CreatInstance();
                    cboEquipBuildNum.ItemsSource = houseAboutService.GetBuildList(HouseTypeEnum.Nomal, findDevice.type);
                    cboEquipHouseNum.ItemsSource = houseAboutService.GetHouseList(HouseTypeEnum.Nomal, findDevice.type);
                    cboEquipNumType.ItemsSource = houseAboutService.GetNo5List(HouseTypeEnum.Nomal);
                    cboEquipHouseType.Text = Lang.ReadResxBystrKey("lblDeviceInfoBuilding");
                    cboEquipBuildNum.Text = dataitem.BuildUnit.HasValue ? dataitem.BuildUnit.Value.ToString() : null;
                    cboEquipHouseNum.SelectedValue = findEq.Num.ToString();

                    cboEquipNumType.Text = findEq.No5.ToString();
                    // Write type defaults to "1" and switches to "2" when BuildNum has a value;
                    // cboWriteDeviceTypeSelectionChanged then runs with the final choice, since
                    // setting the value here does not call it.
                    cboWriteDeviceType.SelectedIndex = cboWriteDeviceType.Items.IndexOf("1");
                    cboWriteDeviceType.SelectedValue = "1";
                    if (!string.IsNullOrEmpty(dataitem.BuildNum))
                    {
                        cboWriteDeviceType.SelectedIndex = cboWriteDeviceType.Items.IndexOf("2");
                        cboWriteDeviceType.SelectedValue = "2";
                    }
                    cboWriteDeviceTypeSelectionChanged();
                }
            }
            else
            {
                // Non-unit devices get numbers 1 through 32 (the loop stops before 33), with the
                // number as both key and text; the same list backs the net-device and house-number
                // boxes.
                List<KeyValuePair<int, string>> kj = new List<KeyValuePair<int, string>>();
                for (int i = 1; i < 33; i++)
                {
                    kj.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }
                cboNetDeviceNum.ItemsSource = kj;
                cboNetDeviceNum.Tag = kj;
                cboEquipHouseNum.ItemsSource = kj;
                // Clearing HouseType marks that no building/villa layout applies to this device.
                mainModel.HouseType = null;
                cboNetDeviceNum.Text = findEq.Num.ToString();
                // The building box gets a single entry built from BuildUnit; a null BuildUnit
                // gives key 0 with null text, so the box shows nothing.
                cboEquipBuildNum.ItemsSource = new List<KeyValuePair<int, string>>() { new KeyValuePair<int, string>(dataitem.BuildUnit.GetValueOrDefault(), dataitem.BuildUnit.HasValue ? dataitem.BuildUnit.Value.ToString() : null) };

                cboEquipBuildNum.Text = dataitem.BuildUnit.HasValue ? dataitem.BuildUnit.Value.ToString() : null;
                cboEquipHouseNum.SelectedValue = findEq.Num.ToString();
                cboEquipNumType.Text = findEq.No5.ToString();
                cboWriteDeviceType.SelectedIndex = cboWriteDeviceType.Items.IndexOf("1");
                cboWriteDeviceType.SelectedValue = "1";
                // In this branch write type "2" is chosen when BuildNum is empty, and "1" is kept
                // otherwise.
                if (string.IsNullOrEmpty(dataitem.BuildNum))
                {
                    cboWriteDeviceType.SelectedIndex = cboWriteDeviceType.Items.IndexOf("2");
                    cboWriteDeviceType.SelectedValue = "2";
                }
                cboWriteDeviceTypeSelectionChanged();
            }

           

            // Door-to-door is checked for any Intercom value except null, empty or "0".
            DoorToDoorCheckBox.IsChecked = !string.IsNullOrEmpty(dataitem.Intercom) && !dataitem.Intercom.Equals("0");
            RelatedRelay1ComboBox.SelectedValue = dataitem.Relay1;
            RelatedRelay2ComboBox.SelectedValue = dataitem.Relay2;

            // Runs after all fields are filled, so connect_Click sees the newly selected device in
            // udpCurrentDevice and CurrentDevice.
            connect_Click();

            // Shows or hides main-view features for the model in OtherName, then refreshes the
            // relay association view.
            MainViewVisibitily.IsVisibitily(dataitem.OtherName, mainVM);
            //主界面按钮布防等界面

            AssociateViewHelper.RelayAssociatedView(null);
            //联动继电器按钮
        }

        private void deviceDgv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region 设备类型选择和编辑信息
        
        /// <summary>
        /// local ip select changed later connect net interface.
        /// </summary>
        private void cboLocalIP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox senderComboBox = sender as ComboBox;
            string strEv = senderComboBox.SelectedItem as string;

            // Nothing happens when the same address is picked again, which keeps the open socket
            // and its receive loop.
            if (cboLocalIP.Text.Equals(local_ip))
            { return; }
            // local_ip is updated and the old socket closed before the empty and null checks, so
            // clearing the selection leaves no socket open.
            local_ip = cboLocalIP.Text;

            if (udpConnect != null)
            { udpConnect.Close(); }
            try
            {
                if (string.IsNullOrEmpty(cboLocalIP.Text))
                    return;
                if (cboLocalIP.SelectedItem == null)
                    return;
                // Binds a new UDP socket on the selected local address and the shared port; if
                // that fails, udpConnect is set to null and a localized error is shown.
                udpConnect = new UdpConfig_Connect((string)cboLocalIP.SelectedItem, port);
            }
            catch (Exception)
            {

                udpConnect = null;
                string str = Lang.ReadResxBystrKey("37");
                MessageBox.Show(str);
                return;
            }
            // The receive handler is attached before Start_recv so incoming packets are routed to
            // Udp_Recv_Deal once receiving begins.
            udpConnect.udp_recv_delegate = Udp_Recv_Deal;
            udpConnect.Start_recv();
            // The status bar shows the port now in use.
            toolStripStatusLabel1.Content = "Socket " + Lang.ReadResxBystrKey("32") + ":" + port.ToString();
        }

        private void cboEquipHouseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the building, house and No5 lists when the user changes house type by hand;
            // SelectedIndex -1 only clears the building list.
            ComboBox senderComboBox = sender as ComboBox;

            if (senderComboBox == null)
                return;

            if (senderComboBox.SelectedIndex != -1)
            {
                HouseAboutServiceBase houseAboutService = HouseAboutServiceFactory.CreatInstance();

                // Items in this box must be KeyValuePair<int, string> whose key is a HouseTypeEnum
                // value; any other item type makes this cast throw.
                KeyValuePair<int, string> kj = (KeyValuePair<int, string>)senderComboBox.SelectedItem;

                
                Equipment findEq = deviceViewModel.Equip;

                Data.Device findDevice = new PrivaLor.Data.Device(findEq.Type);

                // Villa lists are loaded without changing the selection, while other types select
                // the first building and house so neither box is left blank.
                if (kj.Key == (int)HouseTypeEnum.Villa)
                {
                    cboEquipBuildNum.ItemsSource = houseAboutService.GetBuildList((HouseTypeEnum)kj.Key, findDevice.type);
                    cboEquipHouseNum.ItemsSource = houseAboutService.GetHouseList((HouseTypeEnum)kj.Key, findDevice.type);
                    cboEquipNumType.ItemsSource = houseAboutService.GetNo5List(HouseTypeEnum.Villa);
                }
                else
                {
                    cboEquipBuildNum.ItemsSource = houseAboutService.GetBuildList((HouseTypeEnum)kj.Key, findDevice.type);
                    cboEquipHouseNum.ItemsSource = houseAboutService.GetHouseList((HouseTypeEnum)kj.Key, findDevice.type);
                    cboEquipNumType.ItemsSource = houseAboutService.GetNo5List((HouseTypeEnum)kj.Key);

                    cboEquipBuildNum.SelectedIndex = 0;
                    cboEquipHouseNum.SelectedIndex = 0;
                }

            }
            else
            {
                cboEquipBuildNum.ItemsSource = null;
            }




        }

        #endregion


        #region 设置方式 使单元号和房号变化
        #endregion


        #region device info 集合变化立刻保存其中一个设备之 (显示/保存) 设备信息
        #endregion

        #region 所有设置示例方法
        #endregion

        #region 重启,恢复从机,还原默认值
        /// <summary>
        /// 重启  
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {

            // Reboot asks for confirmation first and then needs an open connection. If connected
            // with no device chosen, it does nothing and shows no message.
            MessageBoxResult rs = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (rs != MessageBoxResult.Yes)
                return;
            if (udpConnect_flag)
            {
                if (udpCurrentDevice != null)
                    reboot(udpCurrentDevice, port);
            }
            else
            {
                MessageBox.Show(str_Please_connect_first);
            }
        }

        /// <summary>
        /// 恢复从机默认
        /// </summary>
        private async void btnLeaveFactory_Click(object sender, RoutedEventArgs e)
        {
            // Factory reset checks the connection and device first and only then asks for
            // confirmation, the reverse of the reboot order.
            if (udpConnect_flag)
            {
                if (udpCurrentDevice != null)
                {
                    {
                        string msg = Lang.ReadResxBystrKey("msgAreYouSure");
                        string title = Lang.ReadResxBystrKey("menuMessageTitle");
                        MessageBoxResult result = MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result != MessageBoxResult.Yes)
                            return;
                    }

                    {
                        // resetAsync is awaited, so the UI thread is not blocked while waiting.
                        // The outcome appears both in the second status label and in a message
                        // box, using resource keys "72" or "73".
                        bool result = await resetAsync(udpCurrentDevice, port);
                        if (result)
                        {
                            string str = Lang.ReadResxBystrKey("72");
                            toolStripStatusLabel2.Content = str;
                            MessageBox.Show(str);
                        }
                        else
                        {
                            string str = Lang.ReadResxBystrKey("73");
                            toolStripStatusLabel2.Content = str;
                            MessageBox.Show(str);
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(str_Please_connect_first);
            }
        }

        #endregion

        #region 软件升级
        #endregion

        #region 软件升级 - v83
        /// <summary>
        /// VS802软件升级
        /// </summary>
        private void btnSoftUpdate_Click(object sender, RoutedEventArgs e)
        {
            // No resource type is passed, so SoftUpdate takes the resource type from the update
            // file.
            SoftUpdate();
        }

        /// <summary>
        /// Shared gate for all three upgrade routes. It asks the user, signs the package for the
        /// device name, requires a path, runs checkversion on the file name, and then shows a final
        /// OK/Cancel with old and new versions. Any refusal returns false.
        /// </summary>
        private bool SoftUpdateCheck(string upadateFilePath)
        {
            //询问是否进行升级
            MessageBoxResult askUpgrade = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (askUpgrade != MessageBoxResult.Yes)
            {
                return false;
            }

            DEV_INFO currentdev = CurrentDevice;
            //进行签名，签名成功进行下一步
            var signer = CommonSigner.SignerUpgrade(upadateFilePath, currentdev.Name);
            // A failed signature clears the path box, so the user has to choose a file again.
            if (!signer)
            {
                MessageBox.Show(Lang.ReadResxBystrKey("202502032801"));
                txtUpdatePath.Text = "";
                return false;
            }


            // The empty-path check comes after signing, so signing is attempted on whatever path
            // was passed in before this message can appear.
            if (string.IsNullOrWhiteSpace(txtUpdatePath.Text))
            {
                string s = Lang.ReadResxBystrKey("msgSelectUpdateFile");
                MessageBox.Show(s);
                return false;
            }


            //取出升级包文件名
            FileInfo updateFileInfo = new FileInfo(upadateFilePath);

            //检查升级版本
            var checkversionresult = checkversion(updateFileInfo.Name, currentdev);
            if (!checkversionresult)
            {
                return false;
            }


            string msg = Lang.ReadResxBystrKey("msgIsUpgradeEquipment");
            // The prompt shows the device's current OtherSoftware, an arrow, and the new file name
            // on separate lines.
            msg += "\r\n\r\n" + currentdev.OtherSoftware + "\r\n--->\r\n" + updateFileInfo.Name + "\r\n";
            string title = Lang.ReadResxBystrKey("menuMessageTitle");
            MessageBoxResult result = MessageBox.Show(msg, title,
                                         MessageBoxButton.OKCancel, MessageBoxImage.Question);

            //ok取消处理
            if (result != MessageBoxResult.OK)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The "all" button asks its own question and then forces resource type 1, which replaces
        /// the type SoftUpdate would read from the file.
        /// </summary>
        private void btnAllSoftUpdate_Click(object sender, RoutedEventArgs e)
        {
            //询问是否进行升级
            MessageBoxResult askUpgrade = MessageBox.Show(Lang.ReadResxBystrKey("202502032803"),
                 Lang.ReadResxBystrKey("menuMessageTitle"),
                 MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (askUpgrade != MessageBoxResult.Yes)
                return;
            SoftUpdate(1);

        }



        /// <summary>
        /// resourceType, when given, replaces the value read from the file; null keeps the file's
        /// value.
        /// </summary>
        private void SoftUpdate(int? resourceType = null)
        {
            string upadateFilePath = txtUpdatePath.Text;

            if (CurrentDevice == null)
            {
                string s = Lang.ReadResxBystrKey("msgSelectUpdateDevice");
                MessageBox.Show(s);
                return;
            }

            // The device taken from udpCurrentDevice is used for the package and the version
            // checks; the grid handler sets it together with CurrentDevice.
            DEV_INFO currentdev = udpCurrentDevice;

            // VIIP-PE needs an exact OtherName match, while VI2F-PIT5WF only has to appear within
            // OtherName; both routes run their own checks and skip the rest of this method.
            if (CurrentDevice.OtherName == "VIIP-PE")
            {
                SoftUpdateByViipPe(upadateFilePath);
                return;
            }
            else if (CurrentDevice.OtherName.Contains("VI2F-PIT5WF"))
            {
                SoftUpdateBySip(upadateFilePath);
                return;
            }



            //检查升级版本
            if (!SoftUpdateCheck(upadateFilePath))
            {
                return;
            }

            // The list is emptied before each run so that the output handler matches the success
            // report only against this upgrade's devices.
            realUpdateList.Clear();//每次升级前清空要升级的设备列表

            if (udpConnect_flag)
            {
                if (udpCurrentDevice == null)
                {
                    MessageBox.Show(str_Please_connect_first);
                    return;
                }
            }
            else
            {
                MessageBox.Show(str_Please_connect_first);
                return;
            }



            // Only the current device is queued, so each run upgrades exactly one device.
            realUpdateList.Add(currentdev.Equip);


            //进行签名,签名成功进行下一步
            var signer = ApkSignerHelper.ExecuteCommandInDirectory(txtUpdatePath.Text, deviceViewModel.ApplicationId);
            if (!signer)
            {
                MessageBox.Show(Lang.ReadResxBystrKey("202502032801"));
                txtUpdatePath.Text = "";
                return;
            }


            //取出升级包文件名
            FileInfo updateFileInfo = new FileInfo(upadateFilePath);

            UpdateDeal.GetUpdateType3StrMethod();
            var updateType3Array = UpdateDeal.Updatetype3List;
            // If the device's Software string contains any entry from UpdateDeal's type-3 list,
            // the upgrade runs in modal MainWindow dialogs in this process, and the
            // external-process route below is skipped.
            var firstdata = updateType3Array.Where(d => udpCurrentDevice.Software.Contains(d)).FirstOrDefault();
            if (firstdata != null)
            {
                List<Equipment> successList = new List<Equipment>();
                List<Equipment> failList = new List<Equipment>();
                bool cancelFlag = false;

                foreach (Equipment item in realUpdateList)
                {
                    // MainWindow reads its target from static fields, so they are set for each
                    // device before the window is created.
                    MainWindow.DeviceSingleIP = item.IP;
                    MainWindow.UpdateFilePath = upadateFilePath;
                    // The matched entry becomes the default device type: outer underscores are
                    // trimmed and "_MAIN" removed, e.g. "KC2153-OS_MAIN_" becomes "KC2153-OS".
                    MainWindow.DefaultDevType = firstdata.Trim('_').Replace("_MAIN", "");
                    MainWindow.BingLocalIP = Header.localIp;
                    MainWindow.Is_Auto_Update = true;

                    using (MainWindow up = new MainWindow())
                    {
                        bool resutl = false;
                        string errorMsg = null;
                        // The dialog reports its result through this event; if it closes without
                        // raising it, the device counts as failed because resutl stays false.
                        up.UpdateResultEvent += (isOk, emsg) =>
                        {
                            resutl = isOk;
                            errorMsg = emsg;
                        };
                        up.CancelEvent += () =>
                        {
                            cancelFlag = true;
                        };

                        up.Title = item.IP + "      " + Lang.ReadResxBystrKey("ShowProgressBar_label1");
                        up.SetTitle(up.Title);
                        bool? dialogResult = up.ShowDialog();
                        LogWrite.Add_log_upgrade("升级窗口结果:" + dialogResult);
                        if (resutl)
                        {
                            successList.Add(item);
                        }
                        else
                        {
                            failList.Add(item);
                        }
                    }
                }

                // The summary fills the success and fail counts into the format text, then appends
                // the failed devices' names separated by commas. Literal backslash-r-backslash-n
                // sequences from the resource text are turned into real line breaks.
                string showmessage = string.Format(Lang.ReadResxBystrKey("18053013"), successList.Count, failList.Count);
                showmessage += string.Join(",", failList.Select(d => d.BUDname));
                showmessage = showmessage.Replace(@"\r\n", "\r\n");
                string caption = Lang.ReadResxBystrKey("menuMessageTitle");
                MessageBox.Show(showmessage, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            string updatepath, lightningUpgradepath;

            // Gets the path of the device-list file and the path of the upgrade program from
            // Update123.
            Update123.GetUpdatePathMethod(out updatepath, out lightningUpgradepath);

            List<VS802_Update.Cls.Equipment> all_SetValue_EquipList = Update123.GetVS802UpdateDevMethod(realUpdateList);

            // FileMode.Create replaces any earlier list file, so only this run's devices are
            // written.
            using (FileStream Fs = new FileStream(updatepath, FileMode.Create))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(Fs, all_SetValue_EquipList);
            }

            // The name sent in packets drops "_Update" or "_update", e.g. "X_V1_Update.zip"
            // becomes "X_V1.zip".
            string u3filename = updateFileInfo.Name.Replace("_Update", "").Replace("_update", "");
            //如果固件里的TS-SMART序列号是非Release的，替换为Release的
            if (!u3filename.Contains(currentdev.Name) && currentdev.Name.Contains("TS-SMART"))
            {
                // When the device name contains TS-SMART but the file name does not contain the
                // device name, the generic TS-SMART text is replaced with the device name and any
                // null characters are removed.
                u3filename = u3filename.Replace("TS-SMART", currentdev.Name).Replace("\0", "");
            }

            //根据具体型号决定资源升级类型
            Update123 update123 = new Update123();

            int restype = update123.GetResourceParaMethod(upadateFilePath);

            // A value passed by the caller takes priority over the type read from the package.
            if (resourceType.HasValue)
                restype = resourceType.Value;


            //构造升级   进程启动参数
            string[] arguments = new string[] 
                {  
                    upadateFilePath,//文件路径
                    u3filename,//升级包文件名 升级进程中发包用
                    restype.ToString(),//决定是APP升级包还是资源升级包
                    Header.localIp,//本地IP
                    ResxEdit.Lang.languageflag==(int)PrivaLor.UpgradeLanguage.Italian?"0":ResxEdit.Lang.languageflag.ToString()//国际化对应的语言
                };

            //启动升级主程序
            StartProcess process =
                new StartProcess(lightningUpgradepath, arguments);

            // If the process cannot be prepared, the program path is shown and nothing is started.
            if (!process.State)
            {
                string str = String.Format(Lang.ReadResxBystrKey("启动 {0} 出错！"), lightningUpgradepath);
                MessageBox.Show(str);
                return;
            }

            // The output handler is attached before Start so the process's first lines reach
            // process_OutputDataReceived.
            process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
            process.Start();
            process.WaitForExit();
            int exitcode = process.ExitCode;
        }

        /// <summary>
        /// The SIP route runs the shared checks and then hands local IP, device IP, device ID,
        /// path, file name and null-stripped model name to the SIP service. It does not check the
        /// UDP connection and does not use realUpdateList.
        /// </summary>
        private void SoftUpdateBySip(string upadateFilePath)
        {
            //检查升级版本
            if (!SoftUpdateCheck(upadateFilePath))
            {
                return;
            }

            //发布升级
            FileInfo updateFileInfo = new FileInfo(upadateFilePath);

            PrivaLor.Server.SoftUpdateBySipService.SoftUpdateBySip(Header.localIp, CurrentDevice.IP, CurrentDevice.DeviceId, upadateFilePath, updateFileInfo.Name, CurrentDevice.OtherName.Replace("\0", ""));
        }

        /// <summary>
        /// VS802软件升级
        /// </summary>
        private void SoftUpdateByViipPe(string upadateFilePath)
        {

            //检查升级版本
            if (!SoftUpdateCheck(upadateFilePath))
            {
                return;
            }


            realUpdateList.Clear();//每次升级前清空要升级的设备列表

            // The device type is fixed: after trimming and removing "_MAIN" it becomes "KC2153-OS"
            // whatever the device reports.
            string updateDeviceType = "KC2153-OS_MAIN_";

            List<Equipment> successList = new List<Equipment>();
            List<Equipment> failList = new List<Equipment>();

            // Like the type-3 route in SoftUpdate, but with no connection check and a fixed device
            // type; the cancel event has no effect.
            realUpdateList.Add(CurrentDevice.Equip);

            foreach (Equipment item in realUpdateList)
            {
                MainWindow.DeviceSingleIP = item.IP;
                MainWindow.UpdateFilePath = upadateFilePath;
                MainWindow.DefaultDevType = updateDeviceType.Trim('_').Replace("_MAIN", "");
                MainWindow.BingLocalIP = Header.localIp;
                MainWindow.Is_Auto_Update = true;

                using (MainWindow up = new MainWindow())
                {
                    bool resutl = false;
                    string errorMsg = null;
                    up.UpdateResultEvent += (isOk, msg) =>
                    {
                        resutl = isOk;
                        errorMsg = msg;
                    };
                    up.CancelEvent += () =>
                    {
                    };

                    up.Title = item.IP + "      " + Lang.ReadResxBystrKey("ShowProgressBar_label1");
                    up.SetTitle(up.Title);
                    bool? dialogResult = up.ShowDialog();
                    LogWrite.Add_log_upgrade("升级窗口结果:" + dialogResult);
                    if (resutl)
                    {
                        successList.Add(item);
                    }
                    else
                    {
                        failList.Add(item);
                    }
                }
            }

            // Uses the same count-and-names summary as the type-3 route.
            string showmessage = string.Format(Lang.ReadResxBystrKey("18053013"), successList.Count, failList.Count);
            showmessage += string.Join(",", failList.Select(d => d.BUDname));
            showmessage = showmessage.Replace(@"\r\n", "\r\n");
            string caption = Lang.ReadResxBystrKey("menuMessageTitle");
            MessageBox.Show(showmessage, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }


        //检查软件文件名版本号和原来的一样，或者供应商不同
        private bool checkversion(string fileshortname, DEV_INFO dev_info)
        {
            // A device passes if the first segment of the file name matches the first or second
            // segment of the device version, or if the file's second segment matches the device's
            // first. Second segments are compared only when the string has one.
            string[] filearr = fileshortname.Split('_');
            // Compared segments are upper-cased first, so case does not matter. For example, file
            // "ABC_V1_…" passes against device version "XYZ_ABC_…" because ABC matches the
            // device's second segment.
            string[] devversionarr = dev_info.OtherSoftware.Split('_');
            //文件名为梯口机，或者设备版本标识为梯口机，则通过
            if (string.Equals(filearr[0].ToUpper(), devversionarr[0].ToUpper())
                || (devversionarr.Length > 1 && string.Equals(filearr[0].ToUpper(), devversionarr[1].ToUpper()))
                || (filearr.Length > 1 && string.Equals(filearr[1].ToUpper(), devversionarr[0].ToUpper())))
            {
                return true;
            }
            //文件为同一个设备的不同供应商，则通过，比如 KC2153-OS_V55_4_7_S2_211231_1600_RELEASE_Update.zip   KC2153-OS_V55_4_7_S13_211231_1600_RELEASE_补丁包_Update.zip
            if (filearr.Length > 1 && devversionarr.Length > 1 && string.Equals(filearr[0].ToUpper() + filearr[1].ToUpper(), devversionarr[0].ToUpper() + devversionarr[1].ToUpper()))
            {
                return true;
            }

            // Any file whose name contains TS-SMART passes for a device whose version also
            // contains TS-SMART.
            if (fileshortname.Contains("TS-SMART") && dev_info.OtherSoftware.Contains("TS-SMART"))
            {
                return true;
            }

            //截取短文件名字的非日期部分，比对相同则通过，比如：VIIP-PE7T-7_V50_SP6_211228_210000_RELEASE_Update.zip  VIIP-PE7T-7_V50_SP6_211228_204000_RELEASE_Update.zip
            string filename = fileshortname.Replace("_Update", "").Replace("_update", "");
            try
            {
                // Each LastIndexOf/Substring pair removes the text from the last underscore
                // onward, so two pairs drop two trailing segments: "M_V2_A_100_RELEASE.zip"
                // becomes "M_V2_A".
                int indexvalue = filename.LastIndexOf('_', filename.Length - 1);
                filename = filename.Substring(0, indexvalue);

                indexvalue = filename.LastIndexOf('_', filename.Length - 1);
                filename = filename.Substring(0, indexvalue);
            }
            catch (Exception)
            {
                // A name with fewer than two underscores makes Substring throw; the catch then
                // compares the whole original file name instead.
                filename = fileshortname;
            }

            try
            {
                string devname = dev_info.OtherSoftware;
                // The device version is cut the same way, but here an ArgumentOutOfRangeException
                // is logged and makes the check fail.
                int indexvalue = devname.LastIndexOf('_', devname.Length - 1);
                devname = devname.Substring(0, indexvalue);

                indexvalue = devname.LastIndexOf('_', devname.Length - 1);
                devname = devname.Substring(0, indexvalue);

                string messagetitle = Lang.ReadResxBystrKey("CartList_String14");
                // A mismatch shows the device's cut version and IP, the file's cut name, and the
                // device version without trailing underscores, then rejects the file.
                if (!string.Equals(filename, devname))
                {
                    string message = Lang.ReadResxBystrKey("18010901");
                    message += "\r\n" + string.Format(Lang.ReadResxBystrKey("19072301"), devname, dev_info.IP);
                    message += "\r\n" + string.Format(Lang.ReadResxBystrKey("19072302"), filename);
                    message += "\r\n" + string.Format(Lang.ReadResxBystrKey("19072305"), devname.TrimEnd('_'));

                    MessageBox.Show(message, messagetitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LogWrite.Add_log_unusual("版本比对出错 " + ex.ToString());
                return false;
            }


            return true;
        }

        /// <summary>
        /// Every non-empty output line from the upgrade process is logged. Only a line that starts
        /// with "UpdateSuccess:" produces the result dialog.
        /// </summary>
        public void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Process SenderProcess = (Process)sender;
            if (!string.IsNullOrEmpty(e.Data))
            {
                LogWrite.Add_log_upgrade(e.Data);
                string keyString = "UpdateSuccess:";
                if (e.Data.StartsWith(keyString))//升级成功
                {
                    // The rest of the line is a ';'-separated list of device IPs with empty
                    // entries dropped, e.g. "UpdateSuccess:A;;B;" gives A and B.
                    string[] devipStringList = e.Data.Substring(keyString.Length).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    List<Equipment> successList = new List<Equipment>();
                    List<Equipment> failList = new List<Equipment>();
                    foreach (ManagerCenter.Cls.Equipment item in realUpdateList)
                    {

                        // A queued device counts as a success only if its IP is listed exactly,
                        // and as a failure otherwise; the list is the realUpdateList that
                        // SoftUpdate filled.
                        if (devipStringList.Contains(item.IP))
                        {
                            successList.Add(item);
                        }
                        else
                        {
                            failList.Add(item);
                        }
                    }

                    //所有设备升级完成后提示信息
                    printUpdateResultMethod(successList, failList);

                } 
            }
        }

        private void printUpdateResultMethod(List<Equipment> successlist, List<Equipment> sendfail_equip)
        {
            string caption = Lang.ReadResxBystrKey("menuMessageTitle");
            string upgradeFinished = Lang.ReadResxBystrKey("DealRemoteManage_undatefinish");
            string allUpgraded = Lang.ReadResxBystrKey("DealRemoteManage_undatefinish2");
            string successfulUpdate = Lang.ReadResxBystrKey("DealRemoteManage_undatesuccess");
            string upateFaile = Lang.ReadResxBystrKey("DealRemoteManage_undatefail");
            string falseDevice = Lang.ReadResxBystrKey("DealRemoteManage_undatefaildevice");
            string Suggest = Lang.ReadResxBystrKey("DealRemoteManage_checkundatefailDevonline");
            if (sendfail_equip.Count > 0)
            {
                string faildeviceStr = String.Empty;
                for (int i = 0; i < sendfail_equip.Count; i++)
                {
                    // A line break comes before entries 0, 3, 6 and so on, so failed names appear
                    // three per line, e.g. four failures give "\nA B C \nD ".
                    if (i % 3 == 0)
                        faildeviceStr += "\n";
                    faildeviceStr += sendfail_equip[i].BUDname + " ";
                }

                // The three String.Empty arguments fill placeholders 1–3 with nothing, so the text
                // reads finished, failed, failed-devices label, names, then suggestion.
                MessageBox.Show(String.Format("{0}\n{1}{2}{3}{4}\n{5}{6}\n{7}", upgradeFinished, String.Empty, String.Empty, String.Empty, upateFaile, falseDevice, faildeviceStr, Suggest)
                    , caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // With no failures, a single message says the upgrade finished and every device
                // was upgraded.
                MessageBox.Show(upgradeFinished + "\n" + String.Empty + allUpgraded, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion

    }
}
