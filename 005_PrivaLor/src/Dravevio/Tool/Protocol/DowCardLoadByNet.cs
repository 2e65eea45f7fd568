/*
 * Sends each user's first card number to a device as one UDP register request at a time, and shows
 * progress in a cancelable dialog. RunAsync walks the table in order. For every entry it builds a
 * CardRegisterServer aimed at the device's IP, gives it a reply callback, and then waits up to one
 * second on a per-entry event. The callback sets a local success flag when a reply carries a
 * single accepted status byte, and then signals the event. The result is true only when every
 * entry got an accepted reply. ErrorMsg is filled only by an exception and is cleared on cancel.
 */
using PrivaLor.Server;
using LightningUpgrade;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Linq;
using PrivaLor.Model;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class DowCardLoadByNet
    {
        PrivaLor.Model.DEV_INFO device;
        /// <summary>
        /// Entries are read in order. Each one needs at least one card number string that parses as
        /// a uint; otherwise the run fails with that exception's message.
        /// </summary>
        ObservableCollection<UserInfo> Threadtable = null;
        public DowCardLoadByNet(ObservableCollection<UserInfo> table,PrivaLor.Model.DEV_INFO dEV_INFO)
        {
            this.Threadtable = table;
            this.device = dEV_INFO;
        }
        public string ErrorMsg { get; set; }

        public async Task<bool> RunAsync()
        {
            int cnt = Threadtable.Count;
            int downIndex = 0;
            // The progress range is 0 to the entry count. With an empty table cnt is 0, the loop
            // never runs, and true is returned after the dialog closes.
            ProgressMonitor dialog = new ProgressMonitor(MainFrame.f,
                        Lang.ReadResxBystrKey("SysDownLoadingUserCard"), string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "0/" + "{0}", cnt),
                       0, cnt);
            dialog.setMillisToDecideToPopup(0);
            dialog.setProgress(0);

            dialog.Show();
            try
            {
                Send_Message send_Message = Send_Message.CreateInstance();
                foreach (var item in Threadtable)
                {
                    bool state = false;
                    // Each entry gets its own event. A late reply for an earlier entry therefore
                    // signals that entry's already-disposed event, and the callback catches that,
                    // instead of releasing the current wait.
                    using (ManualResetEvent manualResetEvent = new ManualResetEvent(false))
                    {
                        string cardtype = "1";
                        // Only the first card number is sent. First throws on an empty list, and
                        // uint.Parse throws on text that is not a number or is out of range; both
                        // land in the catch below.
                        uint cardnum = uint.Parse(item.CardNumList.First());
                        uint sequence = 0;
                        byte[] lift = null;
                        string remoteIp = device.IP;
                        CardRegisterServer server = new CardRegisterServer(cardtype, cardnum, sequence, lift, remoteIp);
                        Send_Message.Udp_Pack_Delegate fun = (int sendtime) =>
                        {
                            if (sendtime == 4)
                            {
                            }
                        };
                        Send_Message.Udp_Pack_ReceiveSuccess fun_success = (Send_Message.UdpBuffer pack, string destip, byte[] buff, int len) =>
                        {
                            // Short or inconsistent replies are rejected. The packet must be at
                            // least 46 bytes, and byte 45 gives the count of status bytes starting
                            // at offset 46, which must fit within len. Example: len 47 with
                            // buff[45] = 1 passes, because 46 + 1 <= 47.
                            if (buff == null || len > buff.Length || len < 46 || 46 + buff[45] > len)
                            {
                                return;
                            }
                            // With exactly one status byte, codes 1, 2 or 3 count as accepted. Any
                            // other code still signals the event, so the entry fails at once
                            // instead of waiting out the timeout.
                            if (buff[45] == 1)
                            {
                                byte returnCode = buff[46];
                                if (returnCode == 1 || returnCode == 2 || returnCode == 3)
                                {
                                    state = true;
                                }
                                // The reply can arrive after the using block has disposed the
                                // event, so Set is guarded against ObjectDisposedException.
                                try { manualResetEvent.Set(); } catch (ObjectDisposedException) { }
                            }
                            else
                            {
                                // A reply whose status count is not one never signals the event,
                                // so the entry waits the full second and then fails.
                                int num = buff[45];
                                byte[] numArray = new byte[num];
                                Array.Copy(buff, 46, numArray, 0, num);
                            }
                            LogWrite.Add_log_common($"命令执行: destip={pack.remoteHost},magic={pack.magic},");
                        };
                        server.RegisterCardMethod(fun, fun_success);
                        // The wait runs on the thread pool, which keeps the thread that owns the
                        // dialog free. One second bounds each entry whether or not a reply comes.
                        await Task.Run(() =>
                        {
                            manualResetEvent.WaitOne(1000);
                        });
                        if (state) { }
                        else
                        {
                            // A timeout or a failure code stops the loop and the method
                            // returns false.
                            return false;
                        }
                        // Example: after the third of 10 entries, the note ends in "3/10" and the
                        // bar is at 3.
                        string str = string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + $"{downIndex + 1}" + "/" + "{0}", cnt);
                        dialog.setNote(str);
                        dialog.setProgress(downIndex + 1);
                        // Cancel is checked only after an entry finishes, so a request already
                        // sent still runs to its reply or timeout.
                        if (dialog.isCanceled())
                        {
                            ErrorMsg = null;
                            return false;
                        }
                        downIndex++;
                        lift = null;
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                return false;
            }
            finally
            {
                // A canceled dialog is not closed here. Otherwise the dialog is closed on every
                // exit from the try, including the early returns.
                if (!dialog.isCanceled())
                {
                    dialog.Close();
                }
            }
        }

    }
}
