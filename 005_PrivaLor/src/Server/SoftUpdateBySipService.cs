using PrivaLor.ComEnum;
using PrivaLor.Update;
using lib_sip_upgrade.Common;
using lib_sip_upgrade.Enum;
using lib_sip_upgrade.IServer;
using lib_sip_upgrade.Model;
using lib_sip_upgrade.Server;
using lib_sip_upgrade.Server.BaseUpgrade;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;


namespace PrivaLor.Server
{
    /// <summary>
    /// Pushes a firmware file to a device through the SIP upgrade library and drives the shared
    /// loading dialog from its events.
    /// </summary>
    public class SoftUpdateBySipService
    {
        public static async Task SoftUpdateBySip(string localIp, string remoteIp, string deviceId, string upadateFilePath, string fileName, string deviceName)
        {
            try
            {
                // A deviceId shorter than 16 characters is refused before any file is read. A null
                // deviceId throws and is reported through the catch below.
                if(deviceId .Length<16)
                {
                    MessageBoxResult result = MessageBox.Show(Lang.ReadResxBystrKey("2026020301"), Lang.ReadResxBystrKey("CartList_String14"), MessageBoxButton.OK);
                    return;
                }

                // The whole file is read into memory. Its byte count sets the progress bar maximum
                // and the size sent in the file metadata.
                byte[] fileBytes = File.ReadAllBytes(upadateFilePath);
                LoadingDialog loadingDialog = LoadingDialog.Instance;
                await loadingDialog.ShowLoadingDialogAsync();
                loadingDialog.SipProgressBar.Maximum = fileBytes.Length;

                ISipUpgradeServer sipUdpServer = SipUpgradeServer.Instance;
                // The handlers are removed before being added so repeated upgrades on the
                // singleton never stack duplicate handlers.
                sipUdpServer.NotifyTransferProcessEvent -= HttpUpgradeNotifyTransferProcessEvent;
                sipUdpServer.UpgradeMessageEvent -= UpgradeMessageEvent;
                sipUdpServer.NotifyTransferProcessEvent += HttpUpgradeNotifyTransferProcessEvent;//绑定当前升级中进度通知函数
                sipUdpServer.UpgradeMessageEvent += UpgradeMessageEvent;

                FileInfoModel file = new FileInfoModel
                {
                    fileMD5 = Md5Helper.ComputeHash(fileBytes, false),
                    fileName = fileName,
                    fileSize = fileBytes.Length,
                    fileType = SendTypeEnum.Firmware.ToString()
                };

                ProtocolModel protocolsItem = new ProtocolModel
                {
                    port = 8500.ToString(),
                    type = "http"
                };

                // Upgrade is not awaited. The outcome arrives later through UpgradeMessageEvent.
                sipUdpServer.Upgrade(localIp, remoteIp, "801801", upadateFilePath, deviceId, deviceName,file, protocolsItem);
            }
            catch (Exception error)
            {
                await LoadingDialog.Instance.SetResultValue(error.Message, EnumTransferResult.Failed, 0);
            }
        }

        //设备升级完成下位机通知消息
        private static async void UpgradeMessageEvent(string message, EnumTransferResult status, int outTime)
        {
            message = Lang.ReadResxBystrKey("ShowProgressBar_label1");
            if (status == EnumTransferResult.Failed)
            {
                string success = Lang.ReadResxBystrKey("2024011801") + ":0";
                string err = Lang.ReadResxBystrKey("2024011802") + ":1";
                message = success + "\n" + err;
               await LoadingDialog.Instance.CloseButVisible();
            }
            else if (status == EnumTransferResult.Success)
            {
                string success = Lang.ReadResxBystrKey("2024011801") + ":1";
                string err = Lang.ReadResxBystrKey("2024011802") + ":0";
                message = success + "\n" + err;
                await LoadingDialog.Instance.CloseButVisible();
            }

            await LoadingDialog.Instance.SetResultValue(message, status, outTime);
        }


        ///<summary>
        ///设备升级传输过程进度通知：
        /// </summary>
        /// <param name="token">升级标识</param>
        /// <param name="size">文件大小</param>
        /// <param name="process">当前进度</param>
        /// <returns></returns>
        public static bool HttpUpgradeNotifyTransferProcessEvent(string token, int size, int process)
        {
            LoadingDialog.Instance.SetProgressBarValue(process);
            LoadingDialog.Instance.SetResultValue(Lang.ReadResxBystrKey("ShowProgressBar_label1"), EnumTransferResult.Upgrading, SipUpgradeServer.communOutTime);
            return true;
        }

    }
}
