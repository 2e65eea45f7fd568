/*
 * Serves one file over HTTP for every request, streaming it in 1 MB blocks and reporting progress
 * through NotifyTransferProcessEvent. HttpUpdateService starts a single listener and an accept
 * thread, and each accepted context is handled on its own task. The listener and file path are
 * static, so all instances share them and the most recently constructed instance decides which
 * file is served.
 */
using lib_sip_upgrade.Enum;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace lib_sip_upgrade.Common
{
    public class HttpService
    {
        /// <summary>
        /// Static and assigned before Start, so once any call gets past the null check, later calls
        /// return early whatever ip or port they pass.
        /// </summary>
        private static HttpListener listener;

        /// <summary>
        /// Raised with the request's token header, the file length and the bytes sent so far; it
        /// fires only when a handler is attached and the token is non-empty, and its bool result is
        /// ignored.
        /// </summary>
        public event Func<string, int, int, bool> NotifyTransferProcessEvent;

        public HttpService(string path) { filePath = path; }

        public void HttpUpdateService(string ip, int port)
        {
            try
            {
                if (listener != null) return;
                listener = new HttpListener();
                listener.Prefixes.Add("http://" + ip + string.Format(":{0}/", port));
                listener.Start();
                listener.IgnoreWriteExceptions = true;
                Thread thread = new Thread(ListenerUpgrateService);
                thread.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("【创建Http Service 失败】{0}:{1}。{2}", ip, port, ex));
            }
        }

        private static string filePath = "";

        private void ListenerUpgrateService()
        {
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                try
                {
                    // Blocks until a request arrives; handing the context to a task lets the next
                    // GetContext run while a large file is still streaming, so downloads overlap.
                    var lisResServer = listener.GetContext();
                    Task.Factory.StartNew((o) =>
                    {
                        var lis = o as HttpListenerContext;
                        var req = lis.Request;
                        string requestStr = HttpUtility.UrlDecode(req.RawUrl);
                        var token = req.Headers["token"];
                        var resp = lis.Response;
                        string tempFile = filePath;
                        //单次传输大文件太大会引发Http内存溢出，使用流的方式分批传输文件
                        int blockSize = 1024 * 1024;//设置每一次传递的大小为1MB
                        // FileShare.Read lets overlapping requests open the same file; an
                        // exception here, such as a missing file, stays inside the task and never
                        // reaches the catch below.
                        using (FileStream fs = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                        //read 操作拥有函数运行级别的读访问权限，其他资源可能同时打开该文件
                        {
                            int nCount;//实际读出的byte数
                            resp.ContentLength64 = fs.Length;//给客户端传递整个文件的长度
                            if (blockSize < fs.Length)
                            {
                                byte[] data = new byte[blockSize];
                                int finishedSize = 0;//已完成的传送数据量
                                // Runs while finishedSize <= length - blockSize, that is while a
                                // full block remains. For 2,621,440 bytes, blocks go out at
                                // offsets 0 and 1,048,576; finishedSize then reaches 2,097,152,
                                // above 1,572,864, so the loop stops and leftSize is 524,288.
                                while (!(finishedSize > (int)fs.Length - blockSize))
                                {
                                    nCount = fs.Read(data, 0, blockSize);
                                    fs.Flush();
                                    resp.OutputStream.Write(data, 0, blockSize);
                                    resp.OutputStream.Flush();
                                    finishedSize += nCount;
                                    if (NotifyTransferProcessEvent != null && !string.IsNullOrEmpty(token))
                                    {
                                        NotifyTransferProcessEvent.Invoke(token, (int)fs.Length, finishedSize);
                                    }
                                }
                                // For a file that is an exact multiple of 1 MB this is 0 and the
                                // tail write sends nothing.
                                int leftSize = (int)fs.Length - finishedSize;

                                nCount = fs.Read(data, 0, leftSize);
                                fs.Flush();
                                resp.OutputStream.Write(data, 0, leftSize);
                                resp.OutputStream.Flush();
                                finishedSize += leftSize;
                                if (NotifyTransferProcessEvent != null && !string.IsNullOrEmpty(token))
                                {
                                    NotifyTransferProcessEvent.Invoke(token, (int)fs.Length, finishedSize);
                                }
                            }
                            else
                            {
                                byte[] data = new byte[fs.Length];
                                fs.Read(data, 0, (int)fs.Length);
                                fs.Flush();
                                resp.OutputStream.Write(data, 0, (int)fs.Length);
                                resp.OutputStream.Flush();
                                if (NotifyTransferProcessEvent != null && !string.IsNullOrEmpty(token))
                                {
                                    NotifyTransferProcessEvent.Invoke(token, (int)fs.Length, (int)fs.Length);
                                }
                            }
                            resp.OutputStream.Close();
                        }
                    }, lisResServer);
                }
                catch (Exception ex)
                {
                    // A GetContext failure, for example after the listener stops, ends the accept
                    // thread for good; listener stays non-null, so HttpUpdateService will not
                    // start another.
                    Console.WriteLine(ex.ToString());
                    Console.WriteLine(string.Format("Http监听错误:{0}", ex));
                    return;
                }
            }
        }
    }
}
