/*
 * Event handlers of the main window that send settings to a connected device and push a folder of
 * resources to it. The unlock radio buttons send a serial command and wait for a reply, and undo
 * the check if no success byte comes back. The relay button sends a text command built from two
 * combo boxes. The resource push resets the shared HttpService.RequestCount, starts the push, and
 * counts incoming requests against the number of files in the folder. The browse button fills
 * ResourcePath, which the push reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Tftp.Net;
using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool.Protocol;
using PrivaLor.Model;
using PrivaLor.Update;
using ICSharpCode.SharpZipLib.Zip;
using PrivaLor.Util;
using System.Windows.Media.TextFormatting;
using PrivaLor.Views;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using System.ComponentModel;
using System.Windows.Ink;
using System.Security.Cryptography;
using System.Runtime.Remoting.Messaging;
using Newtonsoft.Json.Linq;
using PrivaLor.Server;
using NPOI.SS.Formula.Functions;
using NPOI.OpenXmlFormats.Dml;
using NPOI.SS.Formula.Eval;

namespace PrivaLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainFrame : Window
    {

        /// <summary>
        /// Static, so every MainFrame instance reads and writes the same dictionary.
        /// </summary>
        public static Dictionary<string, string> DeviceNameReplaceDc = new Dictionary<string, string>();


        /// <summary>
        /// A struct, so assigning it copies all five flags rather than sharing them.
        /// </summary>
        private struct operateConfig
        {
            /// <summary>
            /// 串口开关
            /// </summary>
            public bool serialSwitch;
            /// <summary>
            /// 是否停止接收
            /// </summary>
            public bool stopReceive;
            /// <summary>
            /// 是否收到16进制数
            /// </summary>
            public bool receiveHex;
            /// <summary>
            /// 是否发送16进制数
            /// </summary>
            public bool sendHex;
            /// <summary>
            /// 是否将校验和添加到16进制的发送数据中
            /// </summary>
            public bool autoAddCheckSumToHex;
        }


        /// <summary>
        /// 设置IP开关状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnlockSetting_RadioButton_Checked(object sender, RoutedEventArgs e)
        {

            string portName = cboPorts.Text;
            // An empty port name stops here, before any serial port is opened.
            if (string.IsNullOrEmpty(portName))
            {
                MessageBox.Show(MainFrame.f, Lang.ReadResxBystrKey("UserListComNoExist"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            SerialOperate serialOperate = new SerialOperate();
            int result = serialOperate.setSerialPort(cboPorts.Text);
            // The code returned by setSerialPort decides whether the port can be used. If it
            // cannot, the method returns before sending anything.
            if (!checkSeriportIsCanOperate(result))
            {
                return;
            }

            var radioButton = (System.Windows.Controls.RadioButton)sender;
            string tag = radioButton.Tag.ToString();
            // The Tag text is parsed as an int and then cast to byte, so a tag of "3" becomes
            // 0x03. Values above 255 keep only their low byte.
            var index = (byte)int.Parse(tag);
            var content = new byte[] { 0x02, 0x00, 0x2B, 0x01/*设置*/, index };
            SerialOperate.sendMsg(0x51, WelnonorCMD.DestAdd, content, 0x88);
            // Waits for a reply keyed 0xD1, with a limit of 500. A null result means no matching
            // reply arrived and is treated as a failure.
            var sendCode = AssignProtocol_M.getKeyValue(0xD1, 500, new TimeSpanHelper().GetTimeSpanReturnInt64());
            if (sendCode == null)
            {
                radioButton.IsChecked = false;
                MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Byte 15 of the reply carries the outcome, and only 0x01 counts as success.
            var backResult = sendCode.Data[15];
            if (backResult == 0x01)
            {
                MessageBox.Show(Lang.ReadResxBystrKey("ComSetSucces"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Unchecking keeps the radio button from showing a setting the device refused.
                radioButton.IsChecked = false;
                MessageBox.Show(Lang.ReadResxBystrKey("operateFail"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnRelatedRelay_Click(object sender, RoutedEventArgs e)
        {
            //当前对话框为yes No的对话框
            MessageBoxResult result = MessageBox.Show(Lang.ReadResxBystrKey("msgAreYouSure"), Lang.ReadResxBystrKey("menuMessageTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;
            // The target device comes from the Tag of cboDestIP. The Tag is null, or of another
            // type, when no device is set.
            DEV_INFO dev = cboDestIP.Tag as DEV_INFO;
            if(dev == null)
            {
                MessageBox.Show(Lang.ReadResxBystrKey("43"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Doubled braces in the interpolated string become literal braces. With Relay1 "A" and
            // Relay2 "B" this sends Relay:{"Relay1":"A","Relay2":"B"}, and a null SelectedValue
            // gives empty quotes.
            do_custom_cmd(dev, MainFrame.port, $"Relay:{{\"Relay1\":\"{RelatedRelay1ComboBox.SelectedValue}\",\"Relay2\":\"{RelatedRelay2ComboBox.SelectedValue}\"}}");
        }

        private async void PushResource_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ResourcePath.Text) || !Directory.Exists(ResourcePath.Text))
            {
                MessageBox.Show(Lang.ReadResxBystrKey("2023121907"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DEV_INFO dev = cboDestIP.Tag as DEV_INFO;
            if (dev == null)
            {
                MessageBox.Show(Lang.ReadResxBystrKey("43"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!CheckWireAndDeviceConnet())
                return;

            // The counter is reset so that the comparison below counts only requests from this
            // push.
            HttpService.RequestCount = 0;

            var path = ResourcePath.Text;
            var destIp = dest_ip;
            LoadingDialog loading = new LoadingDialog();
            loading.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            loading.Width = 200;
            loading.Height = 20;
            loading.WindowStyle = WindowStyle.None;
            loading.ResizeMode = ResizeMode.NoResize;

            // The modal dialog is queued from a background task, so this handler is not held up by
            // ShowDialog. The dialog appears once the UI thread yields at the first await.
            Task.Run(() => { this.Dispatcher.Invoke(() => { loading.ShowDialog(); }); });

            // 将文件推送到share/resource内
            Send_Message send_Message = Send_Message.CreateInstance();
            BribeliaPushResorce send = new BribeliaPushResorce();

            // The returned string carries an error message, and a null or empty string means the
            // push started.
            string error = send.Screensaver(path, destIp);
            DirectoryInfo di = new DirectoryInfo(path);

            // GetFiles lists only the top level of the folder, so files in subfolders are not
            // counted.
            FileInfo[] files = di.GetFiles();

            // Waits one second per file, so five files give a five-second wait and an empty folder
            // gives none.
            await Task.Delay(files.Length * 1000);

            loading.Close();
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            int awaitTime = 60;

            // Polls once a second until the request count equals the file count. awaitTime counts
            // from 60 down and the loop breaks at -1, giving at most 61 polls.
            while (HttpService.RequestCount != files.Length)
            {
                if (awaitTime < 0)
                    break;
                awaitTime--;
                await Task.Delay(1000);
            }
          

            var success = $"{Lang.ReadResxBystrKey("2024011801")}:{HttpService.RequestCount}";
            // Anything not counted is reported as a failure. With 5 files and 3 requests, the
            // message shows 3 successes and 2 failures.
            var err = $"{Lang.ReadResxBystrKey("2024011802")}:{files.Length - HttpService.RequestCount}";

            MessageBox.Show(success + "\n" + err, Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ResourcePathBut_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "Please select a folder";
            // ResourcePath changes only when the user confirms a folder with OK.
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = folderDialog.SelectedPath;
                ResourcePath.Text = path;
            }
        }

    }
}
