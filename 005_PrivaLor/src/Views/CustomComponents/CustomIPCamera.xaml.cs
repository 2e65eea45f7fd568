/*
 * Lets the user view, load, save and send an IP camera list held as JSON text in JsonTextBlock.
 * Import and export move that text to and from a local .json file. Both record the chosen path in
 * filePath, and the download handler needs that path before it hands it to
 * BribeliaPushResorce.PublishResource for the current device. Reading from the device sends a UDP
 * request and waits for Send_Message.isReadFinish to become true. It then shows
 * Resources\MonitorList.json from the application folder.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ManagerCenter.Confige;
using ManagerCenter.Data;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrivaLor.Server;
using PrivaLor.Update;

namespace PrivaLor.Views.CustomComponents
{
    /// <summary>
    /// CustomIPCamera.xaml 的交互逻辑
    /// </summary>
    public partial class CustomIPCamera : UserControl
    {
        /// <summary>
        /// Last path picked in the import or export dialog. It is empty until one of them is
        /// confirmed, and the download handler refuses to run while it is empty.
        /// </summary>
        private string filePath = "";

        public CustomIPCamera()
        {
            InitializeComponent();
        }

        public void ClearTextBlock()
        {
            JsonTextBlock.Text = "";
            JsonTextBlock.Text = string.Empty;
        }

        private void btnExportButtonFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                {
                    Filter = "json file(*.json)|*.json",
                    DefaultExt = "json"
                };

                if (saveFileDialog.ShowDialog() != true)
                    return;

                filePath = saveFileDialog.FileName;
                if (String.IsNullOrEmpty(filePath))
                {
                    return;
                }

                // Writes the text exactly as shown and overwrites any existing file. I/O errors
                // are only logged and are not shown to the user.
                File.WriteAllText(filePath, JsonTextBlock.Text);
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(string.Format("【导入文件信息】{0}", ex));
            }
        }

        private void btnImportButtonFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "(*.json)|*.json";
            if (dialog.ShowDialog() != true)
                return;
            // The path is stored before reading, so it stays set for the download handler even
            // when the read below fails and the text block keeps its old content.
            filePath = dialog.FileName;
            try
            {
                string jsonText = File.ReadAllText(filePath);
                JsonTextBlock.Text = jsonText;
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(string.Format("【读取文件信息】{0}", ex));
            }
        }

        private void btnDownButtonFile_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                MessageBox.Show(Lang.ReadResxBystrKey("2023121906"));
                return;

            }
            // Only the path is passed on. Edits made in the text block after an import or export
            // reach that file only if they are exported again.
            Send_Message msg = Send_Message.CreateInstance();
            var resource = new BribeliaPushResorce();
            var result = resource.PublishResource(filePath, RemoteFileType.IpCamera, MainFrame.CurrentDevice.IP);
        }

        private async void btnUpButtonFile_Click(object sender, RoutedEventArgs e)
        {
            // A timeout of 10 gives up after eleven half-second polls, about 5.5 seconds after the
            // progress animation ends.
            await ReadIpCameraListAsync(MainFrame.CurrentDevice.IP, 10);
        }

        private async Task<bool> ReadIpCameraListAsync(string remoteIp, int outTime = 1)
        {
            bool state = false;
            ProgressMonitor dialog = null;
            try
            {
                // Cleared before the request goes out, so a finish flag left over from an earlier
                // read cannot end the wait below early.
                Send_Message.isReadFinish = false;
                string fileContent = "[]";

                byte[] CommonHead = new byte[42];
                byte[] sendBuff = new byte[100];
                // The request is the 42-byte common header built for this device followed by one
                // extra byte set to 1. That makes 43 bytes, sent to UDP port 8300.
                CommonHead = Header.header.CommonDataHead(remoteIp, 0x20, 0x15, 0x1);
                Array.Copy(CommonHead, sendBuff, 42);
                sendBuff[42] = Convert.ToByte(0x1);
                dialog = new ProgressMonitor(MainFrame.f, $"{Lang.ReadResxBystrKey("3")}...", "", 0, 100);
                dialog.setMillisToDecideToPopup(0);
                dialog.setProgress(0);
                dialog.Show();

                if (!MainFrame.f.CheckWireAndDeviceConnet())
                {
                    return state;
                }

                Send_Message msg = Send_Message.CreateInstance();
                Send_Message.CreatUdpBuff(sendBuff, 43, remoteIp, 8300, 1, 3000);

                // The bar advances on a timer, not on received data: 100 every 10 ms up to the
                // larger of 1000 and fileAllLength. With a small or zero length this takes ten
                // steps, about 100 ms.
                int total = 0;
                long len = Send_Message.fileAllLength < 1000 ? 1000 : Send_Message.fileAllLength;
                while (total < len)
                {
                    total += 100;
                    dialog.setProgress(total);
                    dialog.setNote("");
                    await Task.Delay(10);
                }

                // Each poll waits 500 ms and spends one unit of outTime, and the read fails once
                // outTime drops below zero. So the default of 1 allows two polls, and on failure
                // the view shows an empty JSON array.
                while (!Send_Message.isReadFinish)
                {
                    await Task.Delay(500);
                    Console.WriteLine($"isReadFinish={Send_Message.isReadFinish}");
                    outTime--;
                    if (outTime < 0)
                    {
                        dialog.Close();
                        JsonTextBlock.Text = fileContent;
                        MessageBox.Show(Lang.ReadResxBystrKey("msgReadFailure"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return state;
                    }
                }
                dialog.Close();
                //把json转成字符串显示
                string tmppath = AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\MonitorList.json";
                // If the device reports completion but the file is missing, "[]" is shown together
                // with the success message.
                if (File.Exists(tmppath))
                {
                    fileContent = File.ReadAllText(tmppath);
                }
                JsonTextBlock.Text = fileContent;
                MessageBox.Show(Lang.ReadResxBystrKey("msgReadSuccess"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return state;
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(string.Format("【异常信息】{0}", ex));
                MessageBox.Show(Lang.ReadResxBystrKey("msgReadFailure"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return state;
            }
            finally
            {
                // Closes the dialog on every exit, including the early return after a failed
                // connection check and exceptions, unless the user cancelled it.
                if (dialog != null && !dialog.isCanceled())
                {
                    dialog.Close();
                }
            }
        }
    }
}
