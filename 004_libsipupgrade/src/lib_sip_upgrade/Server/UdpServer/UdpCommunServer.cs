/*
 * Owns two UDP sockets bound to the local IP, one on Constant.UdpPort for signalling JSON and one
 * on Constant.UdpPortResource, and routes incoming signalling messages to SipUpgradeServer.
 * InitiateUdpCommun is the entry point: it closes any previous sockets, records the IP in
 * Constant.LocalIp, binds both ports and, the first time, starts the receive loop. The loop reads
 * from whatever socket sipBaseUdp holds at that moment, so rebinding on a new IP needs no new
 * loop. BaseReceiveHandle parses each datagram and picks a SipUpgradeServer handler by frame type
 * and command, while BaseUdpSend writes through the same signalling socket. The sockets and the
 * receiving flag are static and shared by all callers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using lib_sip_upgrade.Common;
using lib_sip_upgrade.Enum;
using lib_sip_upgrade.Model;
using lib_sip_upgrade.Server.BaseUpgrade;
using lib_sip_upgrade.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lib_sip_upgrade.Server.UdpServer
{
    /// <summary>
    /// 管理UDP通信组件（8500端口(SIP基本信令) +UDP传输层组件8600端口(资源固件升级)）
    /// </summary>
    public class UdpCommunServer
    {
        #region SIP
        // 设备基本信令
        public static UdpClient sipBaseUdp;

        // 设备资源固件升级
        public static UdpClient resourceUdp;
        #endregion

        #region 单例
        /// <summary>
        /// 线程锁
        /// </summary>
        private static readonly object udpLock = new object();

        /// <summary>
        /// 单例
        /// </summary>
        private static UdpCommunServer instance;
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static UdpCommunServer Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (udpLock)
                    {
                        if (instance == null)
                        {
                            instance = new UdpCommunServer();
                        }
                    }
                }
                return instance;
            }
        }

        /*
            线程锁：根据当前指定的对象提供对对象的锁定访问机制。该对象的监视器（Monitor）只允许有一个线程进入该代码块
            Monitor： 为对象加排他锁，显式的加锁解锁，有程序员在代码逻辑中的合理位置做控制
            lock () ： 简单的线程同步语法糖。在 lock 块的开始自动为对象加锁，消除了在异常发生的情况 Monitor 对象可能无法释放锁的可能性,在块结束被调用Monitor.Exit方法 
         */
        #endregion

        private const int receiveOutTime = 5000; //超时时间（5秒）

        /// <summary>
        /// 初始化Udp通信
        /// </summary>
        public async Task InitiateUdpCommun(string ip)
        {
            // IP没变化，不处理
            if (ip == Constant.LocalIp && sipBaseUdp != null && resourceUdp != null)
            {
                // Calling again with the same IP keeps the current sockets and listener thread
                // untouched; after a failed bind on that IP both are bound again.
                return;
            }

            // 关闭原有的UDP
            Task task = Task.Run(() =>
            {
                // Closing runs on a pool thread but is waited on synchronously, so the calling
                // thread stays blocked until both sockets are closed.
                CloseUdpCommun();
            });
            task.Wait();
            await Task.Delay(1000);

            // 1. 保存IP
            Constant.LocalIp = ip;

            // 2. 启动组件
            StartUdp(ip);

            // 3. 开启监听接收
            if (!isReceiving)
            {
                // isReceiving is set true by the loop thread and is never cleared in this class,
                // so later calls reuse the running loop instead of starting another.
                StartReceive();
            }
        }


        /// <summary>
        /// 启动UDP
        /// </summary>
        private void StartUdp(string ip)
        {
            // Only sockets that are null get created, so a socket that is still bound is kept.
            // IPAddress.Parse throws on a malformed ip, and the UdpClient constructor throws if
            // the port is already taken. Neither is caught here, so the exception reaches the
            // InitiateUdpCommun caller after Constant.LocalIp has already been updated.
            if (sipBaseUdp == null)
            {
                IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(ip), Constant.UdpPort); //指定主机服务端IP地址和端口号
                sipBaseUdp = new UdpClient(localEP); //启动监听(一直监听端口，监听SPI基础消息)
            }

            if (resourceUdp == null)
            {
                IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(ip), Constant.UdpPortResource); //指定主机服务端IP地址和端口号
                resourceUdp = new UdpClient(localEP); //资源固件升级端口
            }
        }

        /// <summary>
        /// 关闭原有的UDP
        /// </summary>
        private void CloseUdpCommun()
        {
            if (sipBaseUdp != null)
            {
                // Closing makes a pending ReceiveAsync on this socket fail; the receive loop logs
                // that, then waits while the field is null.
                sipBaseUdp.Close();
                sipBaseUdp = null;
            }
            if (resourceUdp != null)
            {
                resourceUdp.Close();
                resourceUdp = null;
            }
        }

        /// <summary>
        /// 启动监听
        /// </summary>
        private static bool isReceiving = false;
        private void StartReceive()
        {
            // The thread runs only until the first await in ReceiveBaseUdp. That method is async
            // void and this thread has no synchronization context, so the rest of the loop
            // continues on thread pool threads and the thread itself ends.
            Thread listenThread = new Thread(ListenReceiveUdp);
            listenThread.IsBackground = true; // 设置为后台线程，当主线程退出时，该线程也会退出
            listenThread.Start();//开始监听（信令UDP服务）
        }

        private void ListenReceiveUdp()
        {
            isReceiving = true;
            ReceiveBaseUdp();
        }

        /// <summary>
        /// 发送基本信令（使用8500端口）
        /// </summary>
        /// <param name="data">待发送的字节流</param>
        /// <param name="remoteIp">远程IP</param>
        /// <param name="remotePort">远程端口</param>
        public void BaseUdpSend(byte[] data,string remoteIp,int remotePort)
        {
            try
            {
                UdpCommunServer udpCommunServer = UdpCommunServer.Instance;
                // Sends from the signalling socket, so the datagram leaves from the signalling
                // port. Any failure, including a send before InitiateUdpCommun has bound the
                // socket, is only written to the console, and the caller is not told.
                sipBaseUdp.Send(data, data.Length, remoteIp, remotePort);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"SIP UDP 发送{remoteIp} {remotePort}错误：{ex.Message}");
            }
        }

        /// <summary>
        /// 接收信令（8500基本信令）
        /// </summary>
        private async void ReceiveBaseUdp()
        {
            while (isReceiving)
            {
                try
                {
                    // Between CloseUdpCommun and StartUdp the field is null; polling every 300 ms
                    // lets the loop pick up the new socket without restarting.
                    if (sipBaseUdp == null)
                    {
                        await Task.Delay(300);
                        continue;
                    }

                    IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    // sipBaseUdp is read again on each pass, so after a rebind the next receive
                    // uses the new socket.
                    UdpReceiveResult result = await sipBaseUdp.ReceiveAsync();
                    byte[] receivedBytes = result.Buffer;

                    // Handling runs inline, so except for searchDevices the next datagram is not
                    // read until the SipUpgradeServer handler returns.
                    BaseReceiveHandle(receivedBytes, result.RemoteEndPoint);
                }
                catch (Exception ex)
                {
                    // Parse errors from BaseReceiveHandle and closed-socket errors both land here,
                    // and the loop keeps running after logging them.
                    Console.WriteLine("接收错误: " + ex.Message);
                }

            }
        }

        /// <summary>
        /// 接收消息处理
        /// </summary>
        /// <param name="receivedBytes"></param>
        /// <param name="remoteEndPoint"></param>
        private void BaseReceiveHandle(byte[] receivedBytes, IPEndPoint remoteEndPoint)
        {
            // 将接收到的字节数组转换为字符串
            string receivedData = Encoding.UTF8.GetString(receivedBytes);
            Console.WriteLine($"{remoteEndPoint}: {receivedData}");

            // 解析消息
            BaseModel<Object> receModel = JsonConvert.DeserializeObject<BaseModel<object>>(receivedData);
            // Deserialization throws on text that is not valid JSON, and a literal null body
            // yields a null model whose use throws; the receive loop catches both.
            if (receModel.type == EnumFrameType.Reply)
            {
                // For reply frames, only these four commands are routed; any other cmd is dropped
                // without logging.
                switch (receModel.payload.cmd)
                {
                    // 搜索
                    case "searchDevices":
                        // 子线程
                        ThreadPool.QueueUserWorkItem(SipUpgradeServer.Instance.OnMessageReceived, new MyObjectModel
                        {
                            myIP = remoteEndPoint.Address.ToString(),
                            port = remoteEndPoint.Port,
                            mybuff = receivedData,
                            data = receModel
                        });
                        break;

                    // 升级请求
                    case "updateRequest":
                        // Each handler gets the sender address and port, the raw JSON text and the
                        // parsed model together in one MyObjectModel.
                        MyObjectModel updateRequestModel = new MyObjectModel
                        {
                            myIP = remoteEndPoint.Address.ToString(),
                            port = remoteEndPoint.Port,
                            mybuff = receivedData,
                            data = receModel
                        };
                        SipUpgradeServer.Instance.ReceiveUpdateRequest(updateRequestModel);
                        break;

                    // 升级文件传输开始
                    case "updateFileStart":
                        MyObjectModel updateFileStartModel = new MyObjectModel
                        {
                            myIP = remoteEndPoint.Address.ToString(),
                            port = remoteEndPoint.Port,
                            mybuff = receivedData,
                            data = receModel
                        };
                        SipUpgradeServer.Instance.ReceiveUpdateFileStart(updateFileStartModel);
                        break;

                    // 升级文件传输完成
                    case "updateFileFinish":
                        MyObjectModel updateFileFinishModel = new MyObjectModel
                        {
                            myIP = remoteEndPoint.Address.ToString(),
                            port = remoteEndPoint.Port,
                            mybuff = receivedData,
                            data = receModel
                        };
                        SipUpgradeServer.Instance.ReceiveUpdateFileFinish(updateFileFinishModel);
                        break;
                }
            }
            else if (receModel.type == EnumFrameType.Request)
            {
                // For request frames arriving from a device, only these three commands are routed
                // and any other is dropped.
                switch (receModel.payload.cmd)
                {
                    // 升级文件传输停止
                    case "updateFileStop":
                        MyObjectModel updateFileStopModel = new MyObjectModel
                        {
                            myIP = remoteEndPoint.Address.ToString(),
                            port = remoteEndPoint.Port,
                            mybuff = receivedData,
                            data = receModel
                        };
                        SipUpgradeServer.Instance.ReceiveUpdateFileStop(updateFileStopModel);
                        break;

                    // 升级状态报告
                    case "reportUpdateState":
                        MyObjectModel reportUpdateStateModel = new MyObjectModel
                        {
                            myIP = remoteEndPoint.Address.ToString(),
                            port = remoteEndPoint.Port,
                            mybuff = receivedData,
                            data = receModel
                        };
                        SipUpgradeServer.Instance.ReceiveReportUpdateState(reportUpdateStateModel);
                        break;

                    // 设备升级取消
                    case "updateStop":
                        MyObjectModel updateStopModel = new MyObjectModel
                        {
                            myIP = remoteEndPoint.Address.ToString(),
                            port = remoteEndPoint.Port,
                            mybuff = receivedData,
                            data = receModel
                        };
                        SipUpgradeServer.Instance.ReceiveUpdateStop(updateStopModel);
                        break;
                }
            }
        }
        
    }
}
