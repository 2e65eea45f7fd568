/*
 * Backs the user-list, card-list and button-mapping actions of the main window, each choosing a
 * serial (USB) path or a network path from mainVM.CurrentConnectTypeEnum. Reads fill cardDataGrid,
 * and Excel import and export go through buttonGrid, so both grids' ItemsSource collections act as
 * the data shared between the handlers. Serial transfers first check that a port name is present,
 * open it with SerialOperate.setSerialPort, validate it with checkSeriportIsCanOperate, then set
 * ConfigUserList.ComUserdInConfig to "use" before running a SysUpLoad or SysDownButtonLoad.
 * Network transfers first confirm a connected device through CheckWireAndDeviceConnet and then
 * work against udpCurrentDevice.
 */
using PrivaLor.Dravevio.Tool;
using PrivaLor.Dravevio.Tool.Protocol;
using PrivaLor.Model;
using PrivaLor.Server;
using PrivaLor.Service;
using PrivaLor.Util;
using PrivaLor.ViewModel;
using ManagerCenter.Cls;
using Microsoft.Win32;
using NPOI.HSSF.Model;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.Properties;
using NPOI.SS.UserModel;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using ListView = System.Windows.Forms.ListView;
using ListViewItem = System.Windows.Forms.ListViewItem;
using ICSharpCode.SharpZipLib.Zip;

namespace PrivaLor
{
    /// <summary>
    /// MainFrame.xaml 的交互逻辑
    /// </summary>
    public partial class MainFrame : Window
    {
        #region Cor (Button Function)

        /// <summary>
        /// Reads the name list into cardDataGrid. Over USB it starts a SysUpLoad on the grid's
        /// collection. Over the network it fetches the name models from udpCurrentDevice and
        /// rebuilds the grid rows, including avatar images, from them.
        /// </summary>
        public async void btnUpNameListFile_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (mainVM.CurrentConnectTypeEnum == ComEnum.ConnectTypeEnum.USB)
            {
                // The grid may have no collection yet, so one is created and bound. Later code can
                // then add to it or pass it on without a null check.
                var list = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;
                if (list == null)
                {
                    list = new ObservableCollection<UserInfo>();
                    cardDataGrid.ItemsSource = list;
                }

                // A second serial upload is not started while the shared flag still reads "use".
                // This handler sets that flag itself before each upload.
                if (PrivaLor.Dravevio.Tool.Protocol.ConfigUserList.ComUserdInConfig.Equals("use")) return;

                string titleerr = Lang.ReadResxBystrKey("UserListErrorMessage");
                // The COM port is checked and opened only when PUB_NOW_PROTOCOL is 1. With any
                // other protocol value the upload starts without this step.
                if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
                {
                    string com = cboPorts.Text;
                    if (string.IsNullOrEmpty(com))
                    {
                        string msg = Lang.ReadResxBystrKey("UserListComNoExist");
                        MessageBox.Show(f, msg, titleerr, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    var server = new SerialOperate();
                    // setSerialPort returns a status code. checkSeriportIsCanOperate turns it into
                    // a go/no-go answer and returns false when the port cannot be used, which ends
                    // the handler.
                    int iRet = server.setSerialPort(cboPorts.Text);
                    if (!checkSeriportIsCanOperate(iRet)) return;

                    string currentCom = SerialOperate.getStr_Com();
                    if (currentCom == null || currentCom == "")
                    {
                    }
                }

                // If the grid already holds rows, the user is asked first. Yes clears the table
                // and uploads into the result. No leaves the grid untouched and does nothing. The
                // code after this block is reached only when the grid is empty.
                if (list.Count() > 0)
                {
                    string msg = Lang.ReadResxBystrKey("UserListReadEmptyList");
                    var result = MessageBox.Show(msg, titleerr, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // The collection returned by clearTable, not the original, is the one
                        // handed to SysUpLoad.
                        list = SysUpLoad.clearTable(list);
                        SysUpLoad up = new SysUpLoad(list, 0xff);
                        ConfigUserList.ComUserdInConfig = "use";
                        await up.runAsync();
                        return;
                    }
                    else
                    {
                        return;
                    }

                }

                SysUpLoad up1 = new SysUpLoad(list, 0xff);
                ConfigUserList.ComUserdInConfig = "use";
                await up1.runAsync();
            }
            else
            {
                // The network path needs udpConnect_flag set and a selected device.
                // CheckWireAndDeviceConnet already shows the message when either is missing.
                if (!CheckWireAndDeviceConnet())
                {
                    return;
                }
                var list = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;
                if (list == null)
                {
                    list = new ObservableCollection<UserInfo>();
                    cardDataGrid.ItemsSource = list;
                }
                // Old rows are cleared before the read starts, so the grid is left empty if the
                // read fails.
                list.Clear();

                DEV_INFO device = udpCurrentDevice;

                List<RegisterCardParams> listCard = new List<RegisterCardParams>();
                // listCard starts empty and is not read afterwards on this path. The name entries
                // come back through the static UpMulCardLoadByNet.tftpNameModels.
                UpMulCardLoadByNet down = new UpMulCardLoadByNet(listCard, device, 1);
                bool result_UpCard = await down.RunNameListAsync();
                if (result_UpCard)
                {
                    int index = 0;

                    // Relative image paths from the device are resolved under the application's
                    // Resources\name_list folder. For example, img "/a/1.jpg" becomes
                    // BaseDirectory + "Resources\name_list\a\1.jpg" after the slash replacement.
                    string path = System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\name_list";

                    foreach (TftpNameModel item in UpMulCardLoadByNet.tftpNameModels)
                    {
                        // ID is a 1-based running number in read order, not a value taken from the
                        // device data.
                        index++;

                        // Entries without an image still get an empty BitmapImage, so AvatarImage
                        // is never null.
                        BitmapImage bitmap = new BitmapImage();
                        if (!string.IsNullOrEmpty(item.img))
                        {
                            string imgpath = path + item.img.Replace("/", "\\");
                             // The file is read fully into memory first. BitmapCacheOption.OnLoad
                             // decodes it during EndInit, so the stream can be disposed when the
                             // using block ends. Freeze makes the image immutable so the grid can
                             // use it after that.
                             using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(imgpath)))
                                 {
                                    bitmap = new BitmapImage();
                                    // DecodePixelHeight 100 decodes the image at 100 pixels high,
                                    // keeping memory small for grid thumbnails.
                                    bitmap.DecodePixelHeight = 100;
                                    bitmap.BeginInit();
                                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                    bitmap.StreamSource = ms;
                                    bitmap.EndInit();
                                    bitmap.Freeze();
                                }
                        }

                        list.Add(new UserInfo()
                        {
                            ID = index.ToString(),
                            PhysicalAddress = item.room,
                            UserName1 = item.name,
                            LogicAddress = item.logicalAddress,
                            CardNumStr = item.userCard,
                            UserPwd = item.userPassword,
                            AvatarImage = bitmap
                        });
                    }
                    string msg123 = Lang.ReadResxBystrKey("msgReadSuccess");
                    string tip123 = Lang.ReadResxBystrKey("CartList_String14");
                    MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.None);
                }
                else
                {
                    // A failed read shows a warning only when the loader set ErrorMsg. Otherwise
                    // the failure is silent and the grid stays empty.
                    if (!string.IsNullOrEmpty(down.ErrorMsg))
                    {
                        string msg123 = down.ErrorMsg;
                        string tip123 = Lang.ReadResxBystrKey("CartList_String14");
                        MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }


        /// <summary>
        /// Reads the card list. The USB path matches the name-list handler step for step. The
        /// network path calls RunAsync instead of RunNameListAsync and fills the grid with card
        /// numbers only.
        /// </summary>
        public async void btnUpCardFile_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (mainVM.CurrentConnectTypeEnum == ComEnum.ConnectTypeEnum.USB)
            {
                var list = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;
                if (list == null)
                {
                    list = new ObservableCollection<UserInfo>();
                    cardDataGrid.ItemsSource = list;
                }
                // Same guard as the name-list handler: no new serial upload while the shared flag
                // reads "use".
                if (PrivaLor.Dravevio.Tool.Protocol.ConfigUserList.ComUserdInConfig.Equals("use")) return;

                string titleerr = Lang.ReadResxBystrKey("UserListErrorMessage");

                if (AllStructs.SystemConfigPara.PUB_NOW_PROTOCOL == 1)
                {
                    string com = cboPorts.Text;
                    if (string.IsNullOrEmpty(com))
                    {
                        string msg = Lang.ReadResxBystrKey("UserListComNoExist");
                        MessageBox.Show(f, msg, titleerr, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    var server = new SerialOperate();
                    int iRet = server.setSerialPort(cboPorts.Text);
                    if (!checkSeriportIsCanOperate(iRet)) return;

                    string currentCom = SerialOperate.getStr_Com();
                    if (currentCom == null || currentCom == "")
                    {
                    }
                }

                // A non-empty grid needs the user's consent to clear it. Refusing ends the handler
                // without uploading.
                if (list.Count() > 0)
                {
                    string msg = Lang.ReadResxBystrKey("UserListReadEmptyList");
                    var result = MessageBox.Show(msg, titleerr, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        list = SysUpLoad.clearTable(list);
                        SysUpLoad up = new SysUpLoad(list, 0xff);
                        ConfigUserList.ComUserdInConfig = "use";
                        await up.runAsync();
                        return;
                    }
                    else
                    {
                        return;
                    }

                }

                SysUpLoad up1 = new SysUpLoad(list, 0xff);
                ConfigUserList.ComUserdInConfig = "use";
                await up1.runAsync();
            }
            else
            {
                if (!CheckWireAndDeviceConnet())
                {
                    return;
                }
                var list = cardDataGrid.ItemsSource as ObservableCollection<UserInfo>;
                if (list == null)
                {
                    list = new ObservableCollection<UserInfo>();
                    cardDataGrid.ItemsSource = list;
                }
                list.Clear();

                DEV_INFO device = udpCurrentDevice;

                List<RegisterCardParams> listCard = new List<RegisterCardParams>();
                // The same listCard instance passed to the loader is enumerated after a successful
                // RunAsync. The cards read therefore reach the grid through this list.
                UpMulCardLoadByNet down = new UpMulCardLoadByNet(listCard, device, 1);
                bool result_UpCard = await down.RunAsync();
                if (result_UpCard)
                {
                    int index = 0;

                    foreach (RegisterCardParams item in listCard)
                    {
                        index++;
                        list.Add(new UserInfo()
                        {
                            CardNumStr = item.Cardnum.ToString("D10"),
                            ID = index.ToString(),
                        });
                    }
                    string msg123 = Lang.ReadResxBystrKey("msgReadSuccess");
                    string tip123 = Lang.ReadResxBystrKey("CartList_String14");
                    MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.None);
                }

                else
                {
                    if (!string.IsNullOrEmpty(down.ErrorMsg))
                    {
                        string msg123 = down.ErrorMsg;
                        string tip123 = Lang.ReadResxBystrKey("CartList_String14");
                        MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Imports the button mapping from an .xls file into buttonGrid. It names the columns,
        /// drops the first two rows and blank rows, converts the rest to ButtonInfo, and runs each
        /// item through the check service for the current connection type before binding the
        /// accepted items.
        /// </summary>
        public void btnImportButtonFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dt = null;
                System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();
                openFile.Filter = "Excel files(*.xls)|*.xls";
                string excelPath = "";
                if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    excelPath = openFile.FileName;
                    string errormessage = string.Empty;
                    // ReadExcel2 reports failure through the ref errormessage. Any non-empty
                    // message stops the import after it is logged and shown.
                    dt = ReadExcel2(excelPath, ref errormessage);
                    if (errormessage != string.Empty)
                    {
                        LogWrite.Add_log_unusual("xls文件读取结果出错，错误信息为：" + errormessage);
                        MessageBox.Show(Lang.ReadResxBystrKey("operateFail") + "\r\n" + errormessage, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Columns are renamed by position. Network layout: column 0 is ID, 1 is Build, 2
                // is Room. USB layout: column 0 is ID, 1 is Room. A sheet with too few columns
                // throws IndexOutOfRangeException here, which the first catch handles.
                int iFlag = 0;

                //属性列
                dt.Columns[iFlag++].ColumnName = "ID";
                if (mainVM.CurrentConnectTypeEnum != ComEnum.ConnectTypeEnum.USB)
                {
                    dt.Columns[iFlag++].ColumnName = "Build";
                }
                dt.Columns[iFlag++].ColumnName = "Room";
                // The first two sheet rows are dropped. Row 1 is removed before row 0 so that
                // index 0 still points at the original first row. Removing row 0 first would shift
                // the old row 2 into index 1 and delete it.
                if (dt.Rows.Count >= 2)
                {
                    dt.Rows.Remove(dt.Rows[1]);
                    dt.Rows.Remove(dt.Rows[0]);
                }
                else
                {
                    LogWrite.Add_log_unusual("xls文件读取结果dt.Rows.Count<2导致出错");
                    MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Rows with every mapped field empty are removed. After each removal, i is stepped
                // back so the row that moved into slot i is not skipped.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];
                    if (mainVM.CurrentConnectTypeEnum != ComEnum.ConnectTypeEnum.USB)
                    {
                        if (row["ID"].ToString() == string.Empty && row["Build"].ToString() == string.Empty && row["Room"].ToString() == string.Empty)
                        {
                            dt.Rows.Remove(dt.Rows[i]);
                            i--;
                        }
                    }
                    else
                    {
                        if (row["ID"].ToString() == string.Empty && row["Room"].ToString() == string.Empty)
                        {
                            dt.Rows.Remove(dt.Rows[i]);
                            i--;
                        }
                    }
                }

                if (dt == null) return;

                var list = new ObservableCollection<ButtonInfo>();

                // Build is filled only in the network layout. USB items leave it unset, matching
                // the two-column naming above.
                foreach (DataRow row in dt.Rows)
                {
                    if (mainVM.CurrentConnectTypeEnum != ComEnum.ConnectTypeEnum.USB)
                    {
                        list.Add(new ButtonInfo
                        {
                            ID = row["ID"].ToString().Trim(),
                            Build = row["Build"].ToString().Trim(),
                            Room = row["Room"].ToString().Trim()
                        });
                    }
                    else
                    {
                        list.Add(new ButtonInfo
                        {
                            ID = row["ID"].ToString().Trim(),
                            Room = row["Room"].ToString().Trim()
                        });
                    }
                }

                // total1 keeps the number of parsed rows so that the rows not imported can be
                // reported as total1 minus the accepted count.
                int total1 = list.Count;

                var listImport = new ObservableCollection<ButtonInfo>();
                // Each item is checked against listImport, which collects the items already
                // accepted. The USB and network layouts use different check services. The first
                // failing item shows its message and aborts the whole import, so the grid keeps
                // its old contents.
                foreach (var item in list)
                {
                    string msg = string.Empty;
                    bool r;
                    if (mainVM.CurrentConnectTypeEnum == ComEnum.ConnectTypeEnum.USB)
                       r =  new ButtonInfoCheckService().Check(item, listImport, out msg);
                    else
                        r = new IpButtonInfoCheckService().Check(item, listImport, out msg);

                    if (!r)
                    {
                        MessageBox.Show(msg, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // Both lines of the summary come from listImport.Count after the checks. For
                // example, 10 parsed rows with 8 in listImport report 8 imported and 2 not
                // imported.
                string importRow = Lang.ReadResxBystrKey("ConfigUserListAlreadImported") + $"{listImport.Count}";
                string msgExcept = Lang.ReadResxBystrKey("ConfigUserListAlreadNoImported") + $"{total1 - listImport.Count}";
                // ItemsSource is reset to null before the new collection is assigned, so the grid
                // fully rebinds to listImport.
                buttonGrid.ItemsSource = null;
                buttonGrid.ItemsSource = listImport;

                string msgtip = importRow + "\r\n" + msgExcept;
                MessageBox.Show(msgtip, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (IndexOutOfRangeException ioor)
            {
                LogWrite.Add_log_unusual("xls文件读取发生IndexOutOfRangeException异常，异常信息：" + ioor.ToString());
                MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual("xls文件读取发生Exception异常，异常信息：" + ex.ToString());
                MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Exports the rows of buttonGrid through ExportTableHelper. It builds a Windows Forms
        /// ListView whose headers come from the grid columns and whose rows come from the
        /// ButtonInfo items, with a layout and title that depend on the connection type.
        /// </summary>
        private void btnExportButtonFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int rowCount1 = 0;
                int colCount = 0;
                int rowCount = 0;
                int colCount1 = 0;
                var list = buttonGrid.ItemsSource as ObservableCollection<ButtonInfo>;
                var btn = buttonGrid;

                // A missing collection becomes an empty one, so an export with no rows still goes
                // ahead and produces headers only.
                if (list == null) list = new ObservableCollection<ButtonInfo>();
                string title = Lang.ReadResxBystrKey("CartList_String14");

                if (list == null)
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String36");
                    MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                rowCount1 = list.Count;
                colCount = btn.Columns.Count;

                if (colCount <= 0 && colCount1 <= 0)
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String36");
                    MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Exports with more than 65536 rows or 255 columns are refused with a message.
                // These bounds match the sheet size of the legacy .xls format that the NPOI HSSF
                // types write.
                if (rowCount1 > 65536 || rowCount > 65536)
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String37");
                    MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (colCount > 255 || colCount1 > 255)
                {
                    string msg = Lang.ReadResxBystrKey("ReportSearch_String37");
                    MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                int ColumsCount;
                ColumsCount = 0;
                ListView listView1 = new ListView();
                // Network layout: the first three grid columns get "(*)" appended to their
                // headers, marking ID, Build and Room. Every grid column becomes a 120-wide
                // ListView column.
                foreach (DataGridColumn item in btn.Columns)
                {
                    ColumsCount++;
                    if (ColumsCount == 1 || ColumsCount == 2 || ColumsCount == 3)
                    {
                        listView1.Columns.Add(item.Header.ToString() + "(*)", 120);
                    }
                    else
                    {
                        listView1.Columns.Add(item.Header.ToString(), 120);
                    }
                }

                // Each row gets ID, Build and Room followed by thirteen empty cells, sixteen cells
                // in all, so blank columns follow the data in the export.
                foreach (var item in list)
                {
                    ListViewItem lt = new ListViewItem();
                    lt.SubItems.Clear();
                    lt.SubItems[0].Text = item.ID.ToString();
                    lt.SubItems.Add(item.Build);
                    lt.SubItems.Add(item.Room);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    lt.SubItems.Add(string.Empty);
                    listView1.Items.Add(lt);
                }

                // widthlist is passed to the export helper for both layouts, unchanged.
                List<int> widthlist = new List<int> { 40, 40, 40, 40, 20, 20, 20, 20, 20, 20, 20, 20, 20 };

                // In USB mode the ListView built above is replaced. Only grid columns 1 and 3 are
                // kept and both are marked "(*)", and each row holds ID and Room followed by
                // twelve empty cells.
                if (mainVM.CurrentConnectTypeEnum == ComEnum.ConnectTypeEnum.USB)
                {
                    listView1 = new ListView();
                    ColumsCount = 0;
                    foreach (DataGridColumn item in btn.Columns)
                    {
                        ColumsCount++;
                        if (ColumsCount == 1 || ColumsCount == 3)
                        { listView1.Columns.Add(item.Header.ToString() + "(*)", 120); }
                    }

                    foreach (var item in list)
                    {
                        ListViewItem lt = new ListViewItem();
                        lt.SubItems.Clear();
                        lt.SubItems[0].Text = item.ID.ToString();
                        lt.SubItems.Add(item.Room);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        lt.SubItems.Add(string.Empty);
                        listView1.Items.Add(lt);
                    }
                    // If the localized title lookup returns null, an empty title is used.
                    // printExportCardFileResult reports the string returned by the helper.
                    string tmp = ExportTableHelper.ExportListViewSave(listView1, widthlist, Lang.ReadResxBystrKey("lblButtonMappingTable") ?? "", "");
                    printExportCardFileResult(tmp);
                }
                else
                {
                    string tmp = ExportTableHelper.ExportListViewSave(listView1, widthlist, Lang.ReadResxBystrKey("lblButtonMappingTableOnIPSystem") ?? "", "");
                    printExportCardFileResult(tmp);
                }
            }
            catch (Exception ex)
            {
                // Export errors are only logged. No message is shown to the user.
                LogWrite.Add_log_unusual($"【导出错误】{ex}");
            }
        }




        /// <summary>
        /// Downloads the button mapping in buttonGrid to the device. Over a wire connection it
        /// sends one address command per row with a progress dialog. Otherwise it runs
        /// SysDownButtonLoad over the selected serial port.
        /// </summary>
        public async void btnDownButtonFile_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (mainVM.CurrentConnectTypeEnum == ComEnum.ConnectTypeEnum.Wire)
            {
                if (!CheckWireAndDeviceConnet()) return;


                var list = buttonGrid.ItemsSource as ObservableCollection<ButtonInfo>;
                string msg = Lang.ReadResxBystrKey("UsernameAreYouSureDownloader");
                string tip = Lang.ReadResxBystrKey("menuVerifytPassword");
                MessageBoxResult result = MessageBox.Show(msg, tip, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The device must list a "Button Addr" command form in custom_cmd_list. If
                    // neither form is present, the function is reported as unsupported before the
                    // grid contents are checked.
                    if (custom_cmd_list != null && (custom_cmd_list.Contains("Button Addr(xxx-xxxx):") || custom_cmd_list.Contains("Button Addr(xx-xxx-xxxx):")))
                    {

                    }
                    else
                    {
                        string msg123 = Lang.ReadResxBystrKey("msgFunctionNotSupport");

                        MessageBox.Show(msg123);
                        return;
                    }
                    if (list == null || list.Count <= 0)
                    {
                        string title = Lang.ReadResxBystrKey("StorageFull");
                        string msg123 = Lang.ReadResxBystrKey("SysUpLoadNoTable");
                        MessageBox.Show(f, msg123, title, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    int cnt = list.Count;
                    ProgressMonitor dialog = new ProgressMonitor(f, Lang.ReadResxBystrKey("msgDownKeyConfig"), String.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "0/{0}", cnt), 0, cnt);
                    dialog.setMillisToDecideToPopup(0);
                    dialog.setProgress(0);
                    dialog.Show();
                    try
                    {
                        int index = 0;
                        // Rows are sent one at a time in grid order. The first failed send shows
                        // its error and stops, so the rows before it stay on the device.
                        foreach (ButtonInfo item in list)
                        {
                            string cmd = string.Empty;

                            // DKW_TwoPlace devices take the three-part form. For example, ID "5",
                            // Build "12", Room "301" becomes "Button
                            // Addr(xx-xxx-xxxx):05-012-0301". Padding only widens, so longer
                            // values are sent as they are.
                            if (udpCurrentDevice.Equip.EType == ManagerCenter.Cls.Equipment.Equipment_Type.DKW_TwoPlace)
                            {
                                string keyNum = item.ID.PadLeft(2, '0');
                                string keyBulid = item.Build.PadLeft(3, '0');
                                string houseNum = item.Room.PadLeft(4, '0');
                                cmd = $"Button Addr(xx-xxx-xxxx):{keyNum}-{keyBulid}-{houseNum}";
                            }
                            else
                            {
                                // Other devices take the two-part form. The room is zero-padded to
                                // 4 digits only when it is all digits. For example, ID "7", Room
                                // "101" becomes "007-0101", while Room "A1" is sent as "A1".
                                string keyNum = item.ID.PadLeft(3, '0');
                                string houseNum = item.Room;
                                Regex hasNumbers = new Regex(@"^\d+$");

                                if (hasNumbers.IsMatch(item.Room))
                                {
                                    houseNum = item.Room.PadLeft(4, '0');
                                }

                                cmd = $"Button Addr(xxx-xxxx):{keyNum}-{houseNum}";
                            }

                            // The connection is rechecked before every send, so a dropped link
                            // stops the loop with the usual prompt.
                            if (!CheckWireAndDeviceConnet())
                            {

                                return;
                            }

                            bool resultSend = await do_custom_cmdAsync(udpCurrentDevice, port, cmd);
                            if (resultSend)
                            {
                                string str = string.Format(Lang.ReadResxBystrKey("75"), cmd);
                                toolStripStatusLabel2.Content = str;
                            }
                            else
                            {
                                string str = String.Format(Lang.ReadResxBystrKey("57"), cmd);
                                toolStripStatusLabel2.Content = str;
                                MessageBox.Show(str);
                                return;
                            }

                            // Progress is updated after each successful send. Cancel is checked
                            // only after the current row is sent, so that row still reaches the
                            // device.
                            string note = String.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "{0}/{1}", index + 1, cnt);
                            dialog.setNote(note);
                            dialog.setProgress(index + 1);
                            if (dialog.isCanceled())
                            {
                                return;
                            }
                            index++;
                        }
                    }
                    finally
                    {
                        // The dialog stays visible for 1500 ms and is then closed, unless the user
                        // cancelled it. The success message below is reached only when the loop
                        // finished without returning.
                        if (!dialog.isCanceled()) { System.Threading.Thread.Sleep(1500); dialog.Close(); }
                    }
                    string str2 = Lang.ReadResxBystrKey("msgDownloadSuccessful");
                    toolStripStatusLabel2.Content = str2;
                    MessageBox.Show(str2);
                }
            }
            else
            {
                var list = buttonGrid.ItemsSource as ObservableCollection<ButtonInfo>;
                string msg = Lang.ReadResxBystrKey("UsernameAreYouSureDownloader");
                string tip = Lang.ReadResxBystrKey("menuVerifytPassword");
                MessageBoxResult result = MessageBox.Show(msg, tip, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    string com = cboPorts.Text;
                    // The serial path needs a port name in cboPorts and a usable port from
                    // setSerialPort before the flag is set to "use" and the download starts.
                    if (!CheckIsSelectComPort())
                    {
                        string msg123 = Lang.ReadResxBystrKey("UserListComNoExist");
                        string tip123 = Lang.ReadResxBystrKey("CartList_String14");
                        MessageBox.Show(f, msg123, tip123, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    var server = new SerialOperate();
                    int resultSetSerialPort = server.setSerialPort(cboPorts.Text);
                    if (!checkSeriportIsCanOperate(resultSetSerialPort)) return;


                    SysDownButtonLoad down = new SysDownButtonLoad(list, 0xff);
                    ConfigUserList.ComUserdInConfig = "use";
                    await down.runAsync();
                }
            }
        }

        #endregion


        #region Fun (Functions)

        /// <summary>
        /// Returns true only when udpConnect_flag is set and udpCurrentDevice is not null. Both
        /// false cases show the same prompt to connect first.
        /// </summary>
        public bool CheckWireAndDeviceConnet()
        {
            if (udpConnect_flag)
            {
                if (udpCurrentDevice == null)
                {
                    MessageBox.Show(str_Please_connect_first);
                    return false;
                }
            }
            else
            {
                MessageBox.Show(str_Please_connect_first);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same test as CheckWireAndDeviceConnet but shows no message, for callers that
        /// handle the false case themselves.
        /// </summary>
        public bool CheckWireAndDeviceConnetNoMessageBox()
        {
            if (udpConnect_flag)
            {
                if (udpCurrentDevice == null)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when cboPorts holds a non-empty port name. It does not check whether
        /// that port exists or can be opened.
        /// </summary>
        public bool CheckIsSelectComPort()
        {
            string Operate_com = cboPorts.Text;

            if (string.IsNullOrEmpty(Operate_com))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
