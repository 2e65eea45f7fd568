/*
 * Owns two process-wide UDP sockets bound to Constant.LocalIp, one on UdpPort for JSON command
 * frames and one on UdpPortResource for resource packets. CreateCommon binds them, the send
 * methods bind them lazily, and StartListening runs one receive loop per socket until
 * StopListening clears the shared flag. Command frames are parsed as BaseModel<object> and routed
 * by frame type and payload.cmd to ResourceBase handlers, while resource packets are only logged.
 * Close disposes both sockets and nulls them so a later CreateCommon binds fresh ones.
 */
using lib_sip_upgrade.Model;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace lib_sip_upgrade.Common
{
    public class UdpCommon
    {
        #region 字段和属性

        /// <summary>
        /// Static, so every UdpCommon instance sends and receives on the same command socket.
        /// </summary>
        public static UdpClient udpCode;

        public static UdpClient udpResource;

        // 用于控制接收循环的标志
        private static bool isReceiving = false;

        #endregion 字段和属性

        #region 构造函数
        public UdpCommon()
        {
        }

        #endregion 构造函数

        /// <summary>
        /// Each socket is bound only while still null. Binding throws if LocalIp is not an address
        /// of this machine or the port is taken, and only the send methods catch that.
        /// </summary>
        public void CreateCommon()
        {
            // 创建指定端口的 UdpClient
            if (udpCode == null)
            {
                IPEndPoint fixedIPEndPointCode = new IPEndPoint(IPAddress.Parse(Constant.LocalIp), Constant.UdpPort);
                udpCode = new UdpClient(fixedIPEndPointCode);
            }
            if (udpResource == null)
            {
                IPEndPoint fixedIPEndPointRes = new IPEndPoint(IPAddress.Parse(Constant.LocalIp), Constant.UdpPortResource);
                udpResource = new UdpClient(fixedIPEndPointRes);
            }
        }

        /// <summary>
        /// Both sockets must be bound first: a null socket makes the first Receive throw
        /// NullReferenceException, which ends that loop. Calling this again while running starts a
        /// second pair of loops on the same sockets.
        /// </summary>
        public void StartListening()
        {
            isReceiving = true;
            Thread ReceiveThread = new Thread(ListenReceiveUdp);
            ReceiveThread.IsBackground = true;
            ReceiveThread.Start();
        }

        /// <summary>
        /// 终止udp 监听
        /// </summary>
        public void StopListening()
        {
            // Only clears the flag; each loop sees it on its next pass, within about the
            // one-second receive timeout, and the sockets stay open.
            isReceiving = false;
        }

        /// <summary>
        /// Closing a socket while a loop is blocked in Receive makes Receive throw, and that loop
        /// exits; errors from Close itself are swallowed.
        /// </summary>
        public void Close()
        {
            try
            {
                udpCode?.Close();
                udpCode = null;
                udpResource?.Close();
                udpResource = null;
            }
            catch (Exception)
            {
            }
        }

        public void SendCode(byte[] data, string remoteIp, int remotePort)
        {
            try
            {
                // Any failure, whether binding or sending, is swallowed, so callers get no sign
                // that the datagram was not sent.
                if (udpCode == null)
                {
                    // 创建指定端口的UdpClient
                    CreateCommon();
                }
                udpCode.Send(data, data.Length, remoteIp, remotePort);
            }
            catch (Exception)
            {
            }
        }

        public void SendCResource(byte[] data, string remoteIp, int remotePort)
        {
            try
            {
                if (udpResource == null)
                {
                    // 创建指定端口的UdpClient
                    CreateCommon();
                }
                udpResource.Send(data, data.Length, remoteIp, remotePort);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// UDP 监听
        /// </summary>
        private void ListenReceiveUdp()
        {
            // The resource loop gets its own background thread while the command loop runs on this
            // one, so both sockets are read at the same time.
            Thread resourceThread = new Thread(ReceiveUdpResource);
            resourceThread.IsBackground = true;
            resourceThread.Start();
            ReceiveUdpCode();
        }

        /// <summary>
        /// 接收资源包
        /// </summary>
        private void ReceiveUdpResource()
        {
            while (isReceiving)
            {
                try
                {
                    // Set on every pass so Receive returns at least once a second; the timeout
                    // lands in the filtered catch and the loop rechecks isReceiving.
                    udpResource.Client.ReceiveTimeout = 1000; // 设置接收超时时间为1秒
                    // 根据情况绑定远程终结点
                    IPEndPoint remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] receivedData = udpResource.Receive(ref remoteIPEndPoint);
                    string receivedText = Encoding.UTF8.GetString(receivedData);
                    Console.WriteLine($"[{DateTime.Now}] 来自 {remoteIPEndPoint}: {receivedText}");
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    // 超时异常，继续接收循环
                }
                catch (Exception ex)
                {
                    // Ends only the resource loop; the command loop keeps running.
                    Console.WriteLine("接收错误: " + ex.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// 接收原语
        /// </summary>
        private void ReceiveUdpCode()
        {
            while (isReceiving)
            {
                try
                {
                    udpCode.Client.ReceiveTimeout = 1000; // 设置接收超时时间为1秒

                    // 根据情况绑定远程终结点
                    IPEndPoint remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    byte[] receivedData = udpCode.Receive(ref remoteIPEndPoint);
                    string receivedText = Encoding.UTF8.GetString(receivedData);
                    Console.WriteLine($"{remoteIPEndPoint}: {receivedText}");

                    // Text that is not valid JSON throws JsonException and is skipped, while empty
                    // text or a frame without payload is dropped by the null check below.
                    BaseModel<object> data = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<object>>(receivedText);
                    if (data?.payload == null)
                    {
                        continue;
                    }

                    // Only Reply and Request frames are routed; HeartBeat frames and cmd values
                    // not listed fall through with no action.
                    if (data.type == Enum.EnumFrameType.Reply)
                    {
                        switch (data.payload.cmd)
                        {
                            // Search replies go to the thread pool, so many devices answering at
                            // once do not stall this loop; every other handler here runs
                            // synchronously, and receiving pauses until it returns.
                            case Command.FuncConfig.SearchDevices:
                                // 搜索设备
                                ThreadPool.QueueUserWorkItem(new WaitCallback(ResourceBase.ReceiveSearch),
                                    new MyObjectModel { myIP = remoteIPEndPoint.Address.ToString(), port = remoteIPEndPoint.Port, mybuff = receivedText, data = data });
                                break;
                            case Command.FuncConfig.UpdateRequest:

                                MyObjectModel myObjModel = new MyObjectModel { myIP = remoteIPEndPoint.Address.ToString(), port = remoteIPEndPoint.Port, mybuff = receivedText, data = data };
                                ResourceBase.ReceiveUpdateRequest(myObjModel);

                                break;

                            case Command.FuncConfig.UpdateFileStart:

                                MyObjectModel updateFileObjModel = new MyObjectModel { myIP = remoteIPEndPoint.Address.ToString(), port = remoteIPEndPoint.Port, mybuff = receivedText, data = data };
                                ResourceBase.ReceiveUpdateFileStart(updateFileObjModel);

                                break;

                            case Command.FuncConfig.UpdateFileFinish:
                                MyObjectModel updateFileFinishModel = new MyObjectModel { myIP = remoteIPEndPoint.Address.ToString(), port = remoteIPEndPoint.Port, mybuff = receivedText, data = data };
                                ResourceBase.ReceiveUpdateFileFinish(updateFileFinishModel);
                                break;

                            default:
                                break;
                        }
                    }
                    else if (data.type == Enum.EnumFrameType.Request)
                    {
                        switch (data.payload.cmd)
                        {
                            // Each handler gets the sender's address and port, the raw text and
                            // the parsed frame in a MyObjectModel.
                            case Command.FuncConfig.UpdateFileStop:
                                MyObjectModel updateFileStopModel = new MyObjectModel { myIP = remoteIPEndPoint.Address.ToString(), port = remoteIPEndPoint.Port, mybuff = receivedText, data = data };
                                ResourceBase.ReceiveUpdateFileStop(updateFileStopModel);
                                break;

                            case Command.FuncConfig.ReportUpdateState:
                                MyObjectModel reportUpdateModel = new MyObjectModel { myIP = remoteIPEndPoint.Address.ToString(), port = remoteIPEndPoint.Port, mybuff = receivedText, data = data };
                                ResourceBase.ReceiveReportUpdateState(reportUpdateModel);
                                break;

                            case Command.FuncConfig.UpdateStop:
                                MyObjectModel updateStopModel = new MyObjectModel { myIP = remoteIPEndPoint.Address.ToString(), port = remoteIPEndPoint.Port, mybuff = receivedText, data = data };
                                ResourceBase.ReceiveUpdateStop(updateStopModel);
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    // 无法解析的数据包，继续接收循环
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    // 超时异常，继续接收循环
                }
                catch (Exception ex)
                {
                    // Any other exception, such as one raised after Close, logs and ends the loop;
                    // isReceiving stays true, so the loop does not restart on its own.
                    Console.WriteLine("接收错误: " + ex.Message);
                    break;
                }
            }
        }
    }
}
