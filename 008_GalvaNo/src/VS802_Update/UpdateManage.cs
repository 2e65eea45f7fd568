/*
 * Runs device discovery, developer-mode requests, single-file transfers and batched device updates
 * over UDP, and parses resource-push answers that arrive on a second port. The constructor starts
 * a background consumer thread and opens two UDP channels. Both channels share one receive
 * callback, which copies each datagram into a queue; DealMesInfo drains that queue in arrival
 * order and dispatches each item by the port it came in on. On the common port, packets are routed
 * by the function and command bytes at offsets 4 and 5 and by the 4-byte connection ID (CID) at
 * offset 0, to the matching DeviceTask or FileTask. Outgoing asks register a send-count callback,
 * which moves a search from one address to the next or reports a developer request as failed. An
 * update batch keeps at most UPDATE_DEVICE_MAX tasks running and refills free slots from idle
 * devices each time one finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using VS802_Update.Cls;
using GalvaNo.UpdateProtocol;
using ZalraTec;

namespace VS802_Update
{
    /// <summary>
    /// One instance holds at most one active search, one pending developer request and one update
    /// batch, gated by search_flag, developer_flag and update_flag. Alongside these it holds any
    /// number of standalone file transfers, which are told apart only by CID and fid.
    /// </summary>
    public class UpdateManage
    {
        #region  委托

        /// <summary>
        /// Invoked when a search ends. It receives device_search_list itself, not a copy.
        /// </summary>
        public delegate void Device_Search_Finish_Delegate(List<DEVICE_BASE_INFO> dev_info_list);

        /// <summary>
        /// Receives the share of addresses searched so far, from 0 to 100.
        /// </summary>
        public delegate void Device_Search_Progress_Delegate(int progress);

        /// <summary>
        /// The two counts always add up to the list length, because the failure count is computed
        /// as Count minus the number of successes.
        /// </summary>
        public delegate void Update_Finish_Delegate(List<DEVICE_INFO> dev_info_list, int success_count, int fail_count);

        /// <summary>
        /// Receives the average progress over every device in the batch, truncated to an integer.
        /// </summary>
        public delegate void Update_Progress_Delegate(int progress);

        /// <summary>
        /// result is false both when the device answers with a zero status byte and when no answer
        /// comes before the ask's send count runs out.
        /// </summary>
        public delegate void Device_Developer_Delegate(string dest_ip, byte[] dest_addr, Protocol.DEVELOPER_CONTROL type, bool result);


        #endregion 

        #region 变量与类型定义

        // 常量定义//////////////////////////////////////////////
        private const string BROCAST_IP = "255.255.255.255"; // 广播IP
        /// <summary>
        /// Used for search, developer, update and file-transfer traffic, as both the local and
        /// destination port in task descriptors. DealMesInfo also uses it to pick
        /// Udp_file_Recv_deal.
        /// </summary>
        private const int COMMON_PORT = 16802;               // 常用通道端口号
        /// <summary>
        /// toggle_device_update stops creating tasks once device_task_list reaches this count.
        /// set_device_max changes it for later refills only.
        /// </summary>
        private int UPDATE_DEVICE_MAX = 50;                  // 最大并发设备数量
        /// <summary>
        /// With a value of 1, a failed device reaches try_count 1, which is not below the maximum,
        /// so each device gets a single attempt and is then marked finished with result false.
        /// </summary>
        private int UPDATE_TRY_MAX = 1;                      // 最大重试次数	
        
        // 委托定义///////////////////////////////////////////
        public Device_Search_Finish_Delegate device_search_deal;
        /// <summary>
        /// Replaced by search_device on every search. Both call sites skip a null callback.
        /// </summary>
        public Device_Search_Progress_Delegate device_search_progress;
        public Update_Finish_Delegate update_finish_deal;
        public Update_Progress_Delegate update_progress_deal;

        // 全局变量定义////////////////////////////////////////
        public string local_ip;
        /// <summary>
        /// Primary channel; every device and file task created here is given this instance when it
        /// is built.
        /// </summary>
        public Udp_Connect udp_connect;
        /// <summary>
        /// Shares Udp_Recv_Deal with udp_connect, and DealMesInfo separates the two streams by
        /// port.
        /// </summary>
        public Udp_Connect udp_connect2;  //用于推送资源
        /// <summary>
        /// Bound to udp_connect2, so it has to be rebuilt whenever that channel is replaced, as
        /// set_local_ip does.
        /// </summary>
        public GalvaNo.UpdateProtocol.PushResource push;

        /// <summary>
        /// Six-byte device address sent inside each search ask.
        /// </summary>
        public class DEVICE_ADDR
        {
            public byte[] addr = new byte[6];
        };
        /// <summary>
        /// Addresses are searched strictly in order. current_search_addr indexes the one whose ask
        /// is in flight and advances only when that ask's last send completes.
        /// </summary>
        public List<DEVICE_ADDR> sear_addr_list = null;
        public int current_search_addr = 0;
        public string search_sec_code = "";
        public string search_dev_modle = "";
        /// <summary>
        /// CID of the running search. deal_search drops any reply whose first four bytes differ, so
        /// replies from earlier searches cannot join the current list.
        /// </summary>
        public byte[] search_cid;
        /// <summary>
        /// The caller's own list during a batch; stat, result, progress, try_count and cid are
        /// written into its elements in place.
        /// </summary>
        private List<DEVICE_INFO> device_info_list = new List<DEVICE_INFO>();
        /// <summary>
        /// Running update tasks, looked up by CID for both incoming packets and completion
        /// callbacks.
        /// </summary>
        public List<DeviceTask> device_task_list = new List<DeviceTask>();
        /// <summary>
        /// Held while tasks are created and while completions are handled, so refills and removals
        /// on device_task_list do not interleave. Monitor locks are reentrant, so
        /// toggle_device_update can take it again from inside DeviceTask_Finish_CallBack.
        /// </summary>
        private object device_finish_lock = new object();
        /// <summary>
        /// Separate from device_finish_lock, so progress reports do not wait for completion
        /// handling.
        /// </summary>
        private object device_progress_lock = new object(); 
        /// <summary>
        /// Stays true from update_device until the last device finishes; while it is set, further
        /// batches are refused.
        /// </summary>
        public bool update_flag = false;

        // 设备搜索功能变量定义////////////////////////////////
        public bool search_flag = false;
        /// <summary>
        /// Filled by deal_search under lock_device_search_list, with one entry per responding IP
        /// address.
        /// </summary>
        public List<DEVICE_BASE_INFO> device_search_list = new List<DEVICE_BASE_INFO>(); // 搜寻设备列表

        // 设备开发者操作变量定义 ////////////////////////////
        private byte[] developer_cid;
        private byte[] developer_dest_addr;
        private Protocol.DEVELOPER_CONTROL developer_type;
        private Device_Developer_Delegate developer_callback;

        // 文件传输变量定义////////////////////////////////////
        public class FILE_TASK_INFO
        {
            /// <summary>
            /// The task's own callbacks point at this manager, which looks the entry up by CID and
            /// forwards to finish_callback and progress_callback.
            /// </summary>
            public FileTask task;
            public FileTask.FileTask_Finish_CallBack finish_callback;
            public FileTask.FileTask_Progress_CallBack progress_callback;
        };
        /// <summary>
        /// Standalone transfers. An entry is added before its task starts and removed in
        /// FileTask_Finish_CallBack.
        /// </summary>
        private List<FILE_TASK_INFO> file_task_list = new List<FILE_TASK_INFO>();
        private object file_task_lock = new object();

        /// <summary>
        /// Set by Developer_Control and cleared either by a matching reply or by the timeout
        /// callback.
        /// </summary>
        private bool developer_flag = false;         // 正在操作设备开发者
        private string developer_model = "";         // 开发者协议中设备型号
        private string developer_dest_ip = "";       // 开发者协议中目的IP地址
        /// <summary>
        /// Serializes the check-then-add on device_search_list between thread-pool parses of search
        /// replies.
        /// </summary>
        private readonly object lock_device_search_list = new object();   //设备列表互斥锁
        #endregion 

        // 构造函数:用于初始化相关变量///////////////////////////
        public UpdateManage(string local_ip)
        {
            // The consumer thread loops for the object's lifetime. As a background thread it does
            // not keep the process running.
            DealRevMesInfo = new Thread(this.DealMesInfo);
            DealRevMesInfo.IsBackground = true;
            DealRevMesInfo.Start();
            
            this.local_ip = local_ip;
            // udp_connect only gets its receive callback after construction, so datagrams start
            // flowing at start_recv.
            udp_connect = new Udp_Connect(local_ip, COMMON_PORT);
            //注册UDP消息接收事件
            udp_connect.udp_recv_delegate = new Udp_Connect.Udp_Recv_Delegate(Udp_Recv_Deal);
            //打开UDP接收通道
            udp_connect.start_recv();

            // Second channel on the resource-push port. It feeds the same queue, and the port
            // tells DealMesInfo which handler to use.
            udp_connect2 = new Udp_Connect(local_ip, ProtocolConf.VS801ProtocalCommanPort);
            //注册UDP消息接收事件
            udp_connect2.udp_recv_delegate = new Udp_Connect.Udp_Recv_Delegate(Udp_Recv_Deal);
            //打开UDP接收通道
            udp_connect2.start_recv();

            // Resource pushes go out through udp_connect2.
            push = new GalvaNo.UpdateProtocol.PushResource(udp_connect2);
        }

        /// <summary>
        /// Rebinds both channels to a new local address. The old pair is closed only when
        /// udp_connect exists, and both are then rebuilt with the same callback. Tasks created
        /// earlier were handed the previous udp_connect instance.
        /// </summary>
        public void set_local_ip(string ip)
        {
            if (udp_connect != null)
            {
                udp_connect.close();
                udp_connect2.close();
            }
            local_ip = ip;
            udp_connect = new Udp_Connect(local_ip, COMMON_PORT);
            //注册UDP消息接收事件
            udp_connect.udp_recv_delegate = new Udp_Connect.Udp_Recv_Delegate(Udp_Recv_Deal);
            //打开UDP接收通道
            udp_connect.start_recv();

            udp_connect2 = new Udp_Connect(local_ip, ProtocolConf.VS801ProtocalCommanPort);
            //注册UDP消息接收事件
            udp_connect2.udp_recv_delegate = new Udp_Connect.Udp_Recv_Delegate(Udp_Recv_Deal);
            //打开UDP接收通道
            udp_connect2.start_recv();
            // Rebuilt so that resource pushes use the new second channel.
            push = new GalvaNo.UpdateProtocol.PushResource(udp_connect2);
        }

        #region 设备搜索管理///////////////////////////////////////////////////////////////

        /// <summary>
        ///  搜索设备
        /// </summary>
        ///<returns>
        ///操作返回值：
        ///false： 正在操作
        ///true：启动设备搜寻
        ///</returns>
        public bool search_device(string sec_code, string dev_modle, List<DEVICE_ADDR> list, Device_Search_Progress_Delegate func,
                                Device_Search_Finish_Delegate func1)
        {
            // A call made while a search is running returns false and leaves that search's state
            // untouched.
            if (search_flag == false)
            {
                search_flag = true;
                // Earlier results are cleared. Late replies to the previous search are still
                // rejected, because search_cid is replaced below.
                device_search_list.Clear();
                current_search_addr = 0;  
                // The list must hold at least one address, since index 0 is sent right away.
                sear_addr_list = list;
                search_dev_modle = dev_modle;
                search_sec_code = sec_code;
                device_search_progress = func;
                device_search_deal = func1;
                // A fresh random CID marks this search; all of its addresses reuse it, so every
                // reply lands in one list.
                search_cid = Get_Cid();

                sear_addr_list_printf(sear_addr_list);
                // The filter text is a single key=value line holding the security code.
                string search_sdp = "SecCode=" + search_sec_code + "\n";
                // Clears the shared cancel flag that Device_Search_Ask_Delegate checks between
                // addresses.
                GalvaNo.MainForm.update_cancel_flag = false;
                // Only the first address is sent here; each later one is sent from the send
                // callback after the previous address completes.
                Send_Device_Search_Ask(search_cid, sear_addr_list[current_search_addr].addr, search_dev_modle, search_sdp);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Only clears the flag. The next send callback then delivers the results gathered so far
        /// and sends no more asks.
        /// </summary>
        public void search_stop()
        {
            if (search_flag)
                search_flag = false;
        }



        /// <summary>
        /// Prints each address as six decimal byte values.
        /// </summary>
        public static void sear_addr_list_printf(List<DEVICE_ADDR> list)
        {
            System.Console.WriteLine("Search Addr List:");
            for (int i = 0; i < list.Count; i++)
            {
                System.Console.WriteLine("addr:" + list[i].addr[0].ToString() + " " + list[i].addr[1].ToString() + 
                            " " + list[i].addr[2].ToString() + " " + list[i].addr[3].ToString() + " " + 
                            list[i].addr[4].ToString() + " " +list[i].addr[5].ToString());
            }
        }

        //作为搜索完成回调函数进行处理
        private void deal_device_search() 
        {
            // The wait and delivery happen only when a finish callback is set.
            if (device_search_deal != null)
            {
                // The 500 ms wait blocks the thread running the send callback. Replies still being
                // parsed on the thread pool can be added to the list during it.
                System.Threading.Thread.Sleep(500);
                // Hands over the live list; deal_search can still append to it afterwards.
                device_search_deal(device_search_list);
            }
        }


        /// <summary>
        /// Raised once per searched address with the cumulative device list, not only the devices
        /// found at that address.
        /// </summary>
        public delegate void delegate_group_Device_Search_finesh(UpdateManage.DEVICE_ADDR dev_adr, List<DEVICE_BASE_INFO> list);

        public event delegate_group_Device_Search_finesh group_Device_Search_finesh;

        /// <summary>
        /// Send-count callback for each search ask. It does nothing until the count reaches 3, the
        /// same count passed to creat_udp_pack, so an address counts as done only after its last
        /// broadcast.
        /// </summary>
        private void Device_Search_Ask_Delegate(int sendtime)
        {
            switch (sendtime)
            {
                case 3:
                    break;
                default:
                    return;
            }

            if (search_flag)
            {
                // The finished address is reported before the index moves past it.
                group_Device_Search_finesh(sear_addr_list[current_search_addr], device_search_list);
                current_search_addr++;
                if (device_search_progress != null)
                {
                    // Example: with 4 addresses, finishing the first gives 1*100/4 = 25, and
                    // finishing the last gives 100.
                    device_search_progress(current_search_addr * 100 / sear_addr_list.Count);
                }
                //增加取消搜索
                if (current_search_addr < sear_addr_list.Count)
                {
                    // Cancellation is seen only between addresses; the address in progress always
                    // runs to its last send.
                    if ((GalvaNo.MainForm.update_cancel_flag == true))
                    {
                        deal_device_search();
                        search_flag = false;
                    }
                    else
                    {
                        string search_sdp = "SecCode=" + search_sec_code + "\n";
                        // The next address reuses the same CID and filter.
                        Send_Device_Search_Ask(search_cid, sear_addr_list[current_search_addr].addr, search_dev_modle,search_sdp);
					}
                }
                else
                {
                    // All addresses are done: results are delivered and the search ends.
                    deal_device_search();
                    search_flag = false;
                }
            }
            else
            {
                // A search stopped through search_stop still delivers its results here, on the
                // next completed send.
                deal_device_search();
            }
        }
        /// <summary>
        /// Broadcasts on COMMON_PORT. The target address travels inside the packet built by
        /// Protocol, and the tag "DeviceSearch" names the queued send.
        /// </summary>
        private void Send_Device_Search_Ask(byte[] cid, byte[] dest_addr, string dev_model, string filter_string)
        {
            Protocol.SEND_BUFF send_buff = Protocol.Creat_DeviceSearch_Pack(cid, dest_addr, dev_model,filter_string);
            udp_connect.creat_udp_pack(BROCAST_IP, COMMON_PORT, send_buff.buff, (int)send_buff.len, 3, 1, 500, Device_Search_Ask_Delegate, "DeviceSearch");
        }
        #endregion

        #region 设备开发者操作管理/////////////////////////////////////////////////////////
        /// <summary>
        /// Returns false, sending nothing, while a request is pending or when dest_addr is null.
        /// Otherwise it stores the request context and unicasts one ask. The outcome arrives later
        /// through func: from the reply branch of Udp_file_Recv_deal, or with false from
        /// Device_Developer_Ask_Delegate.
        /// </summary>
        public bool Developer_Control(string account, string password, string dev_model, string dest_ip, byte[] dest_addr, Protocol.DEVELOPER_CONTROL type, Device_Developer_Delegate func)
        {

            if ((developer_flag == true) || (dest_addr == null))
            {
                return false;
            }
            // The reply is accepted only if its first four bytes equal this CID and it comes from
            // dest_ip.
            developer_cid = Get_Cid();
            developer_model = dev_model;
            developer_dest_ip = dest_ip;
            developer_dest_addr = dest_addr;
            developer_type = type;
            developer_callback = func;

            // Set before sending and cleared on reply or timeout.
            developer_flag = true;
            Send_Developer_Ask(developer_dest_ip, developer_cid, developer_dest_addr, developer_model, developer_type, build_developer_sdp(account, password));
            return true;
        }

        /// <summary>
        /// Example: account "a" and password "b" give "Account=a\nPassword=b\n" followed by a NUL
        /// character.
        /// </summary>
        public string build_developer_sdp(string account, string password)
        {
            string software_sdp = "";
            software_sdp += "Account=" + account + "\n";
            software_sdp += "Password=" + password + "\n";
            software_sdp += "\0";
            return software_sdp;
        }

        /// <summary>
        /// Timeout path. It acts only when the send count reaches 4, the count given in
        /// Send_Developer_Ask. It then frees the slot for a new request and reports false.
        /// </summary>
        private void Device_Developer_Ask_Delegate(int sendtime)
        {
            switch (sendtime)
            {
                case 4:
                    break;
                default:
                    return;
            }

            developer_flag = false;
            if (developer_callback != null)
            {
                developer_callback(developer_dest_ip, developer_dest_addr, developer_type, false);
            }
        }

        /// <summary>
        /// Unicast to the device's IP address under the tag "DeveloperAsk", which the reply handler
        /// uses to drop the pending ask.
        /// </summary>
        private void Send_Developer_Ask(string dest_ip, byte[] cid, byte[] dest_addr, string dev_model, Protocol.DEVELOPER_CONTROL type, string sdp_info)
        {
            Protocol.SEND_BUFF send_buff = Protocol.Creat_UpdateDeveloperAsk_Pack(cid, dest_addr, dev_model, type, sdp_info);
            udp_connect.creat_udp_pack(dest_ip, COMMON_PORT, send_buff.buff, (int)send_buff.len, 4, 1, 500, Device_Developer_Ask_Delegate, "DeveloperAsk");
        }

        #endregion 

        #region  文件传输管理/////////////////////////////////////////////////////////////

        /// <summary>
        /// Only TYPE_DOWMLOAD is accepted, and the length comes from the file on disk; a stat
        /// failure is logged and returns false. It then picks a CID that no device or file task
        /// uses and a fid that no standalone transfer uses, buffers the file, registers the task
        /// and starts it.
        /// </summary>
        public bool file_transfer(string source_file, string dest_file, Protocol.FILE_TRANSFER_TYPE type, string dest_ip, FileTask.FileTask_Finish_CallBack func, FileTask.FileTask_Progress_CallBack func2)
        {
            FileTask.FILE_TASK_DESC task_desc = new FileTask.FILE_TASK_DESC();

            if (type == Protocol.FILE_TRANSFER_TYPE.TYPE_DOWMLOAD)
            {
                try
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(source_file);
                    // Narrowed to uint, so a length of 4 GiB or more keeps only its low 32 bits.
                    task_desc.file_len = (uint)fileInfo.Length;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("get file len erro," + source_file + "Exception:" + e.ToString());
                    return false;
                }
            }
            else
            {
                System.Console.WriteLine("sorry, it is unsupport now!");
                return false;
            }
            byte[] cid = Get_Cid();
            // Incoming packets are routed by CID alone, so a CID held by any device task or
            // standalone transfer is drawn again.
            while ((search_device_task_list(cid) != -1) ||
                    (search_file_task_list(cid) != -1))
            {
                cid = Get_Cid();
            }
            task_desc.cid = cid;
            byte[] fid = Get_fid();
            // The fid is two bytes and is kept unique among standalone transfers only.
            while (search_file_task_list3(fid) != -1) 
            {
                fid = Get_fid();
            }
            task_desc.fid = fid;
            task_desc.dest_ip = dest_ip;
            task_desc.local_port = COMMON_PORT;
            task_desc.dest_port = COMMON_PORT;
            task_desc.type = type;
            task_desc.local_file_name = source_file;
            task_desc.file_name = dest_file;
            task_desc.check_type = Protocol.FILE_CHECK_TYPE.TYPE_NONE;
            // The buffer is keyed by the source path. FileTask_Finish_CallBack later releases it
            // through remove_file_buff, unless another task still refers to the same path.
            Fs_agency.creat_file_buff(source_file);

            // The manager's own callbacks are given to the task; they find this entry by CID and
            // forward to func and func2.
            FileTask task = new FileTask(task_desc, udp_connect, true, FileTask_Finish_CallBack, FileTask_Progress_CallBack);
            FILE_TASK_INFO file_info = new FILE_TASK_INFO();

            file_info.task = task;
            file_info.finish_callback = func;
            file_info.progress_callback = func2;

            // Registered before starting, so packets and callbacks caused by File_Task_Start can
            // find the entry.
            file_task_list.Add(file_info);
            task.File_Task_Start();
            return true;
        }

        /// <summary>
        /// In-memory variant. Fs_agency buffers the bytes and returns a generated name, which
        /// becomes local_file_name and is later the key for releasing the buffer. An empty name
        /// means buffering failed, and the call returns false.
        /// </summary>
        public bool file_transfer(string dest_file, byte[] file_data, uint file_len, Protocol.FILE_TRANSFER_TYPE type, string dest_ip, FileTask.FileTask_Finish_CallBack func, FileTask.FileTask_Progress_CallBack func2)
        {
            FileTask.FILE_TASK_DESC task_desc = new FileTask.FILE_TASK_DESC();
            if (type == Protocol.FILE_TRANSFER_TYPE.TYPE_DOWMLOAD)
            {
                // Null data or zero length is refused before any CID is drawn.
                if ((file_data == null) || (file_len == 0))
                {
                    return false;
                }
            }
            else
            {
                System.Console.WriteLine("sorry, it is unsupport now!");
                return false;
            }

            byte[] cid = Get_Cid();
            while ((search_device_task_list(cid) != -1) ||
                    (search_file_task_list(cid) != -1))
            {
                cid = Get_Cid();
            }
            task_desc.cid = cid;

            byte[] fid = Get_fid();
            while (search_file_task_list3(fid) != -1)
            {
                fid = Get_fid();
            }
            task_desc.fid = fid;
            task_desc.dest_ip = dest_ip;
            task_desc.local_port = COMMON_PORT;
            task_desc.dest_port = COMMON_PORT;
            task_desc.type = type;
            task_desc.file_len = file_len;
            task_desc.file_name = dest_file;
            task_desc.check_type = Protocol.FILE_CHECK_TYPE.TYPE_NONE;
            // The returned name is the key that FileTask_Finish_CallBack passes to
            // remove_file_buff.
            task_desc.local_file_name = Fs_agency.creat_file_buff(file_data, file_len);
            if (task_desc.local_file_name == "")
            {
                return false;
            }

            FileTask task = new FileTask(task_desc, udp_connect, true, FileTask_Finish_CallBack, FileTask_Progress_CallBack);
            FILE_TASK_INFO file_info = new FILE_TASK_INFO();

            file_info.task = task;
            file_info.finish_callback = func;
            file_info.progress_callback = func2;

            file_task_list.Add(file_info);
            task.File_Task_Start();
            return true;
        }

        /// <summary>
        /// Runs under file_task_lock, so it cannot interleave with progress forwarding. A CID with
        /// no entry is ignored.
        /// </summary>
        public void FileTask_Finish_CallBack(FileTask.FILE_TASK_DESC task_desc, Protocol.FILE_FLAG result)
        {
            lock (file_task_lock)
            {
                FILE_TASK_INFO file_task = search_file_task_list2(task_desc.cid);
                if (file_task != null)
                {
                    if (file_task.finish_callback != null)
                    {
                        file_task.finish_callback(task_desc, result);
                    }
                    string file_name = task_desc.local_file_name;
                    // The entry is removed before the buffer is released, so the finished task no
                    // longer counts as a user of its own file in remove_file_buff.
                    file_task_list.Remove(file_task);
                    remove_file_buff(file_name);
                }
            }
        }

        /// <summary>
        /// Forwards progress unchanged; progress for a CID with no entry is dropped.
        /// </summary>
        public void FileTask_Progress_CallBack(FileTask.FILE_TASK_DESC task_desc, int progress)
        {
            lock (file_task_lock)
            {
                FILE_TASK_INFO file_task = search_file_task_list2(task_desc.cid);
                if (file_task != null)
                {
                    if (file_task.progress_callback != null)
                    {
                        file_task.progress_callback(task_desc, progress);
                    }
                }
            }
        }     

        #endregion

        #region 设备升级管理///////////////////////////////////////////////////////////////

        /// <summary>
        /// 升级设备
        /// </summary>
        ///<returns>
        ///操作返回值：
        ///false： 正在操作
        ///true：启动设备升级
        ///</returns>
        public bool update_device(List<DEVICE_INFO> dev_info_list, Update_Finish_Delegate update_finish_deal, Update_Progress_Delegate update_progress_deal)
        {
            // Refuses a second batch while one runs. The caller's list becomes device_info_list
            // and is updated in place as tasks progress.
            if (update_flag == false)
            {
                update_flag = true;
                device_info_list = dev_info_list;
                this.update_finish_deal = update_finish_deal;
                this.update_progress_deal = update_progress_deal;
                // Every device is reset to idle with zero progress and zero tries, so a list
                // reused from an earlier batch starts over.
                device_info_preinit(device_info_list); // 设备信息预处理
                
                // Every file under both update directories is buffered once, up front, for all
                // device tasks to share. The buffers are released when the last device finishes.
                Fs_agency.creat_file_buff_list(DeviceTask.get_all_files(DeviceTask.file_path1));
                Fs_agency.creat_file_buff_list(DeviceTask.get_all_files(DeviceTask.file_path2));
                
                // With an empty list no task starts, so neither callback runs and update_flag
                // stays true.
                toggle_device_update();
                return true;
            }
            return false;
        }

        private void device_info_preinit(List<DEVICE_INFO> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i].local_port = COMMON_PORT;
                list[i].stat = DEVICE_STATE.STA_IDEL;
                list[i].result = false;
                list[i].progress = 0;
                list[i].try_count = 0;
            }
        }

        /// <summary>
        /// Returns -1 when no device is idle, and 0 otherwise. It fills free slots up to
        /// UPDATE_DEVICE_MAX with idle devices in list order. Example: with 120 devices and a
        /// maximum of 50, the first call creates 50 tasks, and each completion frees one slot that
        /// the next call refills until no idle device remains.
        /// </summary>
        private int toggle_device_update()
        {
            lock (device_finish_lock)
            {
                if (get_idel_device_count() > 0)
                {
                    // This loop ends either when the task list is full or when get_next_device
                    // runs out of idle devices.
                    while (device_task_list.Count < UPDATE_DEVICE_MAX) //有任务没有完成
                    {
                        DEVICE_INFO device_info = get_next_device();
                        if (null == device_info)
                        {
                            return 0;
                        }
                        // Marking the device as updating keeps get_next_device from returning it
                        // again on the next pass.
                        device_info.stat = DEVICE_STATE.STA_UPDATING;
                        device_info.progress = 0;

                        DeviceTask.DEVICE_TASK_DESC device_task_desc = new DeviceTask.DEVICE_TASK_DESC();
                        // The CID is also stored on the device record, so the completion and
                        // progress callbacks can map a task back to its device with
                        // search_device_info_list.
                        device_info.cid = Get_Cid();
                        while (search_device_task_list(device_info.cid) != -1)
                        {
                            device_info.cid = Get_Cid();
                        }
                        device_task_desc.cid = device_info.cid;
                        device_task_desc.dest_addr = device_info.dest_addr;
                        device_task_desc.dest_ip = device_info.dest_ip;
                        device_task_desc.local_port = device_info.local_port;
                        device_task_desc.version = device_info.version;
                        device_task_desc.dev_model = device_info.dev_model;
                        device_task_desc.sec_code = device_info.sec_code;
                        device_task_desc.dest_port = COMMON_PORT;
                        device_task_desc.check_type = Protocol.FILE_CHECK_TYPE.TYPE_NONE;

                        DeviceTask device_task = new DeviceTask(device_task_desc, udp_connect, DeviceTask_Finish_CallBack, DeviceTask_Progress_CallBack, true);
                        device_task_list.Add(device_task);
                    }
                    return 0;
                }
                return -1;
            }
        }

        /// <summary>
        /// Completion handler for update tasks, run under device_finish_lock. It records the
        /// outcome on the device, frees the task's slot, and then either closes the batch or
        /// refills.
        /// </summary>
        private void DeviceTask_Finish_CallBack(DeviceTask.DEVICE_TASK_DESC task_desc, Protocol.UPDATE_FLAG result)
        {
            lock (device_finish_lock)
            {
                // Unknown CIDs are logged and ignored, with no state changed.
                int i = search_device_task_list(task_desc.cid); // 在设备任务列表中查找传递上来的CID
                if (i == -1)
                {
                    Console.WriteLine("Unknow device task, cid: " + ByteToString(task_desc.cid, 4));
                    return;
                }
                int j = search_device_info_list(task_desc.cid);
                if (j == -1)
                {
                    Console.WriteLine("Unknow device info, cid: " + ByteToString(task_desc.cid, 4));
                    return;
                }
                // try_count grows on success as well as on failure.
                device_info_list[j].try_count++;
                if (result == Protocol.UPDATE_FLAG.UPDATE_FLAG_OK)
                {
                    device_info_list[j].stat = DEVICE_STATE.STA_FINISHED;
                    device_info_list[j].result = true;
                }
                else //视为bind失败,结束升级
                {
                    // A device returned to idle is picked up again by toggle_device_update with a
                    // new CID. With UPDATE_TRY_MAX at 1 this branch is never taken.
                    if (device_info_list[j].try_count < UPDATE_TRY_MAX)
                    {
                        device_info_list[j].stat = DEVICE_STATE.STA_IDEL;
                        device_info_list[j].result = false;
                    }
                    else
                    {
                        device_info_list[j].stat = DEVICE_STATE.STA_FINISHED;
                        device_info_list[j].result = false;
                    }
                }
                // The task is removed before the count check and the refill, so its slot counts as
                // free.
                device_task_list.RemoveAt(i); // 去除已经完成升级的设备
                // Idle and updating devices both count as unfinished, so a device sent back for
                // retry keeps the batch open.
                if (get_unfinish_device_count() == 0) // 所有设备都已经升级完毕
                {
                    device_info_list_printf(device_info_list);

                    // Shared update files are released. remove_file_buff_list skips any file that
                    // a remaining task or standalone transfer still refers to.
                    remove_file_buff_list(DeviceTask.get_all_files(DeviceTask.file_path1));
                    remove_file_buff_list(DeviceTask.get_all_files(DeviceTask.file_path2));
                    // Cleared before the finish callback runs, so a new batch can be started from
                    // inside that callback.
                    update_flag = false;
                    if (update_finish_deal != null)
                    {
                        // Example: 10 devices with 7 successes are reported as (list, 7, 3).
                        update_finish_deal(device_info_list, get_success_device_count(), device_info_list.Count - get_success_device_count());
                    }
                }
                else // 设备还未升级完成,需继续添加新设备升级
                {
                    toggle_device_update();
                }
            }
        }

        /// <summary>
        /// Progress beyond 100 is capped at 100. The value is stored on the device and the batch
        /// average is reported.
        /// </summary>
        private void DeviceTask_Progress_CallBack(DeviceTask.DEVICE_TASK_DESC task_desc, int progress)
        {
            lock (device_progress_lock)
            { 
                int j = search_device_info_list(task_desc.cid);
                if (j == -1)
                {
                    Console.WriteLine("Unknow device info, cid: " + ByteToString(task_desc.cid, 4));
                    return;
                }
                if (progress > 100)
                {
                    progress = 100;
                }
                device_info_list[j].progress = progress;
                if (update_progress_deal != null)
                {
                    update_progress_deal(calculate_update_progress());
                }
                
            }
        }

        /// <summary>
        /// Example: three devices at 100, 50 and 0 give 150 / 3 = 50, and integer division
        /// truncates. It is reached only after a device was found in the list, so the divisor is at
        /// least 1.
        /// </summary>
        private int calculate_update_progress()
        {
            int progress = 0;
            for (int i = 0; i < device_info_list.Count; i++)
            {
                progress += device_info_list[i].progress;
            }
            return (progress) / device_info_list.Count;
        }

        /// <summary>
        /// Returns false, keeping the buffer, while any standalone transfer or update task still
        /// refers to the file. Otherwise it releases the buffer and returns true.
        /// </summary>
        public bool remove_file_buff(string file_name)
        {
            //如果有正在使用的任务，则取消1操作；
            //查找其他文件传输任务
            for (int i = 0; i < file_task_list.Count; i++)
            {
                if (file_task_list[i].task.task_desc.local_file_name == file_name)
                {
                    return false;
                }
            }
            //查找升级任务
            for (int i = 0; i < device_task_list.Count; i++)
            {
                if (device_task_list[i].check_file(file_name) == true)
                {
                    return false;
                }
            }
            Fs_agency.remove_file_buff(file_name);
            return true;
        }

        /// <summary>
        /// Same check as remove_file_buff, applied to each name. Files still in use stay buffered,
        /// and the result is true regardless.
        /// </summary>
        public bool remove_file_buff_list(List<string> file_list)
        {
            for (int i = 0; i < file_list.Count; i++)
            {
                bool flag = false;
                //查找其他文件传输任务
                for (int j = 0; j < file_task_list.Count; j++)
                {
                    if (file_task_list[j].task.task_desc.local_file_name == file_list[i])
                    {
                        flag = true;
                        break;
                    }
                }
                //查找升级任务
                if (flag == false)
                {
                    for (int k = 0; k < device_task_list.Count; k++)
                    {
                        if (device_task_list[k].check_file(file_list[i]) == true)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                if (flag == false)
                {
                    Fs_agency.remove_file_buff(file_list[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Zero or negative values are refused. Tasks already running are left as they are, and the
        /// new cap applies at the next refill.
        /// </summary>
        public bool set_device_max(int max_count)
        {
            if (max_count > 0)
            {
                UPDATE_DEVICE_MAX = max_count;
                return true;
            }
            return false;
        }

        #endregion
      
        #region 协议处理
   
        /// <summary>
        /// Carries one search reply to a thread-pool work item.
        /// </summary>
        public class MyObject
        {
            public string destip;
            public byte[] buff;
            public int len;
        }

        public delegate void delegate_deal_search(MyObject o);
        
       //并发处理数据
        private void deal_search(object obj)
        {
            MyObject my_obj = obj as MyObject;
                                                
            string destip = my_obj.destip;
            byte[] buff = my_obj.buff;
            int len = my_obj.len;
            byte[] cid = new byte[4];
            byte[] func = new byte[2];
            System.Array.Copy(buff, 0, cid, 0, 4);
            // Replies are ignored before any search has set a CID.
            if (search_cid == null)
            {
                return;
            }
                    //cid匹配，ip没有出现在设备列表里面
            if (Equals(cid, search_cid, 4))
            {
                lock (lock_device_search_list)
                {
                    // Replies shorter than the 64-byte fixed part, or claiming more bytes than the
                    // buffer holds, are dropped.
                    if (len < 64 || len > buff.Length)
                    {
                        return;
                    }
                    // The lookup and the add share one lock, so two replies from the same IP
                    // address parsed at once cannot both be added.
                    if (device_base_info_search(destip) == null)
                    {
                        DEVICE_BASE_INFO device = new DEVICE_BASE_INFO();
                        byte[] data = new byte[len - 64];
                        System.Array.Copy(buff, 64, data, 0, len - 64);
                        string device_desc = System.Text.Encoding.ASCII.GetString(data);
                        device.dest_addr = new byte[6];
                        System.Array.Copy(buff, 8, device.dest_addr, 0, 6);
                        device.hardware_version = Get_SDP_value(device_desc, "Hardware");
                        device.software_version = Get_SDP_value(device_desc, "Software");
                        device.mcu_version = Get_SDP_value(device_desc, "MCU");
                        device.dest_ip = destip;
                        device.mac = Get_SDP_value(device_desc, "MAC");
                        // The security code and model come from the search parameters, not from
                        // the reply.
                        device.sec_code = search_sec_code;
                        device.dev_model = search_dev_modle;
                        device_search_list.Add(device);
                    }
                }
            }
				
                else
                {
                    ManagerCenter.IO.LogWrite.Add_log_unusual( string.Format( "CID不匹配，(Equals(cid, search_cid, 4)),cid={0},search_cid={1}",
                        GalvaNo.MainForm.bytetostring(cid),GalvaNo.MainForm.bytetostring(search_cid) ));
                }
			  
        }
        public delegate void rec_resource_delegate(string destip, byte[] buff, int len, ResourceState sta);
        /// <summary>
        /// Raised once for each resource-ask answer that resolves to a ResourceState.
        /// </summary>
        public event rec_resource_delegate event_rec_resource = null;
        private void Udp_file_Recv_deal_Resource(string destip, byte[] buff, int len)
        {
            updateManage_rec_resource(destip, buff, len);

        }

        /// <summary>
        /// Checks a datagram from the resource port: the header must have been built from the data,
        /// the 10-byte public head must match, and the 8-byte cipher must equal the one derived
        /// from randomCode. The header plus payload must also fit in the received bytes. The
        /// payload then becomes a Package, and only ResourceAskAnswer is processed further.
        /// </summary>
        private void updateManage_rec_resource(string destip, byte[] buff, int len)
        {
            bool isError = false;
            CommandHead head = new CommandHead(buff);
            //判断是否是设备发送的命令
            if (!head.isHeadBulidByDat)
                isError = true;

            Package pak = null;
            if (!isError)
            {
                byte[] dat;
                ResourceState sta = null;
                if (!isError)
                {
                    // Byte-by-byte comparison with ManagerCenter.Header.PublicHead; the first
                    // mismatch rejects the packet.
                    for (int i = 0; i < 10; i++)
                        if (head.PublicHead[i] != ManagerCenter.Header.PublicHead[i])
                        {
                            isError = true;
                            break;
                        }
                }

                if (!isError)
                {
                    // The cipher is recomputed from the packet's own randomCode and must match all
                    // 8 bytes.
                    byte[] chiper = CommandHead.GetCipher(head.randomCode);
                    for (int i = 0; i < 8; i++)
                        if (head.cipher[i] != chiper[i])
                        {
                            isError = true;
                            break;
                        }
                }

                if (!isError)
                {
                    //UDP信道建立成功，根据消息进行判断处理
                    udp_connect2.remove_pack(destip, push.Build_Pack_Magic("ResourceAsk", destip)); //删除某个包，一定要删除的！否则发送端程序关闭之后，无法再次收到该请求；
                }

                if (!isError)
                {
                    long header_len = head.headerLen;
                    long data_len = head.dataLen;
                    // Example: headerLen 42 with dataLen 100 needs at least 142 bytes, both in len
                    // and in the buffer.
                    if (header_len < 0 || data_len < 0 || header_len + data_len > Math.Min(len, buff.Length))
                        isError = true;
                }

                if (isError)
                    return;

                dat = new byte[head.dataLen];
                System.Array.Copy(buff, head.headerLen, dat, 0, head.dataLen);
                pak = new Package(dat, head.commandCode[0], head.commandCode[1]);
                pak.DstAddr = head.dstAddr;
                pak.SrcAddr = head.srcAddr;

                sta = null;
                if (pak != null && pak.Command == PushResource_OrderCode.ResourceAskAnswer)          //回答推送资源的请求消息
                {
                    try
                    {
                        // The payload is ASCII text of space-separated fields. GetSplitString
                        // turns each field into a key and a value, or returns null.
                        string str = System.Text.Encoding.ASCII.GetString(pak.Data).ToString();//解析SDP字段
                        string[] strDate =str.Split(' ');
                        string[] ms;
						
						// A first pass finds CID and fetches the matching state, so that fields
						// written before CID in the text still update the right state in the
						// second pass.
						for (int i=0;i<strDate.Length;i++) //遍历整个字段，根据CID查找链表中该返回推送状态应答属于哪个返回链
						{
							ms = PushResource.GetSplitString(strDate[i]);
							if (ms != null)
                            {
                                if (ms[0] == "CID")
                                {
                                    int cid = Convert.ToInt32(ms[1]);
                                    sta = push.GetStateByCid(cid);//sta 所有资源的信息
                                }
                            }
						}
                        bool parseResult = false;
                        for (int i = 0; i < strDate.Length; i++)
                        {
                            string[] ms1 = PushResource.GetSplitString(strDate[i]);
                            if (ms1 != null)
                            {
                                switch (ms1[0])
                                {
                                    case "CID":
                                        sta.CID = Convert.ToInt32(ms1[1]);
                                        break;
                                    case "FILEID":
                                        sta.FileId = Convert.ToInt32(ms1[1]);
                                        break;
                                    case "FILEPATH":
                                        sta.FilePath = ms1[1].ToString();
                                        break;
                                    case "FORMAT":
                                        switch (ms1[1])
                                        {
                                            // Only "JPEG;YUV422" is accepted. Any other format
                                            // sends a NoSupport state reply to the current device.
                                            case "JPEG;YUV422":
                                                sta.Format = ResourceState.ResourceFormat.JPEG_YUV422;
                                                break;
                                            default:
                                                ManagerCenter.Header header = new ManagerCenter.Header();
                                                byte[] appData1 = push.ResourceSendState(sta.DstEndPoint, sta.dstAddr, sta.CID, PushResource.ResourceStateType.NoSupport);
                                                // The length passed to CommonDataHead is the state
                                                // payload length plus 42.
                                                byte[] pakhead1 = header.CommonDataHead(GalvaNo.MainForm.current_device.dest_addr, (byte)32, (byte)17, (short)(appData1.Length + 42));
                                                // The packet is header bytes followed by payload
                                                // bytes, sent on the resource port.
                                                byte[] CmdPackage1 = new byte[appData1.Length + pakhead1.Length];
                                                System.Array.Copy(pakhead1, 0, CmdPackage1, 0, pakhead1.Length);
                                                System.Array.Copy(appData1, 0, CmdPackage1, pakhead1.Length, appData1.Length);
                                                udp_connect2.creat_udp_pack_new1115(GalvaNo.MainForm.current_device.dest_ip, GalvaNo.MainForm.current_device.dest_addr, ProtocolConf.VS801ProtocalCommanPort, CmdPackage1, CmdPackage1.Length);
                                                parseResult = true;
                                                //应答不支持该资源格式
                                                break;
                                        }
                                        break;
                                    case "RESOLUTION":
                                        // Example: "640;480" sets w to 640 and h to 480. Any other
                                        // number of parts leaves the resolution unchanged.
                                        string[] rowAndCol = ms1[1].Trim().Split(';');
                                        if (rowAndCol.Length != 2)	parseResult = true;
										else{
											sta.Resolution.w = Convert.ToInt32(rowAndCol[0]);
											sta.Resolution.h = Convert.ToInt32(rowAndCol[1]);
										}										
										break;
                                    case "SIZEMAX":
                                        sta.SizeMax = Convert.ToInt32(ms1[1]);
										break;
                                        default:
                                    //其余的字段暂时没有作处理

                                        break;
                                }
                            }
                        }



                        // Reached after every field has been read, including after a NoSupport
                        // reply. If no CID matched, sta is null, the first assignment throws, and
                        // the catch below logs it.
                        sta.State = ResourceState.StateType.Prepare;
						//收到返回状态应答，更改资源状态属性，收到应答后，上次的请求失效，发送端标识应答包为无效包 
                    }
                    catch (Exception e)
                    {
                        // A conversion error after sta was found still leaves sta set, so the
                        // event below is raised with the fields parsed up to that point.
                        ManagerCenter.IO.LogWrite.Add_log_unusual("public ResourceState Receive()异常" + e.ToString());
                    }
                }
                else	sta = null;
                // The event fires only when a state object was found.
                if (sta != null)
                {
                    if (event_rec_resource != null)
                    {
                        event_rec_resource(destip, buff, len, sta);
                    }
                }
            }
        }
        /// <summary>
        /// Routes common-port datagrams by function byte 4, command byte 5 and the CID in bytes 0
        /// to 3. Search replies go to the thread pool. Everything else runs on the queue thread in
        /// arrival order, and unknown codes are dropped.
        /// </summary>
        private void Udp_file_Recv_deal(string destip, byte[] buff, int len)
        {


            byte[] cid = new byte[4];
            byte[] func = new byte[2];




            // Search replies are parsed concurrently, outside the queue thread.
            if (buff[4] == 1 && buff[5] == 129) // 设备搜索应答
            {
                ThreadPool.QueueUserWorkItem(deal_search, new MyObject { destip = destip, buff = buff, len = len});
            }
            else
            {
                DeviceTask device_task;
                FileTask file_task;
                DeviceTask.DEVICE_TASK_MSG device_msg = new DeviceTask.DEVICE_TASK_MSG();
                FileTask.FILE_TASK_MSG file_msg = new FileTask.FILE_TASK_MSG();

                switch ((Protocol.FUNC_CODE)buff[4])
                {
                    case Protocol.FUNC_CODE.FUNC_UPDATE_MANAGE:
                        switch ((Protocol.UPDATE_MANAGE_COMMON)buff[5])
                        {
                            case Protocol.UPDATE_MANAGE_COMMON.CMD_SEARCH_REPLY:
                                break;
                            // The reply is accepted only when both the CID and the sender's
                            // address match the pending request. The queued ask is removed by its
                            // tag. Byte 80 equal to zero reports false, and any other value
                            // reports true.
                            case Protocol.UPDATE_MANAGE_COMMON.CMD_UPDATE_DEVELOPER_REPLY: // 开发者模式应答
                                System.Array.Copy(buff, 0, cid, 0, 4);
                                if (Equals(cid, developer_cid, 4))
                                {
                                    if (developer_dest_ip == destip)
                                    {
                                        udp_connect.remove_pack(developer_dest_ip, "DeveloperAsk");
                                        developer_flag = false;
                                        if (developer_callback != null)
                                        {
                                            if (buff[80] == 0x00)
                                            {
                                                developer_callback(developer_dest_ip, developer_dest_addr, developer_type, false);
                                            }
                                            else
                                            {
                                                developer_callback(developer_dest_ip, developer_dest_addr, developer_type, true);
                                            }

                                        }
                                    }
                                }
                                return;
                            // Update commands go to the device task that owns the CID; a CID
                            // without a task is dropped.
                            case Protocol.UPDATE_MANAGE_COMMON.CMD_UPDATE_START_ASK: //升级开始命令
                                device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_START_ASK;
                                break;
                            case Protocol.UPDATE_MANAGE_COMMON.CMD_UPDATE_START_REPLY: //升级开始应答
                                device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_START_REPLY;
                                break;
                            case Protocol.UPDATE_MANAGE_COMMON.CMD_UPDATE_END_ASK: // 升级结束命令
                                device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_END_ASK;
                                break;
                            case Protocol.UPDATE_MANAGE_COMMON.CMD_UPDATE_END_REPLY: // 升级结束应答
                                device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_END_REPLY;
                                break;
                            default:
                                return;
                        }
                        System.Array.Copy(buff, 0, cid, 0, 4);
                        // The whole datagram is passed along, and the task reads its own fields.
                        device_msg.argc = buff;
                        device_msg.dest_ip = destip;
                        device_task = search_device_task_list2(cid);
                        if (device_task != null)
                        {
                            device_task.send_msg(device_msg);
                        }
                        break;
                    case Protocol.FUNC_CODE.FUNC_PROTOCOL_DETECT:
                        switch ((Protocol.PROTOCOL_DETECT_COMMON)buff[5])
                        {
                            // Protocol-detection packets may belong to a device task or to a
                            // standalone transfer, so both message kinds are prepared. Device
                            // tasks are checked first.
                            case Protocol.PROTOCOL_DETECT_COMMON.CMD_PROTOCOL_ASK: //协议检测命令
                                device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_PROTOCOL_ASK;
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_PROTOCOL_ASK;
                                break;
                            case Protocol.PROTOCOL_DETECT_COMMON.CMD_PROTOCOL_REPLY: // 协议回应
                                device_msg.msg = DeviceTask.DEVICE_TASK_MSG_VAL.MSG_UPDATE_PROTOCOL_REPLY;
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_PROTOCOL_REPLY;
                                break;
                            default:
                                return;
                        }
                        System.Array.Copy(buff, 0, cid, 0, 4);
                        device_msg.argc = buff;
                        device_msg.dest_ip = destip;
                        device_task = search_device_task_list2(cid);
                        if (device_task != null)
                        {
                            device_task.send_msg(device_msg);
                        }
                        else
                        {
                            FILE_TASK_INFO file_info = search_file_task_list2(cid);
                            if (file_info != null)
                            {
                                file_msg.argc = buff;
                                file_msg.dest_ip = destip;
                                file_info.task.send_msg(file_msg);
                            }
                        }
                        break;
                    case Protocol.FUNC_CODE.FUNC_FILE_TRANSFER:
                        switch ((Protocol.FILE_TRANSFER_COMMON)buff[5])
                        {
                            // The fid sits at offset 24 for start and end packets, and at offset 8
                            // for data packets.
                            case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_STAR_ASK: // 文件传输开始命令
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_START_ASK;
                                System.Array.Copy(buff, 24, func, 0, 2); // 获取fid
                                break;
                            case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_STAR_REPLY: // 文件传输开始应答
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_START_REPLY;
                                System.Array.Copy(buff, 24, func, 0, 2); // 获取fid
                                break;
                            case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_END_ASK: // 文件传输结束命令
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_END_ASK;
                                System.Array.Copy(buff, 24, func, 0, 2); // 获取fid
                                break;
                            case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_END_REPLY: // 文件传输结束应答
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_END_REPLY;
                                System.Array.Copy(buff, 24, func, 0, 2); // 获取fid
                                break;
                            case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_DATA_ASK: //传输数据命令
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_DATA_ASK;
                                System.Array.Copy(buff, 8, func, 0, 2); // 获取fid
                                break;
                            case Protocol.FILE_TRANSFER_COMMON.CMD_FILE_DATA_REPLY: // 传输数据应答
                                file_msg.msg = FileTask.FILE_TASK_MSG_VAL.MSG_FILE_DATA_REPLY;
                                System.Array.Copy(buff, 8, func, 0, 2); // 获取fid
                                break;
                            default:
                                return;
                        }
                        System.Array.Copy(buff, 0, cid, 0, 4);
                        file_msg.argc = buff;
                        file_msg.dest_ip = destip;
                        // If the CID belongs to an update task, the fid picks the file task inside
                        // it. Otherwise the CID alone picks a standalone transfer, and the fid is
                        // not consulted.
                        device_task = search_device_task_list2(cid);
                        if (device_task != null)
                        {
                            file_task = device_task.search_file_task_list2(func);
                            if (file_task != null)
                            {
                                file_task.send_msg(file_msg);
                            }
                        }
                        else
                        {
                            FILE_TASK_INFO file_info = search_file_task_list2(cid);
                            if (file_info != null)
                            {
                                file_info.task.send_msg(file_msg);
                            }

                        }
                        break;
                    // File-management packets are accepted and not acted on.
                    case Protocol.FUNC_CODE.FUNC_FILE_MANAGE:
                        break;

                }
            }
        }

        #endregion

        /// <summary>
        /// One queued datagram, together with the port it arrived on.
        /// </summary>
        public class MesInfo
        {
            public string remoteIP;
            public byte[] data = null;
            public int port;
            public int len;
        }
        /// <summary>
        /// Appended to by receive callbacks and drained from the front by DealMesInfo. Both appends
        /// and removals hold mutex_RevInfoQueue.
        /// </summary>
        public List<MesInfo> RevInfoQueue = new List<MesInfo>();
        Mutex mutex_RevInfoQueue = new Mutex();
        /// <summary>
        /// Several Set calls made before a wait collapse into one wake-up. The consumer then
        /// handles every item counted at that moment.
        /// </summary>
        public AutoResetEvent autoreset = new AutoResetEvent(false);
        // 事件定义接口///////////////////////////////////////// 
        public void Udp_Recv_Deal(string remotip, byte[] buff, int len, int port)
        {
                MesInfo mesinfo = new MesInfo();
                mesinfo.data = (byte[])(buff.Clone());
                mesinfo.remoteIP = remotip;
                mesinfo.port = port;
                mesinfo.len = len;
                mutex_RevInfoQueue.WaitOne();
                RevInfoQueue.Add(mesinfo);
                mutex_RevInfoQueue.ReleaseMutex();

                // Signalled after the add, so a woken consumer finds the item.
                autoreset.Set();
        }
        public Thread DealRevMesInfo;

        /// <summary>
        /// Waits only when the queue is empty. Each round handles the count taken at its start,
        /// always reading index 0 and removing it after handling, so handlers run one at a time in
        /// arrival order. Items from ports other than the two known ones are removed without
        /// handling.
        /// </summary>
        private void DealMesInfo()
        {
            while (true)
            {
                if (RevInfoQueue.Count == 0)
                {
                    autoreset.WaitOne();
                }
                int count = RevInfoQueue.Count;
                for (int i = 0; i < count; i++)
                {
				
					if ( RevInfoQueue[0] != null)
					{
						
						if (RevInfoQueue[0].port == COMMON_PORT)
						{
							Udp_file_Recv_deal(RevInfoQueue[0].remoteIP, RevInfoQueue[0].data, RevInfoQueue[0].len);
						}
						else if (RevInfoQueue[0].port == ProtocolConf.VS801ProtocalCommanPort)
						{
							 Udp_file_Recv_deal_Resource(RevInfoQueue[0].remoteIP, RevInfoQueue[0].data, RevInfoQueue[0].len);
						}
					}
					// Removal happens after handling, so the item stays at index 0 while its
					// handler runs.
					mutex_RevInfoQueue.WaitOne();
					RevInfoQueue.RemoveAt(0);
					mutex_RevInfoQueue.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Linear lookup by IP address; returns null if nothing matches.
        /// </summary>
        public DEVICE_BASE_INFO device_base_info_search(string dest_ip)
        {
            for (int i = 0; i < device_search_list.Count; i++)
            {
                if (device_search_list[i].dest_ip == dest_ip)
                {
                    return device_search_list[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Debug print; the security code is masked.
        /// </summary>
        public static void device_search_list_printf(List<DEVICE_BASE_INFO> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                System.Console.WriteLine("Device base info:" + i.ToString());
                System.Console.WriteLine("dest_addr:" + ToHexString(list[i].dest_addr, 6));
                System.Console.WriteLine("dest_ip:" + list[i].dest_ip);
                System.Console.WriteLine("dev_model:" + list[i].dev_model);
                System.Console.WriteLine("sec_code:" + (string.IsNullOrEmpty(list[i].sec_code) ? "" : "******"));
                System.Console.WriteLine("software_version:" + list[i].software_version);
                System.Console.WriteLine("hardware_version:" + list[i].hardware_version);
                System.Console.WriteLine("mcu_version:" + list[i].mcu_version);
                System.Console.WriteLine("mac:" + list[i].mac);
            }
        }

        public static void device_info_list_printf(List<DEVICE_INFO> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                System.Console.WriteLine("Device :" + i.ToString());
                System.Console.WriteLine("cid:" + ToHexString(list[i].cid, 4));
                System.Console.WriteLine("dest_addr:" + ToHexString(list[i].dest_addr, 6));
                System.Console.WriteLine("dest_ip:" + list[i].dest_ip);
                System.Console.WriteLine("dev_model:" + list[i].dev_model);
                System.Console.WriteLine("sec_code:" + (string.IsNullOrEmpty(list[i].sec_code) ? "" : "******"));
                System.Console.WriteLine("version:" + list[i].version);
                System.Console.WriteLine("local_port:" + list[i].local_port.ToString());
                System.Console.WriteLine("stat:" + list[i].stat.ToString());
                System.Console.WriteLine("result:" + list[i].result.ToString());
                System.Console.WriteLine("try_count:" + list[i].try_count.ToString());
            }
        }

        /// <summary>
        /// Example: {0x0A, 0xFF} with len 2 gives "0A FF ", with a trailing space. len must not
        /// exceed the array length.
        /// </summary>
        public static string ByteToString(byte[] InBytes, int len)
        {
            string StringOut = "";
            for (int i = 0; i < len; i++)
            {
                StringOut += string.Format("{0:X2} ", InBytes[i]);
            }
            return StringOut;
        }

        /// <summary>
        /// Null input gives an empty string. Otherwise len bytes are printed with no separator.
        /// </summary>
        public static string ToHexString(byte[] bytes, int len) // 0xae00cf => "AE00CF " 
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < len; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }

            return hexString;
        }
        /// <summary>
        /// Returns the first idle device in list order, or null.
        /// </summary>
        private DEVICE_INFO get_next_device()
        {
            for (int i = 0; i < device_info_list.Count; i++)
            {
                if (device_info_list[i].stat == DEVICE_STATE.STA_IDEL)
                {
                    return device_info_list[i];
                }
            }
            return null;
        }

        public int get_idel_device_count()
        {
            int count = 0;
            for (int i = 0; i < device_info_list.Count; i++)
            {
                if (device_info_list[i].stat == DEVICE_STATE.STA_IDEL)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Idle and updating devices both count, so a batch is unfinished until every device is
        /// STA_FINISHED.
        /// </summary>
        public int get_unfinish_device_count()
        {
            int count = 0;
            for (int i = 0; i < device_info_list.Count; i++)
            {
                if (device_info_list[i].stat != DEVICE_STATE.STA_FINISHED)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts devices with result true, which is set only on a successful update.
        /// </summary>
        public int get_success_device_count()
        {
            int count = 0;
            for (int i = 0; i < device_info_list.Count; i++)
            {
                if (device_info_list[i].result == true)
                {
                    count++;
                }
            }
            return count;
        }

        //十六进制字符串转字节数组
        public static byte[] strToToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
        /// <summary>
        /// Compares the first four CID bytes and returns the index, or -1. The completion and
        /// progress callbacks use it to find the device record.
        /// </summary>
        public int search_device_info_list(byte[] cid)
        {
            for (int i = 0; i < device_info_list.Count; i++)
            {
                if ((device_info_list[i].cid[0] == cid[0])
                    && (device_info_list[i].cid[1] == cid[1])
                    && (device_info_list[i].cid[2] == cid[2])
                    && (device_info_list[i].cid[3] == cid[3]))
                {
                    return i;
                }
            }
            return -1;
        }

        public DEVICE_INFO search_device_info_list2(byte[] cid)
        {
            for (int i = 0; i < device_info_list.Count; i++)
            {
                if ((device_info_list[i].cid[0] == cid[0])
                    && (device_info_list[i].cid[1] == cid[1])
                    && (device_info_list[i].cid[2] == cid[2])
                    && (device_info_list[i].cid[3] == cid[3]))
                {
                    return device_info_list[i];
                }
            }
            return null;
        }


        /// <summary>
        /// Index of the running update task with this CID, or -1. It is also used to keep new CIDs
        /// distinct from running tasks.
        /// </summary>
        public int search_device_task_list(byte[] cid)
        {
            for (int i = 0; i < device_task_list.Count; i++)
            {
                if ((device_task_list[i].devic_desc.cid[0] == cid[0])
                    && (device_task_list[i].devic_desc.cid[1] == cid[1])
                    && (device_task_list[i].devic_desc.cid[2] == cid[2])
                    && (device_task_list[i].devic_desc.cid[3] == cid[3]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same match as search_device_task_list, but returns the task itself, or null.
        /// </summary>
        public DeviceTask search_device_task_list2(byte[] cid)
        {
            for (int i = 0; i < device_task_list.Count; i++)
            {
                if ((device_task_list[i].devic_desc.cid[0] == cid[0])
                    && (device_task_list[i].devic_desc.cid[1] == cid[1])
                    && (device_task_list[i].devic_desc.cid[2] == cid[2])
                    && (device_task_list[i].devic_desc.cid[3] == cid[3]))
                {
                    return device_task_list[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Index of the standalone transfer with this CID, or -1.
        /// </summary>
        public int search_file_task_list(byte[] cid)
        {
            for (int i = 0; i < file_task_list.Count; i++)
            {
                if ((file_task_list[i].task.task_desc.cid[0] == cid[0])
                    && (file_task_list[i].task.task_desc.cid[1] == cid[1])
                    && (file_task_list[i].task.task_desc.cid[2] == cid[2])
                    && (file_task_list[i].task.task_desc.cid[3] == cid[3]))
                {
                    return i;
                }
            }
            return -1;
        }

        public FILE_TASK_INFO search_file_task_list2(byte[] cid)
        {
            for (int i = 0; i < file_task_list.Count; i++)
            {
                if ((file_task_list[i].task.task_desc.cid[0] == cid[0])
                    && (file_task_list[i].task.task_desc.cid[1] == cid[1])
                    && (file_task_list[i].task.task_desc.cid[2] == cid[2])
                    && (file_task_list[i].task.task_desc.cid[3] == cid[3]))
                {
                    return file_task_list[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Standalone transfers match on the two fid bytes; used to keep new fids distinct.
        /// </summary>
        public int search_file_task_list3(byte[] fid)
        {
            for (int i = 0; i < file_task_list.Count; i++)
            {
                if ((file_task_list[i].task.task_desc.fid[0] == fid[0])
                    && (file_task_list[i].task.task_desc.fid[1] == fid[1]))
                {
                    return i;
                }
            }
            return -1;
        }

        public FILE_TASK_INFO search_file_task_list4(byte[] fid)
        {
            for (int i = 0; i < file_task_list.Count; i++)
            {
                if ((file_task_list[i].task.task_desc.fid[0] == fid[0])
                    && (file_task_list[i].task.task_desc.fid[1] == fid[1]))
                {
                    return file_task_list[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Compares only the first len bytes, so both arrays need at least len elements.
        /// </summary>
        public bool Equals(byte[] b1, byte[] b2, int len)
        {
            for (int i = 0; i < len; i++)
            {
                if (b1[i] != b2[i])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Parses the first group of a new GUID (8 hex digits) as a uint and returns its four bytes
        /// in BitConverter's platform byte order. The value is random, so callers draw again while
        /// it is in use.
        /// </summary>
        public byte[] Get_Cid()
        {
            string[] NewGuidStr = (System.Guid.NewGuid().ToString().Split('-'));

            uint number = uint.Parse(NewGuidStr[0], System.Globalization.NumberStyles.AllowHexSpecifier);
            return System.BitConverter.GetBytes(number);
        }

        /// <summary>
        /// Takes the second GUID group (4 hex digits) as a ushort. Example: "1a2b" becomes 0x1A2B,
        /// which is {0x2B, 0x1A} on little-endian hosts.
        /// </summary>
        public byte[] Get_fid()
        {
            string[] NewGuidStr = (System.Guid.NewGuid().ToString().Split('-'));

            ushort number = ushort.Parse(NewGuidStr[1], System.Globalization.NumberStyles.AllowHexSpecifier);
            return System.BitConverter.GetBytes(number);
        }

        /// <summary>
        /// Returns the text between the first and second '=' on the first line containing the key
        /// as a substring, or an empty string if no line contains it. Example:
        /// "Software=1.2\nHardware=3" with key "Hardware" gives "3".
        /// </summary>
        private string Get_SDP_value(string src_str, string search_str)
        {
            bool findResult = src_str.Contains(search_str);
            if (findResult)
            {
                string[] strArray = src_str.Split('\n');
                for (int j = 0; j < strArray.Length; j++)
                {
                    if (strArray[j].Contains(search_str))
                    {
                        System.Text.RegularExpressions.Regex rege = new System.Text.RegularExpressions.Regex("=");
                        string[] vals = rege.Split(strArray[j]);
                        return vals[1];
                    }
                }
                return "";
            }
            else
            {
                return "";
            }
        }
    }
}
