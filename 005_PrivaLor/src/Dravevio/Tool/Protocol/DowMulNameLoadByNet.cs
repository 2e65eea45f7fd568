/*
 * Builds a name-list package from user records and uploads it to a device over TFTP; it can also
 * upload any given file to the current device under the remote name ipcameralist.json. RunAsync
 * works through these steps: it rebuilds a name_list folder under the application base directory,
 * copies each user's picture found next to cardFilePath into its img subfolder, writes the
 * qualifying users as JSON to conf.json, zips the folder, passes the zip through TftpFile.Encrypt
 * into name_list.cnf, and uploads that file on port 6973. Both upload paths block a worker task on
 * TransferFinishedEvent, which the finished and error handlers set. Only the finished handler sets
 * transferFlag, so that flag carries the result. The dialog field is shared by the run methods and
 * the handlers, so the handlers report to whichever dialog the latest run created.
 */
using PrivaLor.Server;
using LightningUpgrade;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Linq;
using PrivaLor.Model;
using Tftp.Net;
using PrivaLor.Util;
using System.Runtime.Remoting.Lifetime;
using System.Net.Sockets;
using System.Net;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class DowMulNameLoadByNet
    {
        PrivaLor.Model.DEV_INFO device;
        List<UserInfo> Threadtable = null;
        private string cardFilePath;
        private ProgressMonitor dialog;
        private bool transferFlag = false;
        /// <summary>
        /// Auto-reset, so each Set releases one waiting WaitOne and the event re-arms for the next
        /// transfer.
        /// </summary>
        private AutoResetEvent TransferFinishedEvent = new AutoResetEvent(false);
        public DowMulNameLoadByNet(List<UserInfo> table, PrivaLor.Model.DEV_INFO dEV_INFO, string cardFilePath)
        {
            this.Threadtable = table;
            this.device = dEV_INFO;
            this.cardFilePath= cardFilePath;
        }
        public string ErrorMsg { get; set; }

        public async Task<bool> RunAsync()
        {
            // An empty table returns true before any dialog, folder or device work.
            int cnt = Threadtable.Count;
            if (cnt == 0)
                return true;
            dialog = new ProgressMonitor(MainFrame.f,
                        Lang.ReadResxBystrKey("msgBeingProcessedImages"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "0/" + "{0}", cnt),
                       0, cnt);
            dialog.setMillisToDecideToPopup(0);
            dialog.setProgress(0);

            dialog.Show();
            try
            {
                var basePath = AppDomain.CurrentDomain.BaseDirectory;
                var name_listPath = basePath+"/name_list";
                var name_list_img_Path = basePath + "/name_list/img";
                var filename_name_listZip = basePath + "/name_list.zip";
                var filename_name_listCnf = basePath + "/name_list.cnf";
                var confJsonPath = basePath + "/name_list/conf.json";
                //清除目录
                if (Directory.Exists(name_listPath))
                {
                    // The existence checks below recreate name_list and img whether or not this
                    // delete removed the folder itself.
                    new FileHelper().DeleteFile(name_listPath);
                }
                //创建目录
                if (!Directory.Exists(name_listPath))
                {
                    Directory.CreateDirectory(name_listPath);
                }
                if (!Directory.Exists(name_list_img_Path))
                {
                    Directory.CreateDirectory(name_list_img_Path);
                }
                //处理图片
                if (!string.IsNullOrEmpty(cardFilePath) && File.Exists(cardFilePath))
                {
                    FileInfo fileInfo = new FileInfo(cardFilePath);
                    // The bar is rescaled to the number of users with a picture name. Users whose
                    // file is missing still advance the count.
                    var nameCount = Threadtable.Where(d => !string.IsNullOrEmpty(d.UserName2)).Count();
                    if (nameCount>0)
                    {
                        dialog.SetTitle(ResxEdit.Lang.ReadResxBystrKey("msgBeingProcessedImages"));
                        dialog.setProgressMaximum(nameCount);
                        dialog.setProgress(0);
                        int dealCount = 0;
                        foreach (var item in Threadtable)
                        {
                            // Cancel is checked before each picture. Returning here skips
                            // packaging and upload, and the finally leaves the canceled dialog
                            // open.
                            if (dialog.isCanceled())
                            {
                                return false;
                            }
                            if (string.IsNullOrEmpty(item.UserName2))
                            {
                                continue;
                            }
                            // Each picture is handled on a worker task, but the task is awaited
                            // before the next one starts. Pictures are therefore processed one at
                            // a time, and dealCount is never updated by two tasks at once.
                            await Task.Factory.StartNew(() =>
                            {
                                var img = fileInfo.Directory?.ToString() + "/" + item.UserName2;
                                if (File.Exists(img))
                                {
                                    FileInfo file = new FileInfo(img);
                                    // The copy is named by user ID, so ID 12 becomes /img/12.jpg.
                                    // That relative path is what is written into conf.json.
                                    var images = "/img/" + item.ID + ".jpg";
                                    File.Copy(img, name_listPath + images, true);
                                    PictureDealHelper.CompressImage(img, name_listPath + images, 90, 16, true);
                                    item.ImagePath = images;
                                }
                                dealCount++;
                                dialog.setNote(string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "{1}/{0}", nameCount, dealCount));
                                dialog.setProgress(dealCount);
                            });
                        }
                    }
                }
                List<TftpNameModel> tftpNames = new List<TftpNameModel>();
                // Only users with both UserName1 and PhysicalAddress are listed. Their ID must
                // parse as an int, or the whole run fails with the parse message.
                foreach (var item in Threadtable)
                {
                    if (!string.IsNullOrEmpty(item.UserName1) && !string.IsNullOrEmpty(item.PhysicalAddress)) {
                        TftpNameModel tftpNameModel = new TftpNameModel()
                        {
                            index = int.Parse(item.ID),
                            devType = "IS",
                            name = item.UserName1,
                            img = item.ImagePath,
                            room = item.PhysicalAddress,
                            logicalAddress = item.LogicAddress,
                            userCard = item.CardNumStr,
                            userPassword = item.UserPwd
                        };
                        tftpNames.Add(tftpNameModel);
                    }
                }
                // If nobody qualifies, true is returned without writing conf.json or contacting
                // the device.
                if (tftpNames.Count==0) 
                    return true;
                var conf = JsonConvert.SerializeObject(tftpNames);
                File.WriteAllText(confJsonPath, conf);
                // Any older zip is removed before ZipFloClass writes a new one at the same path.
                if (File.Exists(filename_name_listZip))
                {
                    File.Delete(filename_name_listZip);
                }
                new ZipFloClass().ZipFile(name_listPath, filename_name_listZip);
                // The upload sends the .cnf file produced by TftpFile.Encrypt, not the zip.
                TftpFile.Encrypt(filename_name_listZip, filename_name_listCnf);
                // WaitOne below has no timeout, so this task ends only when the finished or error
                // handler sets the event.
                Task<bool> t_downFile = Task<bool>.Factory.StartNew(() =>
                {
                    TftpClient tftpClient = new TftpClient(IPAddress.Parse(device.IP), 6973);
                    ITftpTransfer transfer = tftpClient.Upload("name_list.cnf");
                    // Handlers are attached before Start so they are in place for the transfer's
                    // first events.
                    transfer.OnProgress += new TftpProgressHandler(transfer_OnProgress);
                    transfer.OnFinished += new TftpEventHandler(transfer_OnFinshed);
                    transfer.OnError += new TftpErrorHandler(transfer_OnError);
                    using (FileStream fs = new FileStream(filename_name_listCnf, FileMode.Open, FileAccess.Read))
                    {
                        dialog.SetTitle(ResxEdit.Lang.ReadResxBystrKey("msgBeingDownNameList"));
                        // For the upload phase the bar is rescaled to the file size in bytes; the
                        // int cast limits that to files under 2 GB.
                        dialog.setProgressMaximum((int)fs.Length);
                        dialog.setProgress(0);
                        var log = "Transfer stat. TotalBytes: " + (int)fs.Length;
                        LogWrite.Add_log_common(log);
                        transfer.Start(fs);
                        TransferFinishedEvent.WaitOne();
                    }
                    return transferFlag;
                });
                // The result comes from transferFlag, set by the finished handler, and a cancel
                // during the upload turns it into false.
                bool resullt = await t_downFile;
                if (dialog.isCanceled())
                {
                    return false;
                }
                return transferFlag;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                return false;
            }
            finally
            {
                if (!dialog.isCanceled())
                {
                    dialog.Close();
                }
            }
        }


        /// <summary>
        /// Moves the bar to the bytes sent so far and rewrites the note as sent/total, using the
        /// maximum set before Start. Example: 4096 of 10000 bytes gives a note ending in
        /// 4096/10000.
        /// </summary>
        void transfer_OnProgress(ITftpTransfer transfer, TftpTransferProgress progress)
        {
            LogWrite.Add_log_common("Transfer running. Progress: " + progress);
            dialog.setNote("Transfer running. Progress: " + progress);
            dialog.setProgress((int)progress.TransferredBytes);
            dialog.setNote(string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "{1}/{0}", dialog.ViewModel.ProgressMaximum, (int)progress.TransferredBytes));
        }

        /// <summary>
        /// Logs the error and releases the waiting task without setting transferFlag.
        /// </summary>
        void transfer_OnError(ITftpTransfer transfer, TftpTransferError error)
        {
            LogWrite.Add_log_common("Transfer failed: " + error);
            dialog.setNote("Transfer failed: " + error);
            TransferFinishedEvent.Set();
        }

        /// <summary>
        /// This is the only place transferFlag becomes true, and it is set before the event so the
        /// released task reads the success.
        /// </summary>
        void transfer_OnFinshed(ITftpTransfer transfer)
        {
            LogWrite.Add_log_common("Transfer succeeded.");
            dialog.setNote("Transfer succeeded.");
            transferFlag = true;
            TransferFinishedEvent.Set();
        }

        /// <summary>
        /// The upload task is awaited, so the result reports whether the transfer succeeded.
        /// </summary>
        public async Task<bool> RunSendFile(string filename)
        {
            try
            {
                int cnt = 100;
                if (cnt == 0)
                    return true;
                // The initial range of 100 is replaced by the file size once the file is opened.
                dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("2023121903"), "", 0, cnt);
                dialog.setMillisToDecideToPopup(0);
                dialog.setProgress(0);

                dialog.Show();
                Task<bool> t_downFile = Task<bool>.Factory.StartNew(() =>
                {
                    // This path targets MainFrame.CurrentDevice rather than the device given to
                    // the constructor, and stores the file remotely as ipcameralist.json whatever
                    // its local name.
                    TftpClient tftpClient = new TftpClient(IPAddress.Parse(MainFrame.CurrentDevice.IP), 6973);
                    ITftpTransfer transfer = tftpClient.Upload("ipcameralist.json");
                    transfer.OnProgress += new TftpProgressHandler(transfer_OnProgress);
                    transfer.OnFinished += new TftpEventHandler(transfer_OnFinshed);
                    transfer.OnError += new TftpErrorHandler(transfer_OnError);
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        dialog.SetTitle(ResxEdit.Lang.ReadResxBystrKey("2023121903"));
                        dialog.setProgressMaximum((int)fs.Length);
                        dialog.setProgress(0);
                        var log = "Transfer stat. TotalBytes: " + (int)fs.Length;
                        LogWrite.Add_log_common(log);
                        transfer.Start(fs);
                        TransferFinishedEvent.WaitOne();
                    }
                    return transferFlag;
                });
                return await t_downFile;
            }
            catch (Exception)
            {
                // Any exception, including a missing local file rethrown by the awaited task,
                // returns false without setting ErrorMsg.
                return false;
            }
            finally
            {
                if (!dialog.isCanceled())
                {
                    dialog.Close();
                }
            }
        }
    }
}
