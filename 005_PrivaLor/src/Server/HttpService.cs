/*
 * Serves update files over HTTP from the folder in FilePath. The listener is static and shared by
 * all instances: the constructor starts one when none exists and otherwise restarts it only if
 * IsListeningToIp finds no prefix covering the requested address and port. Each start runs
 * ListenForRequests on a background task, which awaits requests and handles each in turn through
 * ProcessRequest.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PrivaLor.ComEnum;
using PrivaLor.Update;

namespace PrivaLor.Server
{
    /// <summary>
    /// Http服务器
    /// 主要功能：提供http服务资源下载
    /// </summary>
    public class HttpService
    {
        /// <summary>
        /// Must be set before requests arrive; ResolveResourcePath builds every served path under
        /// it.
        /// </summary>
        public static string FilePath;
        /// <summary>
        /// Counts files sent successfully; incremented with Interlocked because it is a public
        /// static counter updated from the listening task.
        /// </summary>
        public static int RequestCount = 0;

        private static HttpListener _listener;
        public static CameraListCodeEnum CameraListCode = CameraListCodeEnum.CAMERA_ADD_SUCCESS;
        /// <summary>
        /// Tracks only the loop started by this instance, whereas _listener is shared across
        /// instances.
        /// </summary>
        private Task taskId;
        public HttpService(string ip, int port)
        {
            if (_listener == null)
            {
                {
                    Closed();
                    _listener = new HttpListener();
                    _listener.Prefixes.Add(string.Format("http://{0}:{1}/", ip, port));
                    _listener.Start();
                    taskId = Task.Run(() => ListenForRequests());
                }
            }
            else
            {
                bool bret = IsListeningToIp(_listener, IPAddress.Parse(ip), port);
                if (!bret)
                {
                    Closed();
                    _listener = new HttpListener();
                    _listener.Prefixes.Add(string.Format("http://{0}:{1}/", ip, port));
                    _listener.Start();
                    taskId = Task.Run(() => ListenForRequests());
                }
            }
        }





        /// <summary>
        /// Checks each prefix in turn: a "+" or "*" host matches any address on the port,
        /// "localhost" only a loopback address, a literal IP must equal ipAddress, and any other
        /// host name is resolved through DNS. Address and port must both match, so a listener on
        /// port 8500 asked about port 8080 returns false and the constructor restarts it. A prefix
        /// that fails to parse or resolve is skipped rather than failing the check.
        /// </summary>
        public bool IsListeningToIp(HttpListener listener, IPAddress ipAddress, int port)
        {
            if (listener == null) return false;
            foreach (var prefix in listener.Prefixes)
            {
                try
                {
                    Uri uri = new Uri(prefix);
                    if (uri.Host == "+" || uri.Host == "*")
                    {
                        if (uri.Port == port)
                        {
                            return true;
                        }
                    }
                    else if (uri.Host == "localhost")
                    {
                        // 判断是否包含 127.0.0.1 或 ::1
                        if ((ipAddress.Equals(IPAddress.Loopback) || ipAddress.ToString() == "127.0.0.1") && uri.Port == port)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // 解析前缀中的主机名
                        if (IPAddress.TryParse(uri.Host, out IPAddress host))
                        {
                            if (host.Equals(ipAddress) && uri.Port == port)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // 进行 DNS 解析
                            var hostEntry = Dns.GetHostEntry(uri.Host);
                            if (hostEntry.AddressList.Any(addr => addr.Equals(ipAddress)) && uri.Port == port)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // 解析失败或找不到的情况
                }
            }

            return false;
        }


        /// <summary>
        /// 监听请求
        /// </summary>
        /// <returns></returns>
        private async Task ListenForRequests()
        {
            // A caught HttpListenerException is swallowed and IsListening is checked again, so the
            // loop ends once the listener stops.
            while (_listener.IsListening)
            {
                try
                {
                    //阻塞监听请求
                    var context = await _listener.GetContextAsync();
                    // ProcessRequest runs synchronously, so the next request is not accepted until
                    // the current file has been written.
                    ProcessRequest(context);
                }
                catch (HttpListenerException)
                {
                }
            }
        }

        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="context"></param>
        private void ProcessRequest(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                var response = context.Response;

                // 解析请求路径
                string path = request.Url.LocalPath;
                Console.WriteLine(string.Format("request.HttpMethod={0};path={1}", request.HttpMethod, path));

                // Only GET requests under /UpdateResource/ are served, and every other method or
                // path gets 404; for "/UpdateResource/fw.bin" the name "fw.bin" is looked up under
                // FilePath.
                if (request.HttpMethod == "GET" && path.StartsWith("/UpdateResource/"))
                {
                    // 构建本地文件路径
                    string fileName = path.Substring("/UpdateResource/".Length);
                    string UpdateResourcePath = ResolveResourcePath(fileName);
                 
                    // 检查文件是否存在
                    if (UpdateResourcePath != null && System.IO.File.Exists(UpdateResourcePath))
                    {
                        // 读取文件内容
                        byte[] buffer = System.IO.File.ReadAllBytes(UpdateResourcePath);

                        // 设置响应
                        response.ContentType = "image/jpeg";
                        // The whole file is read into memory and sent with one Write, always
                        // labelled image/jpeg whatever the file holds.
                        response.ContentLength64 = buffer.Length;
                        response.OutputStream.Write(buffer, 0, buffer.Length);
                        response.OutputStream.Close();
                        System.Threading.Interlocked.Increment(ref RequestCount);
                    }
                    else
                    {
                        // 返回 404 错误
                        response.StatusCode = 404;
                        response.StatusDescription = "Not Found";
                        response.OutputStream.Close();
                    }
                }
                else
                {
                    // 返回 404 错误
                    response.StatusCode = 404;
                    response.StatusDescription = "Not Found";
                    response.OutputStream.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }

        /// <summary>
        /// 获取资源目录下的文件完整路径，不在资源目录内时返回 null
        /// </summary>
        private static string ResolveResourcePath(string fileName)
        {
            // FilePath gains a trailing backslash so the prefix check respects folder boundaries:
            // with FilePath C:\res the base is C:\res\, so a name resolving to C:\res2\a fails. A
            // name whose "..\" leads outside the folder yields null and so 404, as does any
            // exception from GetFullPath.
            try
            {
                string basePath = System.IO.Path.GetFullPath(FilePath + @"\");
                string fullPath = System.IO.Path.GetFullPath(FilePath + @"\" + fileName);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Clears both the shared listener and this instance's task so the constructor can start a
        /// fresh listener.
        /// </summary>
        private void Closed()
        {
            _listener?.Stop();
            _listener?.Close();
            _listener = null;
            taskId?.Dispose();
            taskId = null;
        }
    }
}
