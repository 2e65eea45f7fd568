/*
 * Reads a device's card table or name list back into the caller's list, in a handshake paced by
 * the static entry points CardCount, ReadCard and PerformStep. Each run creates two static events,
 * then sends a read request through CardCommandServer. It waits up to ten seconds for CardCount to
 * store the reported count and signal the first event, and up to ten seconds more for ReadCard to
 * signal the second. RunAsync then parses Resources\cardlist.bin into card entries.
 * RunNameListAsync instead unzips Resources\name_list.zip, parses conf.json, keeps the models in
 * tftpNameModels, and adds one entry per card number. The events, dialog and count are static, so
 * runs on different instances share them.
 */
using PrivaLor.Server;
using LightningUpgrade;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO.Compression;
using System.Drawing.Imaging;
using PrivaLor.Model;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class UpMulCardLoadByNet
    {
        PrivaLor.Model.DEV_INFO device;
        List<RegisterCardParams> Threadtable = null;
        int cardtype;
        /// <summary>
        /// Holds the last count passed to CardCount; it is not reset between runs.
        /// </summary>
        private static int cardCount = 0;
        private static ManualResetEvent manualResetEventReadCard;
        private static ManualResetEvent manualResetEventReadCard2002;
        private static ProgressMonitor dialog;
        public static List<TftpNameModel> tftpNameModels = new List<TftpNameModel>();
        /// <summary>
        /// Records the count and releases a pending count wait. When no run has created the event,
        /// only the count is kept.
        /// </summary>
        public static void CardCount(long filesequence, long filelength, int count)
        {
            UpMulCardLoadByNet.cardCount = count;
            if (manualResetEventReadCard2002 != null)
            {
                manualResetEventReadCard2002.Set();
            }
        }
        /// <summary>
        /// Shows chunk progress on the current run's dialog. Example: chunk 3 of 8 gives a note
        /// ending in 3/8 and a bar at 3. Nothing happens when no run owns a dialog.
        /// </summary>
        public static void PerformStep(int totalchunk, int chunknum)
        {
            if (UpMulCardLoadByNet.dialog is not null)
            {
                string str = string.Format(Lang.ReadResxBystrKey("SysDownLoadingCompled") + "{0}/{1}", chunknum, totalchunk);
                UpMulCardLoadByNet.dialog.setNote(str);
                UpMulCardLoadByNet.dialog.setProgress(chunknum);
            }
        }
        /// <summary>
        /// Releases the file wait of the current run; it does nothing when no run has created the
        /// event.
        /// </summary>
        public static void ReadCard()
        {
            if (UpMulCardLoadByNet.manualResetEventReadCard != null)
            {
                UpMulCardLoadByNet.manualResetEventReadCard.Set();
            }
        }
        public UpMulCardLoadByNet(List<RegisterCardParams> table, PrivaLor.Model.DEV_INFO dEV_INFO, int cardtype)
        {
            this.Threadtable = table;
            this.device = dEV_INFO;
            this.cardtype = cardtype;
        }
        public string ErrorMsg { get; set; }

        public async Task<bool> RunAsync()
        {
            // cnt is raised to 1 only for the dialog range. The caller's list itself is still
            // filled as normal.
            int cnt = Threadtable.Count;
            if (cnt == 0)
            {
                cnt = 1; 
            }
            int downIndex = 0;
            dialog = new ProgressMonitor(MainFrame.f,
                        Lang.ReadResxBystrKey("SysUpLoadingUserCard"), string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "0/" + "{0}", cnt),
                       0, cnt);
            dialog.setMillisToDecideToPopup(0);
            dialog.setProgress(0);

            dialog.Show();
            try
            {
                Send_Message send_Message = Send_Message.CreateInstance();
                // Both events exist before the read request goes out, so a callback arriving
                // during the request finds them in place.
                manualResetEventReadCard2002 = new ManualResetEvent(false);
                manualResetEventReadCard = new ManualResetEvent(false);
                bool result_cardRead = await new CardCommandServer().ReadDoorCardAsync(cardtype, device.IP, 10000);
                if (!result_cardRead)
                {
                    ErrorMsg = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                    return false;
                }
                //读卡表数量
                bool stateCount = false;
                // The using disposes the count event once the wait ends. The field is then nulled
                // so later CardCount calls skip Set.
                using (manualResetEventReadCard2002)
                {
                    await Task.Run(() =>
                    {
                        bool flag = manualResetEventReadCard2002.WaitOne(10000);
                        if (flag)
                        {
                            stateCount = true;
                        }
                    });
                }
                manualResetEventReadCard2002 = null;
                if (!stateCount)
                {
                    ErrorMsg = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                    return false;
                }
                // A reported count of zero ends the read with the no-table message, before any
                // wait for the file.
                if (cardCount == 0)
                {
                    ErrorMsg = Lang.ReadResxBystrKey("SysUpLoadNoTable");
                    return false;
                }
                bool state = false;
                using (manualResetEventReadCard)
                {
                    await Task.Run(() =>
                    {
                        bool flag = manualResetEventReadCard.WaitOne(10000);
                        if (flag)
                        {
                            state = true;
                        }
                    });
                }
                manualResetEventReadCard = null;
                if (state)
                {
                    // Parsed entries are appended to the caller's list, which keeps the entries it
                    // already had. A missing cardlist.bin throws from dealFile and is reported
                    // through ErrorMsg.
                    List<RegisterCardParams> list = dealFile();
                    foreach (var item in list)
                    {
                        Threadtable.Add(item);
                    }
                }
                // This is true whenever the file signal arrived, even if parsing produced no
                // entries.
                return state;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                return false;
            }
            finally
            {
                // The fields are copied and nulled before disposal so a late callback finds null.
                // On early returns the events were never disposed by the using blocks, so this is
                // where they are released; disposing an already-disposed event again is harmless.
                ManualResetEvent countEvent = manualResetEventReadCard2002, fileEvent = manualResetEventReadCard;
                manualResetEventReadCard2002 = null;
                manualResetEventReadCard = null;
                countEvent?.Dispose();
                fileEvent?.Dispose();
                if (!dialog.isCanceled())
                {
                    dialog.Close();
                }
                // dialog is cleared so PerformStep stops updating a closed dialog.
                dialog = null;
            }
        }

        public async Task<bool> RunNameListAsync()
        {
            int cnt = Threadtable.Count;
            if (cnt == 0)
            {
                cnt = 1;
            }
            int downIndex = 0;
            dialog = new ProgressMonitor(MainFrame.f,
                        Lang.ReadResxBystrKey("SysUpLoadingUserCard"), string.Format(Lang.ReadResxBystrKey("SysUpLoadingCompled") + "0/" + "{0}", cnt),
                       0, cnt);
            dialog.setMillisToDecideToPopup(0);
            dialog.setProgress(0);

            dialog.Show();
            try
            {
                Send_Message send_Message = Send_Message.CreateInstance();
                int waitTime = 10000;
                manualResetEventReadCard2002 = new ManualResetEvent(false);
                manualResetEventReadCard = new ManualResetEvent(false);
                bool result_cardRead = await new CardCommandServer().ReadNameListAsync(cardtype, device.IP, waitTime);
                if (!result_cardRead)
                {
                    ErrorMsg = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                    return false;
                }

                //读卡表数量
                bool stateCount = false;
                using (manualResetEventReadCard2002)
                {
                    await Task.Run(() =>
                    {
                        bool flag = manualResetEventReadCard2002.WaitOne(waitTime);
                        if (flag)
                        {
                            stateCount = true;
                        }
                    });
                }
                manualResetEventReadCard2002 = null;
                if (!stateCount)
                {
                    ErrorMsg = Lang.ReadResxBystrKey("SysUpLoadNoAnswer");
                    return false;
                }
                if (cardCount == 0)
                {
                    ErrorMsg = Lang.ReadResxBystrKey("SysUpLoadNoTable");
                    return false;
                }
                bool state = false;
                using (manualResetEventReadCard)
                {
                    await Task.Run(() =>
                    {
                        bool flag = manualResetEventReadCard.WaitOne(10000);
                        if (flag)
                        {
                            state = true;
                        }
                    });
                }
                manualResetEventReadCard = null;
                if (state)
                {
                    List<TftpNameModel> list = dealNameListFile();
                    // tftpNameModels is replaced by the parsed list, which is empty when
                    // extraction or parsing failed.
                    tftpNameModels = list;
                    foreach (var item in list)
                    {
                        // userCard holds comma-separated card numbers. Each piece becomes an entry
                        // of type 1, and an empty piece becomes card 0; for example, "100,,200"
                        // adds 100, 0 and 200. A null userCard or a piece that is not a number
                        // throws and ends the run with its message.
                        foreach (var cardStr in item.userCard.Split(','))
                        {
                            var card = new RegisterCardParams()
                            {
                                Cardnum = string.IsNullOrEmpty(cardStr) ? 0 : long.Parse(cardStr),
                                Cardtype = 1
                            };
                            Threadtable.Add(card);
                        }
                        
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
                ManualResetEvent countEvent = manualResetEventReadCard2002, fileEvent = manualResetEventReadCard;
                manualResetEventReadCard2002 = null;
                manualResetEventReadCard = null;
                countEvent?.Dispose();
                fileEvent?.Dispose();
                if (dialog is not null && !dialog.isCanceled())
                {
                    dialog.Close();
                }
                dialog = null;
            }
        }

        /// <summary>
        /// Reads the file as 13-byte records. The first four bytes of each record, read as
        /// big-endian hex, form the card number, and every card gets type 1. Example: bytes 00 01
        /// E2 40 become "0001E240", which is 123456.
        /// </summary>
        private List<RegisterCardParams> dealFile()
        {
            List<RegisterCardParams> Hostlist = new List<RegisterCardParams>();
            string s_prox = "";
            long l_prox;
            int num, sayi;
            byte[] ReadByte = new byte[0];
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\cardlist.bin";
            // The file is opened outside the try, so a missing file throws to the caller. Errors
            // while reading are swallowed, and the cards parsed so far are returned.
            FileStream fsstream = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader BRead;
            BRead = new BinaryReader(fsstream);
            // num counts the bytes still unread. Full records are read while at least 13 bytes
            // remain, and a shorter tail is read and skipped. Example: 30 bytes give two cards and
            // a dropped 4-byte tail.
            num = (int)fsstream.Length;
            try
            { int max = (num % 13 == 0 ? num / 13 : num / 13 + 1);
                
                while (num > 0)
                {
                    string type = "";
                    s_prox = "";
                    if (num / 13 > 0) sayi = 13; else sayi = num % 13;
                    ReadByte = BRead.ReadBytes(sayi);

                    if (sayi == 13)
                    {
                        for (int i = 0; i < 4; i++) s_prox += ReadByte[i].ToString("X2");
                        for (int i = 4; i < 13; i++) type += ReadByte[i].ToString("X2");
                        l_prox = Convert.ToInt64(s_prox, 16);
                        Hostlist.Add(new RegisterCardParams()
                        {
                            Cardnum = l_prox,
                            Cardtype = 1,
                        });
                    }
                    num = num - sayi;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                BRead.Close();
                fsstream.Close();
            }
            return Hostlist;
        }

        /// <summary>
        /// Any failure, including a missing zip or bad JSON, yields an empty list instead of an
        /// exception.
        /// </summary>
        private List<TftpNameModel> dealNameListFile()
        {
            List<TftpNameModel> tftpNameModels = new List<TftpNameModel>();
            string path = AppDomain.CurrentDomain.BaseDirectory + "Resources\\";
            var filename_name_listZip = path + "name_list.zip";
            try
            {
                if (Directory.Exists(path+ "name_list"))
                {
                    // An existing name_list folder is removed first, because ExtractToDirectory
                    // throws when a file it would write already exists.
                    DirectoryDeleteAll(path + "name_list");
                }
                string curPath = Directory.GetCurrentDirectory();
                ZipFile.ExtractToDirectory(filename_name_listZip, path);
                var jsonStr =File.ReadAllText(path + "name_list\\conf.json");
                // An empty conf.json returns the empty list.
                if (string.IsNullOrEmpty(jsonStr)) 
                    return tftpNameModels;
                tftpNameModels =JsonConvert.DeserializeObject<List<TftpNameModel>>(jsonStr);
            }
            catch (Exception)
            {
            }
            return tftpNameModels;
        }
        /// <summary>
        /// 删除旧文件
        /// </summary>
        /// <param name="targetDir"></param>
        static void DirectoryDeleteAll(string targetDir)
        {
            // Files are deleted before recursing into subfolders, and the final Directory.Delete
            // is recursive as well. A read-only file makes File.Delete throw, which the caller's
            // catch absorbs.
            string[] files = Directory.GetFiles(targetDir);
            string[] dirs = Directory.GetDirectories(targetDir);

            foreach (string file in files)
            {
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DirectoryDeleteAll(dir);
            }

            Directory.Delete(targetDir, true);
        }

    }
}
