/*
 * Downloads card entries to a device in UDP batches of ten, after CardCommandServer.CardEmptyAsync
 * has succeeded for the chosen card type. RunAsync fills a reused batch list. It sends the batch
 * through MulCardRegisterServer when the batch reaches ten items or when the last item is added,
 * then waits up to ten seconds for the reply callback to signal. The shared state flag decides
 * both whether the loop goes on and what the method returns. A canceled dialog, an exception or an
 * unanswered batch ends the run early.
 */
using PrivaLor.Server;
using LightningUpgrade;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Linq;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class DowMulCardLoadByNet
    {
        PrivaLor.Model.DEV_INFO device;
        /// <summary>
        /// The count sets the progress range and decides which item triggers the final, possibly
        /// short, batch.
        /// </summary>
        List<RegisterCardParams> Threadtable = null;
        int cardtype;
        public DowMulCardLoadByNet(List<RegisterCardParams> table,PrivaLor.Model.DEV_INFO dEV_INFO, int cardtype)
        {
            this.Threadtable = table;
            this.device = dEV_INFO;
            this.cardtype = cardtype;
        }
        public string ErrorMsg { get; set; }

        public async Task<bool> RunAsync()
        {
            int cnt = Threadtable.Count;
            // An empty list succeeds at once, with no dialog and no CardEmptyAsync call.
            if (cnt == 0)
            {
                return true;
            }
            int downIndex = 0;
            ProgressMonitor dialog = new ProgressMonitor(MainFrame.f,
                        Lang.ReadResxBystrKey("SysDownLoadingUserCard"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "0/" + "{0}", cnt),
                       0, cnt);
            dialog.setMillisToDecideToPopup(0);
            dialog.setProgress(0);

            dialog.Show();
            try
            {
                Send_Message send_Message = Send_Message.CreateInstance();
                // This must succeed within three seconds before any batch is sent; a false result
                // ends the run with the download-failed message.
                bool result_cardEmpty = await new CardCommandServer().CardEmptyAsync(cardtype, device.IP, 3000);

                if (!result_cardEmpty)
                {
                    ErrorMsg = Lang.ReadResxBystrKey("msgDownloadFailed");
                    return false;
                }

                var totalCount = Threadtable.Count;
                List<RegisterCardParams> list_per = new List<RegisterCardParams>();
                int downCountPer = 10;//每次下10个
                int index = 0;
                bool state = false;//是否下完
                foreach (var item in Threadtable)
                {
                    // state is reset for every item, but only items that trigger a send can set
                    // it. The value from the last batch sent is the one returned.
                    state = false;

                    // The batch is cleared only when the next item arrives after a send, so
                    // list_per still holds the sent batch when downIndex is advanced.
                    if (list_per.Count >= downCountPer) 
                    {
                        list_per.Clear();
                    }
                    list_per.Add(item);
                    // Example with 23 entries: full batches go out at items 10 and 20, and item
                    // 23, being the last, sends the remaining 3 even though that batch is not
                    // full.
                    if (++index != totalCount)
                    {
                        if (list_per.Count < downCountPer) continue;
                    }


                    using (ManualResetEvent manualResetEvent = new ManualResetEvent(false))
                    {
                        uint sequence = 0;
                        byte[] lift = null;
                        string remoteIp = device.IP;
                        // ToArray copies the current batch, so later clearing of list_per does not
                        // change what this server was given.
                        MulCardRegisterServer server = new MulCardRegisterServer(list_per.ToArray(), cardtype, 0, sequence, remoteIp);
                        Send_Message.Udp_Pack_Delegate fun = (int sendtime) =>
                        {
                            if (sendtime == 4)
                            {
                            }
                        };
                        Send_Message.Udp_Pack_ReceiveSuccess fun_success = (Send_Message.UdpBuffer pack, string destip, byte[] buff, int len) =>
                        {
                            // This uses the same bounds check as the single-card sender: at least
                            // 46 bytes, and the status count in byte 45 must fit within len.
                            if (buff == null || len > buff.Length || len < 46 || 46 + buff[45] > len)
                            {
                                return;
                            }
                            if (buff[45] == 1)
                            {
                                byte returnCode = buff[46];
                                if (returnCode == 1 || returnCode == 2 || returnCode == 3)
                                {
                                    state = true;
                                }
                            }
                            else
                            {
                                int num = buff[45];
                                byte[] numArray = new byte[num];
                                Array.Copy(buff, 46, numArray, 0, num);
                                bool hasError = false;
                                // With several status bytes, one per card, the batch succeeds only
                                // if every byte is 1, 2 or 3. Example: 1,3,2 succeeds and 1,5,2
                                // fails. A count of 0 gives an empty array and so counts as
                                // success.
                                foreach (var item in numArray)
                                {
                                    if (item == 1 || item == 2 || item == 3)
                                    {

                                    }
                                    else
                                    {
                                        hasError = true;
                                        break;
                                    }
                                }
                                if (!hasError)
                                {
                                    state = true;
                                }
                            }
                            // Every well-formed reply signals, success or not. The IsClosed check
                            // skips Set once the using block has disposed the event.
                            if (!manualResetEvent.SafeWaitHandle.IsClosed)
                            {
                                manualResetEvent.Set();
                            }
                            LogWrite.Add_log_common($"命令执行: destip={pack.remoteHost},magic={pack.magic},");
                        };
                        server.RegisterCardMethod(fun, fun_success);
                        await Task.Run(() =>
                        {
                            // Each batch may take up to ten seconds before it is treated as
                            // unanswered.
                            manualResetEvent.WaitOne(10000);//下卡等待超时时间
                        });
                        // A failed batch breaks out with the no-answer message. state stays false,
                        // the remaining items are never sent, and the method returns false.
                        if (!state)
                        {
                            ErrorMsg = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                            break;
                        }
                        // The note and bar use downIndex before this batch is added. With 23
                        // entries they show 0, 10 and 20 after the three batches.
                        string str = string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + $"{downIndex}" + "/" + "{0}", cnt);
                        dialog.setNote(str);
                        dialog.setProgress(downIndex);
                        if (dialog.isCanceled())
                        {
                            ErrorMsg = null;
                            return false;
                        }
                        downIndex += list_per.Count;
                        lift = null;
                    }
                }
                return state;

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

    }
}
