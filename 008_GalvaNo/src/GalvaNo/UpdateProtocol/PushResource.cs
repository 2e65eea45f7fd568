/*
 * Builds and tracks resource-push messages for devices reached over UDP. ResourceAsk formats a
 * zero-terminated UTF-8 text payload carrying the shared counter cid, records a pending
 * ResourceState in stateList, prepends a common header and hands the packet to udp_connect with
 * retries. The ResourceSendState overloads build "Answer" payloads and drop the matching pending
 * entry when a Busy, NoSupport or Start answer arrives. Send needs SetLocalAddr to have been
 * called first; it then goes through SendUdp and GetUdpPackArray to lay out header and data bytes.
 */
using ZalraTec;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using VS802_Update.Cls;
using GalvaNo.Data;
using ManagerCenter;

namespace GalvaNo.UpdateProtocol
{
    public class PushResource
    {
        private Udp_Connect udp_connect = null;
        /// <summary>
        /// 发送端地址
        /// </summary>
        public byte[] SrcAddr;
        /// <summary>
        /// Guards reads and increments of the static cid, which all instances share.
        /// </summary>
        private static object cidLock = new object();

        private byte[] publicHead = new byte[ProtocolConf.VS801ProtocalHeadLen];

        private byte[] localAddr = null;

        /// <summary>
        /// Shared by every PushResource instance; each ResourceAsk stamps its state with the
        /// current value and then advances it by one.
        /// </summary>
        public static int cid = 1;

        /// <summary>
        /// 下发升级状态集合
        /// </summary>
        private List<ResourceState> stateList = new List<ResourceState>();
        /// <summary>
        /// Holds the most recent ask only; each ResourceAsk overwrites it, and
        /// update_Protocol_Ask_Delegate removes whatever it refers to at that moment.
        /// </summary>
        private ResourceState sta;

        public PushResource(Udp_Connect udp_connect)
        {
            this.udp_connect = udp_connect;
        }


        /// <summary>
        /// Splits at the first colon and upper-cases the part before it, so "ab:c:d" gives ["AB",
        /// "c:d"]; returns null when there is no colon or the colon is the first character.
        /// </summary>
        static public string[] GetSplitString(string str)//设备平台类型解析
        {
            string[] sstr = new string[2];
           
            int spl1 = str.IndexOf(":");
            if (spl1 > 0)
            {
                sstr[0] = str.Substring(0, spl1).ToUpper();
                sstr[1] = str.Substring(spl1 + 1, str.Length - spl1-1);
                return sstr;//0设备型号，1√
            }
            else
                return null;
        }

        /// <summary>
        /// Throws when dstPoint or the device address is missing or the address length differs from
        /// ProtocolConf.VS801ProtocalAddrLen; otherwise returns the full header-plus-payload bytes
        /// it also queued for sending.
        /// </summary>
        public byte[] ResourceAsk(IPEndPoint dstPoint, DEVICE_BASE_INFO device_base_info, ResourceType type)
        {
            byte[] dstAddr = device_base_info.dest_addr;
            DEVICE_BASE_INFO t = device_base_info;
            if (dstPoint == null)
            {
                throw new ArgumentNullException("ResourceAsk dstPoint", "dstPoint is null");
            }


            if (dstAddr == null)
            {
                throw new ArgumentNullException("ResourceAsk dstAddr", "dstAddr is null");
            }

            if (dstAddr.Length != ProtocolConf.VS801ProtocalAddrLen)
            {
                throw new ProtocalException("ResourceAsk ,dstAddr length error");
            }

            ResourceState askSta = new ResourceState();
            sta = askSta;
            string infoStr = "CID:";
            lock (cidLock)
            {
                infoStr += cid.ToString();
                sta.CID = cid;      //cid
            }

            infoStr += " ";
            infoStr += "ResourceType:";
            infoStr += Enum.GetName(typeof(ResourceType), type);//Logo or Wallpaper

            // The Unicode bytes are re-encoded to UTF-8 and a 0x00 terminator is appended, so a
            // 23-character ASCII string becomes a 24-byte payload.
            byte[] utf8 = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(infoStr));
            byte[] payload = new byte[utf8.Length + 1];
            Array.Copy(utf8, payload, utf8.Length);
            payload[utf8.Length] = 0x00;

            lock (cidLock)
            {
                cid++;
            }
            sta.State = ResourceState.StateType.Ask;  //询问升级中

            sta.DstEndPoint = dstPoint;
            sta.dstAddr = dstAddr;

            // The entry is stored before sending, so a reply that arrives quickly can already be
            // found by GetStateByCid.
            lock (stateList)
            {
                stateList.Add(askSta);       	    //将询问状态保存在回复列表里
            }

            Header head = new Header();
            // The length argument is the payload size plus 42; a 24-byte payload gives 66.
            byte[] udpbyte = head.CommonDataHead(t.dest_addr, (byte)0x20, (byte)0x10, (short)(payload.Length + 42)); // 42 是去掉参数外的指令长度
            byte[] final = new byte[payload.Length + udpbyte.Length];
            Array.Copy(udpbyte, 0, final, 0, udpbyte.Length);
            Array.Copy(payload, 0, final, udpbyte.Length, payload.Length);//拷贝指令结构

            // Build_Pack_Magic runs after the increment above, so an ask stamped with cid 7 passes
            // "ResourceAsk8" followed by the destination IP.
            udp_connect.creat_udp_pack_new1115(t.dest_ip, t.dest_addr, ProtocolConf.VS801ProtocalCommanPort, final, final.Length, 4, 1, 500, (int sendtime) =>
            {
                // When the callback reports the fourth send, the pending entry is removed under
                // the list lock, so an unanswered ask does not stay in stateList.
                if (sendtime == 4)
                {
                    lock (stateList)
                    {
                        stateList.Remove(askSta);
                    }
                }
            }, Build_Pack_Magic("ResourceAsk", t.dest_ip));

            return final;
        }
        /// <summary>
        /// 升级命令发送回调
        /// </summary>
        /// <param name="sendtime"></param>
        void update_Protocol_Ask_Delegate(int sendtime)
        {
            switch (sendtime)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    stateList.Remove(sta);
                    break;
            }

        }
        /// <summary>
        /// Concatenates the command name, the current cid and the IP text with no separators, e.g.
        /// "ResourceAsk" + 8 + the IP.
        /// </summary>
        public string Build_Pack_Magic(string cmd_str, string dest_ip)
        {
            string str = cmd_str;
            str += cid.ToString();
            str += dest_ip;
            return str;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose CID matches, or null when none does.
        /// </summary>
        public ResourceState GetStateByCid(int cid)
        {
            foreach (ResourceState sta in stateList)
            {
                if (sta.CID == cid)
                {
                    return sta;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no pending entry has this cid; otherwise returns "CID:&lt;cid&gt;
        /// Answer:&lt;name&gt;" as zero-terminated UTF-8.
        /// </summary>
        public byte[] ResourceSendState(IPEndPoint dstPoint, byte[] dstAddr, int cid, ResourceStateType staType)
        {
            if (dstPoint == null)
            {
                throw new ArgumentNullException("ResourceSendState dstPoint", "dstPoint is null");
            }

            if (dstAddr == null)
            {
                throw new ArgumentNullException("ResourceSendState dstAddr", "dstAddr is null");
            }

            if (dstAddr.Length != ProtocolConf.VS801ProtocalAddrLen)
            {
                throw new ProtocalException("ResourceSendState ,dstAddr length error");
            }

            //查询该CID是否存在，存在则移出
            ResourceState sta = GetStateByCid(cid);
            if (sta != null)
            {
                string infoStr = "CID:";

                infoStr += cid.ToString();
                infoStr += " ";

                infoStr += "Answer:";
                infoStr += Enum.GetName(typeof(ResourceStateType), staType);

                byte[] utf8 = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(infoStr));
                byte[] payload = new byte[utf8.Length + 1];
                Array.Copy(utf8, payload, utf8.Length);
                payload[utf8.Length] = 0x00;

                // These three are every named member of ResourceStateType, so the entry is kept
                // only for a value cast from an undefined number, whose name comes back null and
                // adds nothing to the text.
                if (staType == ResourceStateType.Busy ||
                    staType == ResourceStateType.NoSupport ||
                    staType == ResourceStateType.Start
                    )
                {
                    lock (stateList)
                    {
                        stateList.Remove(sta);	                    //收到状态回复，删除该条状态
                    }

                }

                return payload;
            }
            return null;
        }
        /// <summary>
        /// Takes the state object directly instead of looking it up by cid; List.Remove on an entry
        /// already gone simply returns false.
        /// </summary>
        public byte[] ResourceSendState(ResourceState sta, ResourceStateType staType)
        {
            if (sta == null)
            {
                throw new ArgumentNullException("ResourceSendState sta", "sta is null");
            }

            string infoStr = "CID:";

            infoStr += sta.CID.ToString();
            infoStr += " ";

            infoStr += "Answer:";
            infoStr += Enum.GetName(typeof(ResourceStateType), staType);

            byte[] utf8 = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(infoStr));
            byte[] payload = new byte[utf8.Length + 1];
            Array.Copy(utf8, payload, utf8.Length);
            payload[utf8.Length] = 0x00;

            if (staType == ResourceStateType.Busy ||
                staType == ResourceStateType.NoSupport ||
                staType == ResourceStateType.Start
                )
            {
                lock (stateList)
                {
                    stateList.Remove(sta);	                    //收到状态回复，删除该条状态
                }

            }

            return payload;

        }

        /// <summary>
        /// Only the member names reach the payload text, not these numeric values.
        /// </summary>
        public enum ResourceStateType
        {
            Start = 0x00,
            NoSupport = 0x01,     //不支持该资源
            Busy = 0x02,    //占用
        }

        public void Send(IPEndPoint dstPoint, byte[] dstAddr, int command, byte[] data)
        {
            // SetLocalAddr must run before Send, or this check throws.
            if (localAddr == null)
            {
                throw new ArgumentNullException("Send localAddr", "localAddr is null");
            }

            if (localAddr.Length != ProtocolConf.VS801ProtocalAddrLen)
            {
                throw new ProtocalException("Send ,localAddr length error");
            }

            // Uses three retries and a 300 ms span, with auto-stop and buffering enabled.
            SendUdp(dstPoint, localAddr, dstAddr, command, data, 3, 300, true, true);

        }

        private void SendUdp(IPEndPoint dstPoint, byte[] srcAddr, byte[] dstAddr, int command, byte[] data, int reSendTimes, int reSendSpan, bool autoStop, bool bufferEnable)//datalen最大只能254字节
        {
            if (dstPoint == null || srcAddr == null || dstAddr == null)
            {
                throw new ArgumentNullException("SendUdp", "arg is null");
            }

            //格式化成要发送的报文格式
            SendPackage sendPackage = new SendPackage(data, command >> 8, command & 0xff);      //应答信息funcode = 0x00
            sendPackage.SrcAddr = srcAddr;
            sendPackage.DstAddr = dstAddr;
            sendPackage.dstPoint = dstPoint;
            sendPackage.reSendCount = 1;
            // Converts milliseconds to 100-nanosecond ticks: 300 ms gives 3,000,000 ticks.
            sendPackage.reSendSpanTicks = reSendSpan * 1000 * 10;
            sendPackage.autoStop = autoStop;
            byte[] udpPack = GetUdpPackArray(sendPackage);
        }

        /// <summary>
        /// Rejects null or wrong-length addresses before storing the reference used by Send.
        /// </summary>
        public void SetLocalAddr(byte[] localAddr)
        {
            if (localAddr == null)
            {
                throw new ArgumentNullException("SetLocalAddr localAddr", "localAddr is null");
            }

            if (localAddr.Length != ProtocolConf.VS801ProtocalAddrLen)
            {
                throw new ProtocalException("SetLocalAddr ,localAddr length error");
            }

            this.localAddr = localAddr;

        }

        /// <summary>
        /// 生成packeage对应Array(byteByffer)
        /// </summary>
        /// <param name="sendPackage"> 包 </param>
        /// <returns>byte</returns>
        private byte[] GetUdpPackArray(SendPackage sendPackage)
        {
            // The packet is the CommandHead bytes followed by the data; with no data, dataLen is 0
            // and the packet is the header alone.
            CommandHead head = new CommandHead();
            head.PublicHead = ManagerCenter.Header.PublicHead;       //设置头

            //打包
            head.srcAddr = sendPackage.SrcAddr;
            head.dstAddr = sendPackage.DstAddr;

            head.commandCode[0] = (byte)sendPackage.FunCode;
            head.commandCode[1] = (byte)sendPackage.CommandCode;
            if (sendPackage.Data != null)
            {
                head.dataLen = sendPackage.Data.Length;
            }
            else
            {
                head.dataLen = 0;
            }

            byte[] udpHeadByte = head.udpHeadByte;
            // With a header of H bytes and 24 data bytes, the array is H + 24 long and the data
            // starts at offset H.
            byte[] udpPack = new byte[head.headerLen + head.dataLen];

            Array.Copy(udpHeadByte, 0, udpPack, 0, head.headerLen);//拷贝头

            if (sendPackage.Data != null)
            {
                Array.Copy(sendPackage.Data, 0, udpPack, head.headerLen, sendPackage.Data.Length);//拷贝参数
            }


            return udpPack;
        }

    }
}
