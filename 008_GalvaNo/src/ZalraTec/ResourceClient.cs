/*
 * Runs resource sessions on top of a CommandClient bound to port 8300. ResourceAsk sends a text
 * request tagged with a session ID and records a ResourceState. Receive waits for answers with
 * command 0x2090, matches each to a recorded state by that ID and fills in the file, format,
 * resolution and size limit. ResourceSendState replies with Start, NoSupport or Busy, and any of
 * these ends the session. A 50 ms timer pulses stateList so a background thread drops sessions
 * older than 5 seconds. Every message is UTF-8 text of space-separated name:value pairs ending in
 * a zero byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZalraTec
{
    public class ResourceClient
    {
        public CommandClient commandClient;

        #region private变量
        //资源量协议命令码
        private const int ResourceAskCommand = 0x2010;
        /// <summary>
        /// ResourceAskAnswer is ResourceAskCommand with 0x80 added to the low byte, the pairing
        /// CommandClient uses to stop resending the request.
        /// </summary>
        private const int ResourceAskAnswer = 0x2090;
        private const int ResourceStaAnswer = 0x2011;

        //资源会话ID
        private static int cid = 1;
        /// <summary>
        /// cid is static, so session IDs are shared by every ResourceClient instance in the
        /// process; cidLock guards its reads and increments.
        /// </summary>
        private static object cidLock = new object();
        //发送定时器
        private Timer sendTimer;
        //线程
        private Thread staThread;
        //是否关闭资源客户端
        private bool isClose = false;
        //资源会话状态列表
        private List<ResourceState> stateList = new List<ResourceState>();
        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="publicHead">公共协议头</param>
        /// <param name="localAddr">源物理地址</param>
        public ResourceClient(byte[] publicHead, byte[] localAddr)
        {
            if (publicHead == null)
            {
                throw new ArgumentNullException("ResourceClient publicHead", "publicHead is null");
            }

            if (publicHead.Length != 10)
            {
                throw new ProtocalException("new ResourceClient ,publicHead length error");
            }

            if (localAddr == null)
            {
                throw new ArgumentNullException("ResourceClient localAddr", "localAddr is null");
            }

            if (localAddr.Length != 6)
            {
                throw new ProtocalException("ResourceClient ,localAddr length error");
            }
            try
            {
                //启动command协议功能码客户端
                commandClient = new CommandClient(8300, publicHead);
                // Setting the local address here lets Send work, and ResourceAsk depends on Send.
                commandClient.SetLocalAddr(localAddr);
            }
            catch (SocketException e)
            {
                throw e;
            }
            //启动发送定时器
            sendTimer = new Timer(ResourceStaTimer);
            // Fires every 50 ms to wake ResourceStaThread for the timeout sweep.
            sendTimer.Change(0, 50);
            //启动线程
            staThread = new Thread(ResourceStaThread);
            staThread.Start();
        }

        /// <summary>
        /// 关闭资源协议客户端
        /// </summary>
        public void Close()
        {
            // The command client is closed first. Then isClose is set and stateList pulsed so the
            // sweep thread leaves its wait and exits, and finally the timer is stopped.
            commandClient.Close();
            lock (stateList)
            {
                isClose = true;
                Monitor.Pulse(stateList);
            }
            //终止发送定时器
            sendTimer.Dispose();
            return;
        }

        /// <summary>
        /// 资源类型
        /// </summary>
        public enum ResourceType
        {
            Logo,
            ScreenSaver,
            MainBackground
        }

        /// <summary>
        /// 发送资源请求
        /// </summary>
        /// <param name="dstPoint">目的端点</param>
        /// <param name="dstAddr">目的物理地址</param>
        /// <param name="type">资源类型</param>
        public void ResourceAsk(IPEndPoint dstPoint, byte[] dstAddr, ResourceType type)
        {
            if (dstPoint == null)
            {
                throw new ArgumentNullException("ResourceAsk dstPoint", "dstPoint is null");
            }

            if (dstAddr == null)
            {
                throw new ArgumentNullException("ResourceAsk dstAddr", "dstAddr is null");
            }

            if (dstAddr.Length != 6)
            {
                throw new ProtocalException("ResourceAsk ,dstAddr length error");
            }

            ResourceState state = new ResourceState();

            // For ID 1 and type Logo the request reads "CID:1 ResourceType:Logo", followed by a
            // zero byte.
            string askString = "CID:";
            lock (cidLock)
            {
                askString += cid;
                state.CID = cid;

            }
            askString += " ";

            askString += "ResourceType:";
            askString += Enum.GetName(typeof(ResourceType), type);
            // Converting the UTF-16 bytes to UTF-8 gives the same bytes as encoding the string as
            // UTF-8 directly.
            byte[] data = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(askString));
            byte[] data1 = new byte[data.Length + 1];
            Array.Copy(data, data1, data.Length);
            data1[data.Length] = 0;

            // Sent with up to three transmissions; an answer carrying ResourceAskAnswer stops the
            // remaining ones.
            commandClient.Send(dstPoint, dstAddr, ResourceAskCommand, data1);

            lock (cidLock)
            {
                // The counter advances only after the send, in a separate lock from the read
                // above.
                cid++;
            }
            state.State = ResourceState.StateType.Ask;
            state.DstEndPoint = dstPoint;
            state.dstAddr = dstAddr;
            lock (stateList)
            {
                // The state is recorded only after the send has returned. Receive later finds it
                // by CID, and the sweep drops it 5 seconds after it was created.
                stateList.Add(state);
            }
        }

        /// <summary>
        /// 发送资源状态
        /// </summary>
        /// <param name="dstPoint">目的端点</param>
        /// <param name="dstAddr">目的物理地址</param>
        /// <param name="cid">资源会话ID</param>
        /// <param name="staType">资源状态类型</param>
        public void ResourceSendState(IPEndPoint dstPoint, byte[] dstAddr, int cid, ResourceStateType staType)
        {
            if (dstPoint == null)
            {
                throw new ArgumentNullException("ResourceSendState dstPoint", "dstPoint is null");
            }

            if (dstAddr == null)
            {
                throw new ArgumentNullException("ResourceSendState dstAddr", "dstAddr is null");
            }

            if (dstAddr.Length != 6)
            {
                throw new ProtocalException("ResourceSendState ,dstAddr length error");
            }

            // When no session is recorded for this CID, nothing is sent.
            ResourceState state = GetStateByCid(cid);
            if (state != null)
            {
                string staString = "CID:";
                staString += cid;
                staString += " ";

                staString += "Answer:";
                staString += Enum.GetName(typeof(ResourceStateType), staType);
                byte[] data = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(staString));
                byte[] data1 = new byte[data.Length + 1];
                Array.Copy(data, data1, data.Length);
                data1[data.Length] = 0;

                // States are sent once, without retries.
                commandClient.SendOne(dstPoint, dstAddr, ResourceStaAnswer, data1);

                // All three ResourceStateType values are listed, so any reply sent here ends the
                // session and removes its state.
                if (staType == ResourceStateType.Busy ||
                    staType == ResourceStateType.NoSupport ||
                    staType == ResourceStateType.Start)
                {
                    lock (stateList)
                    {
                        stateList.Remove(state);
                    }
                }
            }
        }

        /// <summary>
        /// 发送ResourceState状态的应答
        /// </summary>
        /// <param name="sta">ResourceState状态对象</param>
        /// <param name="staType">资源状态类型</param>
        public void ResourceSendState(ResourceState sta, ResourceStateType staType)
        {
            // Unlike the CID overload, this one sends to the endpoint and address stored in the
            // state and does not check that the state is still in stateList.
            if (sta == null)
            {
                throw new ArgumentNullException("ResourceSendState sta", "sta is null");
            }

            string staString = "CID:";
            staString += sta.CID;
            staString += " ";

            staString += "Answer:";
            staString += Enum.GetName(typeof(ResourceStateType), staType);
            byte[] data = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(staString));
            byte[] data1 = new byte[data.Length + 1];
            Array.Copy(data, data1, data.Length);
            data1[data.Length] = 0;

            commandClient.SendOne(sta.DstEndPoint, sta.dstAddr, ResourceStaAnswer, data1);

            if (staType == ResourceStateType.Busy ||
                staType == ResourceStateType.NoSupport ||
                staType == ResourceStateType.Start)
            {
                lock (stateList)
                {
                    stateList.Remove(sta);
                }
            }
        }

        /// <summary>
        /// 资源状态类
        /// </summary>
        public class ResourceState
        {
            /// <summary>
            /// 资源格式
            /// </summary>
            public enum ResourceFormat
            {
                JPEG_YUV422
            }

            /// <summary>
            /// 发送端点
            /// </summary>
            public IPEndPoint DstEndPoint { get; set; }

            /// <summary>
            /// 数据物理地址
            /// </summary>
            public byte[] dstAddr;

            /// <summary>
            /// 状态类型
            /// </summary>
            public enum StateType
            {
                /// <summary>
                /// 请求状态
                /// </summary>
                Ask,
                /// <summary>
                /// 准备状态
                /// </summary>
                Prepare,
                /// <summary>
                /// 开始状态
                /// </summary>
                Start,
                /// <summary>
                /// 暂停状态
                /// </summary>
                Suspend,
                /// <summary>
                /// 完成状态
                /// </summary>
                Finlish
            }

            public struct ResolutionStruct
            {
                public int w;
                public int h;
            }

            /// <summary>
            /// 状态
            /// </summary>
            public StateType State { get; set; }

            /// <summary>
            /// 资源类型
            /// </summary>
            public ResourceType ResourceType { get; set; }

            /// <summary>
            /// 资源会话ID
            /// </summary>
            public int CID { get; set; }

            /// <summary>
            /// 原文件ID
            /// </summary>
            public int FileId { get; set; }

            /// <summary>
            /// 原文件路径
            /// </summary>
            public string FilePath { get; set; }

            /// <summary>
            /// 压缩文件大小最大值
            /// </summary>
            public int SizeMax { get; set; }

            /// <summary>
            /// Resolution is a field rather than a property, so Receive can set w and h on the
            /// struct in place instead of on a copy.
            /// </summary>
            public ResolutionStruct Resolution;

            /// <summary>
            /// 资源格式
            /// </summary>
            public ResourceFormat Format { get; set; }

            /// <summary>
            /// Set when the state is created, in ResourceAsk before the request is sent; the sweep
            /// removes the state 5 seconds after this value.
            /// </summary>
            public long startTick = DateTime.UtcNow.Ticks;

            public ResourceState()
            {
                this.Resolution = new ResolutionStruct();
            }
        }

        /// <summary>
        /// 资源状态类型
        /// </summary>
        public enum ResourceStateType
        {
            Start,
            NoSupport,
            Busy
        }

        /// <summary>
        /// 按资源会话ID查找资源状态
        /// </summary>
        /// <param name="cid">资源会话ID</param>
        /// <returns>资源状态，未找到时为null</returns>
        private ResourceState GetStateByCid(int cid)
        {
            // Linear search that returns the first state with the given ID, or null.
            foreach (ResourceState state in stateList)
            {
                if (state.CID == cid)
                {
                    return state;
                }
            }
            return null;
        }

        /// <summary>
        /// 从请求字符串中拆分参数名和参数值
        /// </summary>
        /// <param name="str">请求字符串</param>
        /// <returns>拆分后的字符串数组，第一个是参数名，第二个是参数值</returns>
        public static string[] GetSplitString(string str)
        {
            // Splits at the first colon only and upper-cases the name, so "FilePath:a:b" gives
            // "FILEPATH" and "a:b". Returns null when there is no colon or when the colon is the
            // first character.
            string[] strRec = new string[2];

            Int32 k = str.IndexOf(":");
            if (k <= 0)
                return null;
            strRec[0] = str.Substring(0, k).ToUpper();
            strRec[1] = str.Substring(k + 1, str.Length - k - 1);

            return strRec;
        }

        /// <summary>
        /// 接受获得资源状态
        /// </summary>
        /// <returns>资源状态</returns>
        public ResourceState Receive()
        {
            while (true)
            {
                // CommandClient.Receive overwrites this endpoint when a frame passes its length
                // check.
                IPEndPoint point = new IPEndPoint(IPAddress.Any,8300);
                CommandClient.Package package = commandClient.Receive(ref point);
                // A null package or one with another command ends the call with null; only answers
                // keep the loop going.
                if (package != null && package.Command == ResourceAskAnswer)
                {
                    try
                    {
                        string str = Encoding.UTF8.GetString(package.Data);
                        string[] strs = str.Split(' ');
                        ResourceState unResState = null;

                        // The first pass only locates the session; if several CID pairs appear,
                        // the last one decides.
                        for (int i = 0; i < strs.Length; i++)
                        {
                            string[] varNamVal = GetSplitString(strs[i]);
                            if (varNamVal == null)
                                continue;
                            if (varNamVal[0] == "CID")
                            {
                                int cid = Convert.ToInt32(varNamVal[1]);
                                unResState = GetStateByCid(cid);
                            }
                        }
                        // An answer for an unknown or expired session is skipped, and the method
                        // waits for the next package.
                        if (unResState == null)
                        {
                            continue;
                        }
                        bool noSupport = false;
                        for (int i = 0; i < strs.Length; i++)
                        {
                            string[] varNamVal = GetSplitString(strs[i]);
                            if (varNamVal == null)
                                continue;
                            switch (varNamVal[0])
                            {
                                case "CID":
                                    unResState.CID = Convert.ToInt32(varNamVal[1]);
                                    break;
                                case "FILEID":
                                    unResState.FileId = Convert.ToInt32(varNamVal[1]);
                                    break;
                                case "FILEPATH":
                                    unResState.FilePath = varNamVal[1].ToString();
                                    break;
                                // Only the exact value "JPEG;YUV422" is accepted. Any other format
                                // is refused with NoSupport, and that reply also removes the
                                // state.
                                case "FORMAT":
                                    switch (varNamVal[1])
                                    {
                                        case "JPEG;YUV422":
                                            unResState.Format = ResourceState.ResourceFormat.JPEG_YUV422;
                                            break;
                                        default:
                                            ResourceSendState(unResState.DstEndPoint, unResState.dstAddr, unResState.CID, ResourceStateType.NoSupport);
                                            noSupport = true;
                                            break;
                                    }
                                    break;
                                case "RESOLUTION":
                                    // Expects the width and height separated by a semicolon, such
                                    // as "800;480". Any other number of parts marks the answer
                                    // unsupported without sending a reply.
                                    string[] resolu = varNamVal[1].Trim().Split(';');
                                    if (resolu.Length != 2)
                                    {
                                        noSupport = true;
                                        break;
                                    }
                                    unResState.Resolution.w = Convert.ToInt32(resolu[0]);
                                    unResState.Resolution.h = Convert.ToInt32(resolu[1]);
                                    break;
                                case "SIZEMAX":
                                    unResState.SizeMax = Convert.ToInt32(varNamVal[1]);
                                    break;
                            }
                        }
                        // An unsupported answer is not returned; the loop waits for another
                        // package.
                        if (noSupport)
                        {
                            continue;
                        }
                        // A fully parsed answer moves the session to Prepare and hands it to the
                        // caller, who replies through ResourceSendState.
                        unResState.State = ResourceState.StateType.Prepare;
                        return unResState;
                    }
                    catch (Exception e)
                    {
                        // Parse failures, such as a non-numeric value, are logged and the loop
                        // continues. Fields already set before the failure keep their new values.
                        ManagerCenter.IO.LogWrite.Add_log_unusual("public ResourceState Receive()异常"+e.ToString());
                        continue;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 发送线程方法
        /// </summary>
        private void ResourceStaThread()
        {
            // Each timer pulse triggers one sweep, carried out while holding the lock.
            while (!isClose)
            {
                lock (stateList)
                {
                    if (isClose)
                        break;
                    Monitor.Wait(stateList);

                    for (int i = 0; i < stateList.Count; i++)
                    {
                        // 50 * 1000 * 1000 ticks of 100 ns is 5 seconds. Younger states stay;
                        // older ones are removed, and i-- keeps the index on the element that
                        // shifted down.
                        if (DateTime.UtcNow.Ticks - stateList[i].startTick < 50 * 1000 * 1000)
                        {	//未超时
                            continue;
                        }
                        stateList.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// 定时器回调方法
        /// </summary>
        /// <param name="state">状态</param>
        private void ResourceStaTimer(Object state)
        {
            // Only wakes the sweep thread.
            lock (stateList)
            {
                Monitor.Pulse(stateList);
            }
            return;
        }
    }
}
