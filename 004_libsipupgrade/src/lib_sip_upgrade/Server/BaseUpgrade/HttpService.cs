/*
 * Serves one file over HTTP to any client that connects, and reports send progress for each token.
 * HttpUpdateService records the file path and, unless the same ip and port are already being
 * listened on, replaces the static listener and starts ListenerUpgrateService on a pool task. That
 * loop accepts each request and streams the file on a separate task in 1 MiB chunks, raising
 * NotifyTransferProcessEvent after each chunk. It ends when GetContext throws, which closing the
 * listener causes. The listener and the file path are static, so every HttpService instance shares
 * them.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace lib_sip_upgrade.Server.BaseUpgrade
{
	public class HttpService
	{
        /// <summary>
        /// Static, so when a second HttpService instance calls HttpUpdateService on a different
        /// endpoint, it stops and replaces the first instance's listener.
        /// </summary>
        private static HttpListener listener;
        private string currentIp;
        private int currentPort;
        private static string filePath = "";
        private Task listenTask;

        public event Func<string, int, int, bool> NotifyTransferProcessEvent;//通知发送进度
        public event Func<bool, string> NotifyLogEvent;//http服务内出现的问题，通知EnumLogType.Error    http状态是否正常，通知EnumLogType.Info  


        public HttpService() { }

        /// <summary>
        /// 启动http下载监听服务
        /// </summary>
        public bool HttpUpdateService(string ip, int port, string path)
        {
            try
            {
                // Stored before the endpoint check, so a repeated call on the same endpoint still
                // changes which file later requests receive.
                filePath = path;
                // Calling again with the same endpoint keeps the running listener.
                if (listener != null && currentIp == ip && currentPort == port)
                {
                    return true;
                }

                StopHttpService();//停止Http服务
                listener = new HttpListener();
                // HttpListener prefixes must end with a slash; with it, requests to any path on
                // this host and port are matched.
                listener.Prefixes.Add("http://" + ip + $":{port}/");
                listener.Start();
                // A write to a client that has already disconnected does not throw from the
                // response stream.
                listener.IgnoreWriteExceptions = true;
                currentIp = ip;
                currentPort = port;
                // A running loop ends when its listener is closed above, so the new listener gets
                // a loop of its own.
                listenTask = Task.Run(ListenerUpgrateService);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as Start refusing the prefix, is logged and returned as false
                // rather than thrown to the caller.
                Console.WriteLine($"【创建Http Service 失败】{ip}:{port}。{ex}");
                return false;
            }
        }

        /// <summary>
        /// 停止Http服务
        /// </summary>
        private void StopHttpService()
        {
            try
            {
                if (listener != null)
                {
                    listener.Stop();
                    listener.Close();
                    // Cleared so the next HttpUpdateService call on a new endpoint builds a fresh
                    // listener.
                    listener= null;
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine($"Http服务停止错误:{ex}");
            }
        }

        private void ListenerUpgrateService()
        {
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                try
                {
                    // Blocks until a request arrives; the context goes to its own task, so a long
                    // download does not hold up further accepts.
                    HttpListenerContext ctx = listener.GetContext();
                    Task.Factory.StartNew(c =>
                    {
                        HttpListenerContext context = c as HttpListenerContext;
                        HttpListenerRequest request = context.Request;
                        string rawUrl = WebUtility.UrlDecode(request.RawUrl);
                        string identify = request.Headers["token"];

                        HttpListenerResponse response = context.Response;
                        // Read per request, so every request is answered with the file set by the
                        // latest HttpUpdateService call, whatever URL it asked for.
                        string strFilePath = filePath;
                        int tmpSize = 1024 * 1024;
                        int readSize;
                        using (System.IO.FileStream fs = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            // Set before any write, so the client gets the full size in the
                            // response header.
                            response.ContentLength64 = fs.Length;
                            if (tmpSize < fs.Length)
                            {
                                byte[] buffer = new byte[tmpSize];
                                int totalSent = 0;
                                // Sends full chunks while at least one more whole chunk remains.
                                // For a 2.5 MiB file, chunks go out at totalSent 0 and at 1 MiB;
                                // at 2 MiB the test 2 MiB <= 1.5 MiB fails, which leaves 0.5 MiB
                                // for the tail write below. A file of exactly 2 MiB sends two
                                // chunks and a zero-length tail.
                                while (totalSent <= fs.Length - tmpSize)
                                {
                                    readSize = fs.Read(buffer, 0, tmpSize);
                                    fs.Flush();
                                    response.OutputStream.Write(buffer, 0, tmpSize);
                                    response.OutputStream.Flush();
                                    totalSent += readSize;
                                    // Progress is raised only when a subscriber exists and the
                                    // request carried a token header; that header value is passed
                                    // as the first argument, followed by the total length and the
                                    // bytes sent.
                                    if (NotifyTransferProcessEvent != null && !string.IsNullOrEmpty(identify))
                                    {                                        NotifyTransferProcessEvent.Invoke(identify, (int)fs.Length, totalSent);                                    }
                                    Console.WriteLine($"文件长度:{(int)fs.Length},已发送:{totalSent}");
                                }
                                int lastLength = (int)fs.Length - totalSent;
                                readSize = fs.Read(buffer, 0, lastLength);
                                fs.Flush();
                                response.OutputStream.Write(buffer, 0, lastLength);
                                response.OutputStream.Flush();
                                totalSent += lastLength;
                                if (NotifyTransferProcessEvent != null && !string.IsNullOrEmpty(identify))
                                {
                                    NotifyTransferProcessEvent.Invoke(identify, (int)fs.Length, totalSent);
                                }
                            }
                            else
                            {
                                // Files of 1 MiB or less go out in one buffer sized to the file,
                                // so an empty file writes nothing and reports 0 of 0.
                                byte[] buffer = new byte[fs.Length];
                                readSize = fs.Read(buffer, 0, (int)fs.Length);
                                fs.Flush();
                                response.OutputStream.Write(buffer, 0, (int)fs.Length);
                                response.OutputStream.Flush();
                                if (NotifyTransferProcessEvent != null && !string.IsNullOrEmpty(identify))
                                {
                                    NotifyTransferProcessEvent.Invoke(identify, (int)fs.Length, (int)fs.Length);
                                }
                            }

                            //close the output stream
                            response.OutputStream.Close();
                        }
                    }, ctx);
                }
                catch (Exception ex)
                {
                    // Closing the listener also ends up here: GetContext throws, and the break
                    // ends this accept loop.
                    Console.WriteLine($"Http服务监听错误:{ex}");
                    break;
                }
            }

        }
    }
}
