/*
 * Sends a remote device a UDP request that lists files by URL, and starts a local HttpService on
 * port 8903 for those URLs. Screensaver collects the .jpg and .png files of one folder into a JSON
 * list, while PublishResource describes a single file with Base64 fields, shows a progress dialog
 * and waits for the device's HTTP request. Both set the static HttpService.FilePath to the file's
 * directory, construct an HttpService on Header.localIp, and then call sendResourceAskMethod. That
 * method packs a 42-byte header, a 16-bit sequence number, the resource type and the JSON into one
 * 1024-byte buffer. PublishResource resets HttpService.RequestCount and CameraListCode first and
 * reads them afterwards to report the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using PrivaLor.Update;

namespace PrivaLor.Server
{
    /// <summary>
    /// Holds the sequence counter used by every request this instance sends; each call of
    /// sendResourceAskMethod takes the next number.
    /// </summary>
    public class BribeliaPushResorce
    {
        /// <summary>
        /// Starts at 1 and is post-incremented, so the first request carries 1 and the next carries
        /// 2; only its low 16 bits reach the packet.
        /// </summary>
        private int resourceSenquence = 1;

        /// <summary>
        /// Returns an empty string once the request is sent. Otherwise it returns a localized
        /// message: one key for a file over the size limit or a JSON too long for one packet, and
        /// another when no image with content was found. Only files directly inside filePath are
        /// examined.
        /// </summary>
        public string Screensaver(string filePath,string dstIp)
        {
            //创建一个目录对象
            DirectoryInfo folder = new DirectoryInfo(filePath);

            //用GetFiles（）方法创建一个文件对象的列表
            FileInfo[] files = folder.GetFiles();
            AskResourceInfoList askResource = new AskResourceInfoList { ResourcesList = new List<AskResourceInfo>() };
            int i = 1;
            int seqIndex = 0;

            foreach (FileInfo file in files)
            {
                // Files without a dot are skipped, and the extension is lowercased before the
                // test, so .JPG and .Png pass as well.
                int suffix = file.Name.LastIndexOf(".");
                if (suffix == -1)
                {
                    continue;
                }
                string name = file.Name.Substring(suffix).ToLower();
                if (name != ".jpg" && name != ".png")
                {
                    continue;
                }
                // The size comes from opening the file, so a file that cannot be opened for
                // reading throws out of this method.
                int fileSize = 0;
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                {
                    fileSize = (int)fs.Length;
                }
                // 31457280 bytes is 30 × 1024 × 1024. One file above it aborts the whole call
                // rather than being skipped.
                if (fileSize > 31457280)
                {
                    return Lang.ReadResxBystrKey("2023121905");
                }

                // FileNo counts accepted images only, starting at 1, so skipped files leave no
                // gaps in the numbering.
                string no = i.ToString();

                // The URL points at Header.localIp port 8903, where the HttpService below is
                // started. The file name is percent-encoded in UTF-8 with uppercase hex by
                // UrlEncode.
                AskResourceInfo resource = new AskResourceInfo
                {
                    FileName = string.Format("http://{0}:{1}/UpdateResource/{2}", Header.localIp, 8903, UrlEncode(file.Name, true)),
                    FileNo = no,
                    FileSize = fileSize.ToString()
                };

                askResource.ResourcesList.Add(resource);
                i++;
                // seqIndex sums the accepted sizes. It stays 0 when every image is empty, and the
                // check below treats that the same as finding none.
                seqIndex += fileSize;
            }
            if (askResource.ResourcesList.Count == 0 || seqIndex <= 0)
            {
                return Lang.ReadResxBystrKey("2023121906");
            }
            else
            {
                
                string json = JsonConvert.SerializeObject(askResource);
                
                // 979 is 1024 − 42 header bytes − 3 prefix bytes, so the JSON must fit what is
                // left of sendResourceAskMethod's buffer. Many files or long names push it past
                // this limit.
                if (json.Length >= 979)
                {
                    return Lang.ReadResxBystrKey("2023121905");
                }

                RemoteHttpFileParam httpFileParam = new RemoteHttpFileParam
                {
                    RemoteFileType = RemoteFileType.GG,
                    DirectorPath = filePath
                };

                // FilePath is static and is set before the service is constructed, pointing it at
                // the folder whose file names went into the URLs.
                HttpService.FilePath = filePath;
                // 启动HTTP服务
                HttpService server = new HttpService(Header.localIp, 8903);

                // The whole list goes out in one request typed GG, and the returned sequence
                // number is discarded.
                sendResourceAskMethod(json, dstIp, RemoteFileType.GG);
                return "";
            }
        }

        /// <summary>
        /// 推送资源
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="remoteFileType"></param>
        /// <param name="dstIp"></param>
        /// <returns></returns>
        public async Task<string> PublishResource(string filePath, RemoteFileType remoteFileType, string dstIp,string no = null)
        {
            ProgressMonitor dialog = null;
            try
            {
                // Both static fields are reset before the request so that the values read
                // afterwards belong to this push. CameraListCode keeps its no-answer value if
                // nothing changes it.
                HttpService.RequestCount = 0;
                HttpService.CameraListCode = ComEnum.CameraListCodeEnum.SysUpLoadNoAnswer;
                int length = 0;
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    length = (int)fs.Length;
                }
                // len, taken from FileInfo, sizes the dialog and the loop, while length, taken
                // from the open stream, goes into FileSize; both read the same file.
                FileInfo fileInfo = new FileInfo(filePath);
                int len = (int)fileInfo.Length;

                dialog = new ProgressMonitor(MainFrame.f, Lang.ReadResxBystrKey("2023121903") + " " + Lang.ReadResxBystrKey("menuBarFile"), String.Format("{0}0/{1}", Lang.ReadResxBystrKey("SysUpLoadingCompled"), len), 0, len);
                dialog.setMillisToDecideToPopup(0);
                dialog.setProgress(0);
                dialog.Show();

                int res = 0;


                // Unlike Screensaver, the URL and the real name are sent as Base64 of their UTF-8
                // text, and the name is not percent-encoded.
                AskResourceInfo askResource = new AskResourceInfo
                {
                    FileName = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("http://{0}:{1}/UpdateResource/{2}", Header.localIp, 8903, fileInfo.Name))),
                    FileNo = no,
                    FileSize = length.ToString(),
                    FileRealName = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileInfo.Name))
                };

                HttpService.FilePath = fileInfo.DirectoryName;
                // 服务启动调用
                HttpService server = new HttpService(Header.localIp, 8903);

                string json = JsonConvert.SerializeObject(askResource);
                // res is the sequence number written into the packet, and it is what the method
                // returns on success.
                res = sendResourceAskMethod(json, dstIp, remoteFileType);
                int total = 0;
                await Task.Delay(300);
                // The bar advances 100 units every 10 ms until it reaches the file length,
                // independent of any transfer. A 1,000,000-byte file takes 10,000 steps, which is
                // at least about 100 s.
                while (total < len)
                {
                    total += 100;
                    dialog.setProgress(total);
                    dialog.setNote("");
                    await Task.Delay(10);
                }
                // Waits for exactly one HTTP request. awaitTime runs from 10 down to 0 with a 1 s
                // delay at each value, then the loop breaks at −1, so the wait is at most 11 s.
                int awaitTime = 10;
                while (HttpService.RequestCount != 1)
                {
                    if (awaitTime < 0)
                    {
                        break;
                    }
                    awaitTime -= 1;
                    await Task.Delay(1000);
                }
                dialog.Close();
                // The report assumes one expected request: RequestCount 1 shows 1 succeeded and 0
                // failed, and RequestCount 0 shows 0 succeeded and 1 failed.
                string success = String.Format("{0}:{1}", Lang.ReadResxBystrKey("2024011801"), HttpService.RequestCount);
                string err = String.Format("{0}:{1}", Lang.ReadResxBystrKey("2024011802"), 1 - HttpService.RequestCount);
                string msg = success + "\n" + err + "\n";
                if (remoteFileType == RemoteFileType.IpCamera)
                {
                    // The enum name of CameraListCode is itself used as the resource key.
                    msg += Lang.ReadResxBystrKey(HttpService.CameraListCode.ToString());
                }

                System.Windows.MessageBox.Show(msg, Lang.ReadResxBystrKey("CartList_String14"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);


                return res.ToString();
            }
            catch (Exception)
            {
                // Any exception, including a missing file, yields "0" with no message, and the
                // finally block still closes the dialog.
                return "0";
            }
            finally
            {
                if (dialog != null && !dialog.isCanceled())
                {
                    dialog.Close();
                }
            }
        }

        /// <summary>
        /// Packs the header, a little-endian 16-bit sequence number, a type byte and the UTF-8
        /// JSON, then passes the buffer and its used length to Send_Message.CreatUdpBuff along with
        /// dstip and 8300. The JSON must fit in the 979 bytes after offset 45, or Array.Copy
        /// throws.
        /// </summary>
        private int sendResourceAskMethod(string json, string ip, RemoteFileType remoteFileType)
        {
            byte[] buffer = new byte[1024];

            byte[] temp = new byte[4];
            byte[] temp1 = new byte[42];

            string dstip = ip;
            // The length argument is json.Length + 3, which counts the two sequence bytes and the
            // type byte that precede the JSON.
            temp1 = Header.header.CommonDataHead(dstip, 0x20, 0x04, (Int16)(json.Length + 3));
            Array.Copy(temp1, buffer, 42);
            string str = "";
            for (int i = 0; i < temp1.Length; i++)
            {
                str = str + temp1[i].ToString() + " ";
            }
            int seq = resourceSenquence++;
            int offset = 42;

            // Low byte first: seq 258 gives 0x02 and then 0x01, and values above 65535 lose their
            // high bits.
            buffer[offset++] = Convert.ToByte(seq & 0xff);
            buffer[offset++] = Convert.ToByte((seq >> 8) & 0xff);
            buffer[offset++] = (byte)remoteFileType;

            byte[] bodyBytes = Encoding.UTF8.GetBytes(json);
            Array.Copy(bodyBytes, 0, buffer, offset, bodyBytes.Length);
            offset += bodyBytes.Length;
            Send_Message.CreatUdpBuff(buffer, offset, dstip, 8300, 1, 50, 0, null, null);
            return seq;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the result is
        /// HttpUtility.UrlEncode's lowercase escapes, uppercased when isUpper is set: "ä" in UTF-8
        /// becomes %c3%a4, or %C3%A4 with isUpper. Spaces come out as '+'.
        /// </summary>
        public static string UrlEncode(string url,System.Text.Encoding encoding, bool isUpper = false)
        {
            if (string.IsNullOrEmpty(url)) return url;
            string result = System.Web.HttpUtility.UrlEncode(url,encoding);
            if (!isUpper) return result;
            return GetUpperEncode(result);
        }

        public static string UrlEncode(string url, bool isUpper = false)
        {
            return UrlEncode(url, Encoding.UTF8, isUpper);
        }

        /// <summary>
        /// Uppercases only the two characters after each '%' and leaves other letters alone, so
        /// "ab%2fcd" becomes "ab%2Fcd".
        /// </summary>
        private static string GetUpperEncode(string encode)
        {
            StringBuilder sb = new StringBuilder();
            // int.MinValue means no '%' has been seen yet. i − int.MinValue wraps to a large
            // negative number in unchecked arithmetic, so it is never 1 or 2.
            int prevNum = int.MinValue;
            //判断%位置
            for (int i = 0; i < encode.Length; i++)
            {
                string c = encode[i].ToString();
                if (c == "%") prevNum = i;
                if (i - prevNum == 1 || i - prevNum == 2) c = c.ToUpper();
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Serialized with the keys fileName, fileSize, fileNo and FileRealName. All members are
    /// strings, so the size travels as decimal text, and a member left null, such as FileRealName
    /// in Screensaver, is written as null and counts toward the JSON length.
    /// </summary>
    public class AskResourceInfo
    {
        [JsonProperty("fileName")]
        [ManagerCenter.Data.Mark("文件 url")]
        public string FileName { get; set; }

        [JsonProperty("fileSize")]
        [ManagerCenter.Data.Mark("文件大小")]
        public string FileSize { get; set; }

        [JsonProperty("fileNo")]
        [ManagerCenter.Data.Mark("文件编号")]
        public string FileNo { get; set; }

        [JsonProperty("FileRealName")]
        [ManagerCenter.Data.Mark("文件名称")]
        public string FileRealName { get; set; }
    }
    /// <summary>
    /// Wraps the list under the key resourcesList; this is the top-level object that Screensaver
    /// sends.
    /// </summary>
    public class AskResourceInfoList
    {
        [JsonProperty("resourcesList")]
        [ManagerCenter.Data.Mark("资源列表")]
        public List<AskResourceInfo> ResourcesList { get; set; }
    }

    /// <summary>
    /// HTTP文件下载
    /// </summary>
    class RemoteHttpFileParam
    {
        /// <summary>
        /// 类型
        /// </summary>
        public RemoteFileType RemoteFileType { get; set; }
        /// <summary>
        /// 路径
        /// </summary>
        public string FilePath { get; set; }

        public string[] FilePathArrary { get; set; }

        public string DirectorPath { get; set; }
    }

    public class Equipment
    {
        public string IP { get; set; }
    }
}
