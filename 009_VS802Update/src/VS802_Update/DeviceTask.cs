/*
 * Runs the update of one device over UDP. It agrees on transfer parameters with the device, sends
 * every file found under two local folders through FileTask objects, and reports progress and the
 * final result through the caller's callbacks. The constructor fills defaults, lists the files and
 * queues device_update on the thread pool. device_update sends the protocol ask and then handles
 * queued DEVICE_TASK_MSG items one at a time, driving task_state through protocol ask, start ask,
 * stage 1 (loader files, one at a time), stage 2 (other files, up to the agreed concurrency), end
 * ask, finish callback and destroy. FileTask completion callbacks run on other threads and share
 * task_state, the file lists and file_task_list with the message thread, starting further
 * transfers or the end exchange themselves.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows;
using VS802_Update;

namespace VS802_Update
{
    /// <summary>
    /// 设备升级任务类
    /// </summary>
    public class DeviceTask
    {
        #region 变量

        /// <summary>
        /// 设备描述类型定义
        /// </summary>
        public class DEVICE_TASK_DESC
        {
            /// <summary>
            /// Builds a multi-line text of every descriptor field for the upgrade log. cid and
            /// dest_addr go through ByteToString with lengths 4 and 6, so both arrays must hold at
            /// least that many bytes.
            /// </summary>
            public override string ToString()
            {
                string tmpstr = string.Empty;
                tmpstr += "DEVICE TASK DESC:";
                tmpstr += "\r\n";
                tmpstr += "cid: " + ByteToString(cid, 4);
                tmpstr += "\r\n";
                tmpstr += "dest_addr: " + ByteToString(dest_addr, 6);
                tmpstr += "\r\n";
                tmpstr += "dest_ip: " +  dest_ip;
                tmpstr += "\r\n";
                tmpstr += "dest_port: " + dest_port.ToString();
                tmpstr += "\r\n";
                tmpstr += "local_port: " + local_port.ToString();
                tmpstr += "\r\n";
                tmpstr += "sec_code: " + sec_code;
                tmpstr += "\r\n";
                tmpstr += "dev_model: " + dev_model;
                tmpstr += "\r\n";
                tmpstr += "version: " + version;
                tmpstr += "\r\n";
                tmpstr += "block_size: " + block_size.ToString();
                tmpstr += "\r\n";
                tmpstr += "time_out: " + time_out.ToString();
                tmpstr += "\r\n";
                tmpstr += "task_max: " + task_max.ToString();
                tmpstr += "\r\n";
                tmpstr += "resend_delay: " + resend_delay.ToString();
                tmpstr += "\r\n";
                tmpstr += "try_count: " + try_count.ToString();
                tmpstr += "\r\n";
                tmpstr += "check_type: " + check_type.ToString();
                tmpstr += "\r\n";
                tmpstr += "Transport: " + Transport;
                tmpstr += "\r\n";

                return tmpstr;
            }

            /// <summary>
            /// Formats the first len bytes as two-digit uppercase hex, each followed by a space.
            /// For {0x01, 0xAB} and len 2 the result is "01 AB ". InBytes must hold at least len
            /// bytes, or the indexing throws.
            /// </summary>
            public string ByteToString(byte[] InBytes, int len)
            {
                string stringOut = "";  
                for (int i = 0; i < len; i++)               
                {                  
                    stringOut += String.Format("{0:X2} ", InBytes[i]);               
                }
                return stringOut;
            }
            /// <summary>
            /// Fixed sizes matter: ToString, device_task_desc_printf and Build_Pack_Magic read
            /// exactly 4 bytes of cid, and the printers read 6 bytes of dest_addr.
            /// </summary>
            public byte[] cid = new byte[4];
            public byte[] dest_addr = new byte[6];
            public string dest_ip;
            public UInt16 dest_port;
            public UInt16 local_port;
            public string dev_model;
            public string sec_code;
            public string version;
            /// <summary>
            /// A zero in block_size, time_out, resend_delay, task_max or try_count means the caller
            /// left it unset; device_task_desc_preinit replaces each zero with the task's default
            /// before anything is sent.
            /// </summary>
            public UInt32 block_size = 0;
            /// <summary>
            /// Whatever the caller puts here, device_task_desc_preinit overwrites it with
            /// TYPE_NONE, and that value is copied into every FileTask descriptor.
            /// </summary>
            public Protocol.FILE_CHECK_TYPE check_type = Protocol.FILE_CHECK_TYPE.TYPE_NONE;
            public UInt32 time_out = 0;
            public UInt32 resend_delay = 0;
            public UInt32 task_max = 0;
            public UInt32 try_count = 0;
            /// <summary>
            /// The protocol text picks the ask format in device_update (a string containing "V1.4"
            /// uses the uppercase keys). It is also passed to every Protocol pack builder and to
            /// each FileTask.
            /// </summary>
            public string protocol = "V0.0";
            /// <summary>
            /// Overwritten with the transport or mode value from the device's protocol reply when
            /// that value is non-empty, and then copied into each FileTask descriptor.
            /// </summary>
            public string Transport = "UDP";
        };

        /// <summary>
        /// 本设备升级任务描述
        /// </summary>
        public DEVICE_TASK_DESC devic_desc;

        /// <summary>
        /// udp通信连接
        /// </summary>
        Udp_Connect udp_connect;

        /// <summary>
        /// 升级文件1的路径
        /// </summary>
        public static string file_path1 = AppDomain.CurrentDomain.BaseDirectory + "temp\\loader\\";

        /// <summary>
        /// 升级文件2的路径
        /// </summary>
        public static string file_path2 = AppDomain.CurrentDomain.BaseDirectory + "temp\\files\\";
        /// <summary>
        /// TIMEOUT默认最大倍数
        /// </summary>
        public UInt32 TIMEOUT_MAX = 5000; //5S
        /// <summary>
        /// 重发延时默认最大倍数
        /// </summary>
        public UInt32 RESEND_DELAY = 500;
        /// <summary>
        /// 传输块大小默认最大倍数
        /// </summary>
        public UInt32 BLOCK_SIZE = 1024; //1K

        /// <summary>
        /// 默认最大任务条数
        /// </summary>
        public static UInt32 TASK_MAX = 1;

        /// <summary>
        /// Default failure limit per file. FileTask_Finish_CallBack gives up on a file once its
        /// failed attempts reach devic_desc.try_count, which falls back to this 3 when the caller
        /// left it at zero.
        /// </summary>
        public UInt32 TRY_COUNT_MAX = 3;	/* try max count */

        /// <summary>
        /// 任务结果
        /// </summary>
        Protocol.UPDATE_FLAG task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_OK;

        /// <summary>
        /// States of the device-level exchange. Device_Task_Msg_deal acts on a reply or timeout
        /// only when the state is the one that message expects, so a late or repeated message is
        /// ignored. STA_UPDATE_EXIT marks an abort that is waiting for running file tasks to report
        /// back.
        /// </summary>
        public enum DEVICE_TASK_STATE
        {
            STA_NORMOAL_STANDBY,
            STA_WAIT_PROTOCOL_REPLY,
            STA_WAIT_START_REPLY,
            STA_UPDATING_STEP1,
            STA_UPDATING_STEP2,
            STA_UPDATE_EXIT,
            STA_WAIT_END_REPLY,
        };
        /// <summary>
        /// DeviceTask任务的状态
        /// </summary>
        DEVICE_TASK_STATE task_state = DEVICE_TASK_STATE.STA_NORMOAL_STANDBY;

        /// <summary>
        /// 升级状态回调函数
        /// </summary>
        public delegate void DeviceTask_Finish_CallBack(DEVICE_TASK_DESC task_desc, Protocol.UPDATE_FLAG result);

        /// <summary>
        /// 升级进度回调函数
        /// </summary>
        public delegate void DeviceTask_Progress_CallBack(DEVICE_TASK_DESC task_desc, int progress);

        /// <summary>
        /// 升级完成回调
        /// </summary>
        DeviceTask_Finish_CallBack device_finish_callback;

        /// <summary>
        /// 升级进度回调
        /// </summary>
        DeviceTask_Progress_CallBack device_progress_callback;

        /// <summary>
        /// The callbacks exactly as passed to the constructor. destroy uses them to unhook the two
        /// multicast fields and then clears those fields, so no report is made after teardown.
        /// </summary>
        DeviceTask_Finish_CallBack _finish_callback;
        DeviceTask_Progress_CallBack _progress_callback;

        /// <summary>
        /// 升级任务描述预处理，未设置的参数取默认值
        /// </summary>
        public void device_task_desc_preinit(DEVICE_TASK_DESC desc)
        {
            // Works on the descriptor in place. For example, a block_size of 0 becomes 1024, while
            // a caller's 512 is kept. These are only starting values: the protocol reply can later
            // lower block_size and task_max or raise time_out and resend_delay.
            if (desc.block_size == 0)
            {
                desc.block_size = BLOCK_SIZE;
            }

            if (desc.resend_delay == 0)
            {
                desc.resend_delay = RESEND_DELAY;
            }

            if (desc.task_max == 0)
            {
                desc.task_max = TASK_MAX;
            }

            if (desc.time_out == 0)
            {
                desc.time_out = TIMEOUT_MAX;
            }

            if (desc.try_count == 0)
            {
                desc.try_count = TRY_COUNT_MAX;
            }

            // check_type is reset unconditionally, so every file transfer of this task is created
            // with no file check type.
            desc.check_type = Protocol.FILE_CHECK_TYPE.TYPE_NONE;
            return;
        }

        /// <summary>
        /// 升级是否结束的变量
        /// </summary>
        bool update_finish = false;

         /// <summary>
        /// 开始的标志暂为false且不用，升级第一阶段开始
        /// </summary>
        bool start_flag = false;

        #region dl与fw_sd卡分别升级

        /// <summary>
        /// 文件任务列表
        /// </summary>
        List<FileTask> file_task_list = new List<FileTask>();

        #region tftp文件夹下文件信息列表
        /// <summary>
        /// Files gathered from file_path1. They are sent first in stage 1, with
        /// toggle_file_transfer allowing only one running FileTask at a time.
        /// </summary>
        List<FILE_INFO> file_info_list1 = new List<FILE_INFO>();
        #endregion

        #region Broker文件夹下文件结构体
        /// <summary>
        /// Files gathered from file_path2. They are sent in stage 2, with up to devic_desc.task_max
        /// FileTasks running at once.
        /// </summary>
        List<FILE_INFO> file_info_list2 = new List<FILE_INFO>();
        #endregion
        /// <summary>
        /// 等待消息事件
        /// </summary>
        AutoResetEvent autoreset = new AutoResetEvent(false);
        #region 设备消息列表

        /// <summary>
        /// 消息列表
        /// </summary>
        List<DEVICE_TASK_MSG> Device_Task_Queue = new List<DEVICE_TASK_MSG>();

        #endregion

        #region 设备消息

        /// <summary>
        /// 设备消息
        /// </summary>
        public enum DEVICE_TASK_MSG_VAL
        {
            /// <summary>
            /// The three ASK values have no case in Device_Task_Msg_deal, so queuing one only
            /// produces an "unknown message" log entry.
            /// </summary>
            MSG_UPDATE_START_ASK,
            MSG_UPDATE_START_REPLY,
            MSG_UPDATE_START_TIMEOUT,
            MSG_UPDATE_END_ASK,
            MSG_UPDATE_END_REPLY,
            MSG_UPDATE_END_TIMEOUT,
            MSG_UPDATE_PROTOCOL_ASK,
            MSG_UPDATE_PROTOCOL_REPLY,
            MSG_UPDATE_PROTOCOL_TIMEOUT,
            MSG_UPDATE_DESTORY,
        };

        /// <summary>
        /// 设备消息
        /// </summary>
        public class DEVICE_TASK_MSG
        {
            /// <summary>
            /// msg selects the handler branch. argc holds the raw reply bytes: the start and end
            /// reply branches test the byte at offset 80, and the protocol reply branch decodes it
            /// as ASCII text. Messages built inside this class leave argc unset.
            /// </summary>
            public DEVICE_TASK_MSG_VAL msg;
            public byte[] argc;
            public String dest_ip;
            public String dest_port;

            /// <summary>
            /// Joins the message name, argc decoded with the system default encoding, and the
            /// destination fields, one per line. Only the unknown-message branch of
            /// Device_Task_Msg_deal uses it.
            /// </summary>
            public override string ToString()
            {
                String tmpstr = String.Empty;
                tmpstr += this.msg.ToString();
                tmpstr += "\r\n";
                tmpstr += Encoding.Default.GetString(this.argc);
                tmpstr += "\r\n";
                tmpstr += this.dest_ip;
                tmpstr += "\r\n";
                tmpstr += this.dest_port;
                return tmpstr;
            }
        };
        #endregion 设备消息
        /// <summary>
        /// DEVICE_TASK_MSG列表互斥量
        /// </summary>
        Mutex mutex_Device_Task_Queue = new Mutex();
        #endregion 设备消息列表

        #region 文件信息
        /// <summary>
        /// STA_IDEL means the file is waiting to be sent, including after a failure that will be
        /// retried. STA_TRANSFERING means a FileTask owns it. STA_FINISHED is reached on success
        /// and also when the retry limit is hit.
        /// </summary>
        public enum FILE_TASK_STATE
        {
            STA_IDEL,
            STA_TRANSFERING,
            STA_FINISHED,
        };

        /// <summary>
        /// 文件信息
        /// </summary>
        public class FILE_INFO
        {
            /// <summary>
            /// One-line summary of the file entry for the log, printing both fid bytes as decimal
            /// numbers.
            /// </summary>
            public override string ToString()
            {
                String tmpstr = String.Empty;
                tmpstr += String.Format("local_file_name={0}  ", local_file_name);
                tmpstr += String.Format("file_name={0}  ", file_name);
                tmpstr += String.Format("fid={0} {1}  ", fid[0], fid[1]);
                tmpstr += String.Format("file_len={0}  ", file_len);
                tmpstr += String.Format("result={0}  ", result);
                tmpstr += String.Format("stat={0}  ", stat);
                tmpstr += String.Format("progress={0}  ", progress);
                tmpstr += String.Format("try_count={0}  ", try_count);
                return tmpstr;
            }
            /// <summary>
            /// fid is the 2-byte key that ties this entry to its FileTask and to completion and
            /// progress callbacks. toggle_file_transfer gives it a fresh value from getFid each
            /// time the file is started.
            /// </summary>
            public byte[] fid = new byte[2];
            public String local_file_name;
            public String file_name;
            public UInt32 file_len;
            public bool result = false;
            public FILE_TASK_STATE stat = FILE_TASK_STATE.STA_IDEL;
            public int progress = 0;
            /// <summary>
            /// Counts failed attempts of this file only. FileTask_Finish_CallBack compares it with
            /// devic_desc.try_count to choose between a retry and giving up.
            /// </summary>
            public int try_count = 0;
        };

        /// <summary>
        /// 操作文件信息列表的互斥量
        /// </summary>
        readonly Object file_task_lock = new Object();
        Object file_task_process_lock = new Object();
        /// <summary>
        /// 操作文件信息列表的互斥量
        /// </summary>
        readonly Object file_info_list1_lock = new Object();
        #endregion 文件信息

        #endregion 变量

        #region 升级继续执行函数

        /// <summary>
        /// Set once by destroy; both Stop and destroy check it so the teardown steps run a single
        /// time.
        /// </summary>
        private bool isdestroyed = false;
        /// <summary>
        /// 构造函数
        /// </summary>
        public DeviceTask(DEVICE_TASK_DESC devic_desc, Udp_Connect udp_con, DeviceTask_Finish_CallBack finish_callback, DeviceTask_Progress_CallBack progress_callback,bool start_flag)
        {
            // The callbacks are kept twice: as the multicast fields that are actually invoked, and
            // as plain references that destroy later subtracts before nulling the fields.
            _finish_callback = finish_callback;
            _progress_callback = progress_callback;
            this.devic_desc = devic_desc;
            this.udp_connect = udp_con;
            this.start_flag = start_flag;

            this.device_finish_callback += _finish_callback;
            this.device_progress_callback += _progress_callback;


            // task_result starts as OK. Every failure path sets it to ERRO, and its final value is
            // sent in the end ask and handed to the finish callback.
            task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_OK;

            //预处理
            device_task_desc_preinit(devic_desc);

            //打印升级描述符
            device_task_desc_printf(devic_desc);

            //创建加载器下的文件列表和Broker下的文件列表
            creat_file_info_list(get_all_files(file_path1), file_info_list1);
            // Both file lists are complete before device_update is queued, so the message thread
            // never sees them half-built. Files added to the folders later are not part of this
            // task.
            creat_file_info_list(get_all_files(file_path2), file_info_list2);

            //启动一个线程，用于升级开始，进行状态转换等。
            ThreadPool.QueueUserWorkItem(new WaitCallback(device_update));
        }

        /// <summary>
        /// 解决处理函数被反复调用问题
        /// </summary>
        public void Stop()
        {
            // Calls destroy only the first time. Later calls do nothing, so Stop may be called
            // repeatedly.
            if (isdestroyed == false)
            {
                destroy();
            }
            else ;
        }

        /// <summary>
        /// Teardown: update_finish makes both loops in device_update exit, the wait event is
        /// signalled and then disposed, and the finish and progress callbacks are detached. It
        /// neither cancels pending UDP packets nor stops file tasks; the message handlers do that
        /// before calling it. Exceptions are logged and rethrown.
        /// </summary>
        void destroy()
        {
            try
            {
                // This check makes destroy run only once, whether it is called through Stop or
                // from the message-thread paths.
                if (isdestroyed == false)
                {
                    isdestroyed = true;
                    update_finish = true;
                    // Set comes before Dispose so a message thread blocked in WaitOne returns,
                    // sees update_finish and leaves its loop.
                    if (autoreset != null)
                    {
                        autoreset.Set();
                        autoreset.Dispose();
                        autoreset = null;
                    }
                    // Unhooking and then nulling means the null checks in the message handlers and
                    // progress handlers skip any report made after teardown.
                    if (_finish_callback != null)
                    {
                        device_finish_callback -= _finish_callback;
                        device_finish_callback = null;
                    }
                    if (_progress_callback != null)
                    {
                        device_progress_callback -= _progress_callback;
                        device_progress_callback = null;
                    }
                }
                else ;
            }
            catch (Exception err)
            {
                ManagerCenter.IO.LogWrite.Add_log_unusual("VS802_Update.DeviceTask.destroy()异常" + err.Message + err.ToString());
                throw err;
            }
        }
        #endregion

        #region 任务常用操作
        /// <summary>
        /// Writes the descriptor to the console and its full ToString text to the upgrade log. It
        /// runs at construction and again after the protocol reply, so both the requested and the
        /// agreed values are recorded.
        /// </summary>
        public void device_task_desc_printf(DEVICE_TASK_DESC desc)
        {
            Console.WriteLine("DEVICE TASK DESC:");
            Console.WriteLine("cid: " + ByteToString(desc.cid, 4));

            Console.WriteLine("dest_addr: " + ByteToString(desc.dest_addr, 6));
            Console.WriteLine("dest_ip: " + desc.dest_ip);
            Console.WriteLine("dest_port: " + desc.dest_port);
            Console.WriteLine("local_port: " + desc.local_port);
            Console.WriteLine("sec_code: " + desc.sec_code);
            Console.WriteLine("dev_model: " + desc.dev_model);
            Console.WriteLine("version: " + desc.version);

            Console.WriteLine("block_size: " + desc.block_size);

            Console.WriteLine("time_out: " + desc.time_out);
            Console.WriteLine("task_max: " + desc.task_max);
            Console.WriteLine("resend_delay: " + desc.resend_delay);
            Console.WriteLine("try_count: " + desc.try_count);
            Console.WriteLine("check_type: " + desc.check_type);

            ManagerCenter.IO.LogWrite.Add_log_upgrade(desc.ToString());
        }

        /// <summary>
        /// 消息处理线程发送消息入消息队列
        /// </summary>
        /// <param name="msg"></param>
        public void send_msg(DEVICE_TASK_MSG msg)
        {
            // The mutex guards the list against the message thread's RemoveAt, since messages
            // arrive from other threads such as UDP resend callbacks and FileTask callbacks.
            mutex_Device_Task_Queue.WaitOne();
            Device_Task_Queue.Add(msg);
            autoreset.Set();  //用于解决消息循环，当消息处理线程无消息时阻塞了，有消息时唤醒消息处理线程
            mutex_Device_Task_Queue.ReleaseMutex();
        }

        /// <summary>
        /// Acts only when start_flag is false: it enters STA_WAIT_PROTOCOL_REPLY and sends the
        /// older-format protocol ask. device_update performs the same step itself at startup.
        /// </summary>
        private void Device_Task_Start()
        {
            if (start_flag == false)
            {
                set_task_stat(DEVICE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY);
                Send_Update_Protocol_Ask(build_sdp_info());
            }
        }

        /// <summary>
        /// Requests teardown through the queue instead of calling destroy. The abort then runs on
        /// the message thread in the MSG_UPDATE_DESTORY branch, which picks its steps by the
        /// current state.
        /// </summary>
        public void Device_Task_Destroy()
        {
            DEVICE_TASK_MSG msg = new DEVICE_TASK_MSG();
            msg.msg = DEVICE_TASK_MSG_VAL.MSG_UPDATE_DESTORY;

            send_msg(msg);
        }

        public string ByteToString(byte[] InBytes, int len)
        {
            string stringOut = "";
            for (int i = 0; i < len; i++)
            {
                stringOut += String.Format("{0:X2} ", InBytes[i]);
            }
            return stringOut;
        }

        /// <summary>
        /// Key that names one pending UDP packet for this device. The same key given to
        /// creat_udp_pack is later passed to remove_pack when the reply arrives, so the command
        /// names used in both places must match exactly. For cid {1,2,3,4} the key is
        /// "UpdateStartAsk01 02 03 04 " followed by the destination IP text.
        /// </summary>
        private string Build_Pack_Magic(string cmd_str)
        {
            string magic = cmd_str;
            magic += ByteToString(devic_desc.cid, 4);
            magic += devic_desc.dest_ip;
            return magic;
        }
        #endregion

        #region 协议发送接收相关
        /// <summary>
        /// 升级询问协议重传，超过三次下发升级结束协议
        /// </summary>
        /// <param name="sendtime"></param>
        private void Update_Protocol_Ask_Delegate(int sendtime)
        {
            // Passed to creat_udp_pack as the packet's callback. Calls with 1 to 3 do nothing. A
            // call with 4 queues MSG_UPDATE_PROTOCOL_TIMEOUT, which the message thread acts on
            // only while still in STA_WAIT_PROTOCOL_REPLY, so a reply handled first makes it
            // harmless.
            switch (sendtime)
            {
                case 1:
                case 2:
                case 3:
                    break;
                case 4:
                    DEVICE_TASK_MSG msg = new DEVICE_TASK_MSG();
                    msg.msg = DEVICE_TASK_MSG_VAL.MSG_UPDATE_PROTOCOL_TIMEOUT;
                    send_msg(msg);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 升级总任务开始传输协议重传，超过三次下发升级结束协议
        /// </summary>
        /// <param name="sendtime"></param>
        private void Update_Start_Ask_Delegate(int sendtime)
        {
            // Same pattern for the start ask. A call with 4 queues MSG_UPDATE_START_TIMEOUT, which
            // only matters while the state is still STA_WAIT_START_REPLY.
            switch (sendtime)
            {
                case 1:
                case 2:
                case 3:
                    break;
                case 4:
                    DEVICE_TASK_MSG msg = new DEVICE_TASK_MSG();
                    msg.msg = DEVICE_TASK_MSG_VAL.MSG_UPDATE_START_TIMEOUT;
                    send_msg(msg);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 升级结束传输协议重传，超过三次自行结束升级
        /// </summary>
        /// <param name="sendtime"></param>
        private void Update_End_Ask_Delegate(int sendtime)
        {
            // Same pattern for the end ask. A call with 4 queues MSG_UPDATE_END_TIMEOUT, which
            // finishes the task with an error if no end reply has been handled yet.
            switch (sendtime)
            {
                case 1:
                case 2:
                case 3:
                    break;
                case 4:
                    DEVICE_TASK_MSG msg = new DEVICE_TASK_MSG();
                    msg.msg = DEVICE_TASK_MSG_VAL.MSG_UPDATE_END_TIMEOUT;
                    send_msg(msg);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 生成升级协议询问的描述信息
        /// </summary>
        private String build_sdp_info()
        {
            // Older key format. With default values it yields
            // "Mode=UDP\nProtocol=Custom\nPack_Size=1024\nTime_Out=5000\nResend_Delay=500\nConcurrency=1\n"
            // plus a terminating NUL. These keys match the ones Get_SDP_value reads from the reply
            // in the older branch.
            String sdp_info = "";
            sdp_info += "Mode=UDP\n";
            sdp_info += "Protocol=Custom\n";
            sdp_info += "Pack_Size=" + devic_desc.block_size.ToString() + "\n";
            sdp_info += "Time_Out=" + devic_desc.time_out.ToString() + "\n";
            sdp_info += "Resend_Delay=" + devic_desc.resend_delay.ToString() + "\n";
            sdp_info += "Concurrency=" + devic_desc.task_max.ToString() + "\n";
            sdp_info += "\0";
            return sdp_info;
        }

        /// <summary>
        /// 生成新版本升级协议询问的描述信息
        /// </summary>
        private String build_sdp_info_V10()
        {
            // Same values under the uppercase keys that the reply handler reads when
            // Protocol.check_protocol_version accepts the protocol string. device_update picks
            // this format when the protocol contains "V1.4".
            String sdp_info = "";
            sdp_info += "TRANSPORT=UDP\n";
            sdp_info += "PROTOCOL=Custom\n";
            sdp_info += "PACKSIZE=" + devic_desc.block_size.ToString() + "\n";
            sdp_info += "TIMEOUT=" + devic_desc.time_out.ToString() + "\n";
            sdp_info += "RESENDTIME=" + devic_desc.resend_delay.ToString() + "\n";
            sdp_info += "CONCURRENCY=" + devic_desc.task_max.ToString() + "\n";
            sdp_info += "\0";
            return sdp_info;
        }

        /// <summary>
        /// 发送升级开始询问消息
        /// </summary>
        /// <param name="sdp_info"></param>
        private void Send_Update_Protocol_Ask(String sdp_info)
        {
            //创建升级协议询问                                                     
            Protocol.SEND_BUFF buff = Protocol.Creat_UpdateProtocolAsk_Pack(devic_desc.cid, sdp_info, devic_desc.protocol);
            // Hands the packet to udp_connect with the agreed resend delay, the timeout callback
            // and the "ProtocolAsk" key. The MSG_UPDATE_PROTOCOL_REPLY and destroy branches remove
            // it by that key.
            udp_connect.creat_udp_pack(devic_desc.dest_ip,
                                        (int)devic_desc.dest_port,
                                        buff.buff,
                                        (int)buff.len,
                                        4,
                                        10,
                                        (int)devic_desc.resend_delay,
                                        Update_Protocol_Ask_Delegate,
                                        Build_Pack_Magic("ProtocolAsk"));
        }

        /// <summary>
        /// 发送升级开始询问消息
        /// </summary>
        private void Send_Update_Start_Ask()
        {
            //创建升级开始询问协议                                                      
            Protocol.SEND_BUFF buff = Protocol.Creat_UpdateStartAsk_Pack(devic_desc.cid, devic_desc.dest_addr, devic_desc.dev_model, devic_desc.version, devic_desc.protocol);
            // Sent only after the protocol reply has been applied, so its resend delay is the
            // negotiated one. It is cancelled by the "UpdateStartAsk" key when a start reply
            // arrives or on destroy.
            udp_connect.creat_udp_pack(devic_desc.dest_ip,
                                       (int)devic_desc.dest_port,
                                        buff.buff,
                                        (int)buff.len,
                                        4,
                                        10,
                                        (int)devic_desc.resend_delay,
                                        Update_Start_Ask_Delegate,
                                        Build_Pack_Magic("UpdateStartAsk"));
        }

        /// <summary>
        /// 发送升级结束消息
        /// </summary>
        private void Send_Update_End_Ask()
        {
            // The end ask carries task_result, so every caller sets task_result before calling
            // this. Error paths set ERRO first; the normal path keeps OK.
            Protocol.SEND_BUFF buff = Protocol.Creat_UpdateEndAsk_Pack(devic_desc.cid, devic_desc.dest_addr, devic_desc.dev_model, task_result, devic_desc.version, devic_desc.protocol);
            udp_connect.creat_udp_pack(devic_desc.dest_ip,
                                       (int)devic_desc.dest_port,
                                        buff.buff,
                                        (int)buff.len,
                                        4,
                                        10,
                                        (int)devic_desc.resend_delay,
                                        Update_End_Ask_Delegate,
                                        Build_Pack_Magic("UpdateEndAsk"));
            // Logs each end request together with the device IP, whether the end follows success,
            // failure or an abort.
            ManagerCenter.IO.LogWrite.Add_log_unusual(devic_desc.dest_ip + "发送升级结束请求, 具体数据");
        }

        /// <summary>
        /// 设置设备任务状态
        /// </summary>
        /// <param name="stat"></param>
        public void set_task_stat(DEVICE_TASK_STATE stat)
        {
            // A plain assignment. The state is written both by the message thread and by FileTask
            // callbacks running on other threads.
            task_state = stat;
        }

        /// <summary>
        /// 获取设备任务状态
        /// </summary>
        public DEVICE_TASK_STATE get_task_stat()
        {
            return task_state;
        }

        /// <summary>
        /// 消息处理线程
        /// </summary>
        /// <param name="o"></param>
        private void device_update(object o)
        {
            // The state moves to STA_WAIT_PROTOCOL_REPLY before the ask goes out, so a reply or
            // timeout handled later matches the state its branch expects.
            set_task_stat(DEVICE_TASK_STATE.STA_NORMOAL_STANDBY);
            set_task_stat(DEVICE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY);
            // The null check keeps a descriptor with no protocol text on the older ask format.
            if (devic_desc.protocol != null && devic_desc.protocol.Contains("V1.4"))
            {
                Send_Update_Protocol_Ask(build_sdp_info_V10());
            }
            else
            {
                Send_Update_Protocol_Ask(build_sdp_info());
            }

            // Runs until destroy sets update_finish. The wait event wakes the loop both for new
            // messages and for teardown.
            while (true)
            {
                if (update_finish == true)
                {
                    break;
                }
                // Blocks only when the queue is empty. The event remembers a Set made while the
                // loop was busy, so a message added in between is not missed.
                if (Device_Task_Queue.Count == 0)
                {
                    autoreset.WaitOne(); //没有消息时等待，有消息到来时信号量触发返回，无阻塞
                }
                while (Device_Task_Queue.Count > 0)
                {
                    if (update_finish == true)
                    {
                        break;
                    }
                    // The head message is handled first and removed afterwards. The mutex is held
                    // only for RemoveAt, so other threads can keep calling send_msg while a
                    // handler runs. If the handler called destroy, the update_finish check stops
                    // the loop before the next item.
                    if (Device_Task_Queue[0] != null)
                    {
                        Device_Task_Msg_deal(Device_Task_Queue[0]);
                    }
                    mutex_Device_Task_Queue.WaitOne();
                    Device_Task_Queue.RemoveAt(0);
                    mutex_Device_Task_Queue.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// 处理设备发送的任务消息
        /// </summary>
        /// <param name="revmsg"></param>
        private void Device_Task_Msg_deal(DEVICE_TASK_MSG revmsg)
        {
            // Each branch first checks the state it expects and otherwise drops the message.
            switch (revmsg.msg)
            {
                case DEVICE_TASK_MSG_VAL.MSG_UPDATE_START_REPLY:
                    if (get_task_stat() == DEVICE_TASK_STATE.STA_WAIT_START_REPLY)
                    {
                        //移除升级总开始询问协议
                        udp_connect.remove_pack(devic_desc.dest_ip, Build_Pack_Magic("UpdateStartAsk"));
                        // A reply whose argc byte at offset 80 is 1 begins stage 1. A null or
                        // short argc, or any other value there, ends the task with an error
                        // through the end exchange.
                        if (revmsg.argc != null && revmsg.argc.Length > 80 && revmsg.argc[80] == 1)
                        {
                            set_task_stat(DEVICE_TASK_STATE.STA_UPDATING_STEP1);

                            String info = null;
                            // The state is set to STEP1 before this call so toggle_file_transfer
                            // takes the loader list. If that list is empty, toggle_file_transfer
                            // moves straight on to stage 2. A non-null info explains why no
                            // transfer was started and is logged.
                            toggle_file_transfer(ref info);                            
                            ManagerCenter.IO.LogWrite.Add_log_unusual(revmsg.dest_ip+"收到升级开始应答0185，执行toggle_file_transfer（）");
                            if (info != null)
                            {
                                ManagerCenter.IO.LogWrite.Add_log_unusual(revmsg.dest_ip + info);
                                Console.WriteLine(revmsg.dest_ip + info);
                            }
                        }
                        else
                        {
                            // The device has accepted no files yet, so the task only sends the end
                            // ask with ERRO and waits in STA_WAIT_END_REPLY for the reply or its
                            // timeout.
                            task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                            set_task_stat(DEVICE_TASK_STATE.STA_WAIT_END_REPLY);
                            Send_Update_End_Ask();
                            ManagerCenter.IO.LogWrite.Add_log_unusual("收到设备升级开始应答，但状态为error, 具体数据" + (revmsg.argc != null ? Encoding.ASCII.GetString(revmsg.argc) : ""));
                        }
                    }
                    break;

                case DEVICE_TASK_MSG_VAL.MSG_UPDATE_START_TIMEOUT:
                    // The start ask's resend callback reached 4 before any start reply: end with
                    // an error through the end exchange.
                    if (get_task_stat() == DEVICE_TASK_STATE.STA_WAIT_START_REPLY)
                    {
                        task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                        set_task_stat(DEVICE_TASK_STATE.STA_WAIT_END_REPLY);
                        Send_Update_End_Ask();
                        ManagerCenter.IO.LogWrite.Add_log_unusual("由于长时间未收到设备回复的开始升级应答指令，PC发送终止升级指令");
                    }
                    break;

                case DEVICE_TASK_MSG_VAL.MSG_UPDATE_PROTOCOL_REPLY:
                    if (get_task_stat() == DEVICE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY)
                    {
                        //移除升级协议询问协议
                        udp_connect.remove_pack(devic_desc.dest_ip, Build_Pack_Magic("ProtocolAsk"));

                        //升级协议询问应答处理
                        string sdp_info = Encoding.ASCII.GetString(revmsg.argc);
                        // The whole reply text is logged before parsing, so values that fail to
                        // parse can still be seen in the upgrade log.
                        ManagerCenter.IO.LogWrite.Add_log_upgrade(String.Format("收到的设备信息描述:{0}",sdp_info));

                        string time_out_str;
                        string resend_delay_str;
                        string block_size_str;
                        string task_max_str;
                        string task_Transport;

                        // The key set follows the protocol version string: uppercase names when
                        // Protocol.check_protocol_version accepts it, otherwise the older
                        // mixed-case names that build_sdp_info sends.
                        if (Protocol.check_protocol_version(devic_desc.protocol))
                        {
                            time_out_str = Get_SDP_value(sdp_info, "TIMEOUT");
                            resend_delay_str = Get_SDP_value(sdp_info, "RESENDTIME");
                            block_size_str = Get_SDP_value(sdp_info, "PACKSIZE");
                            task_max_str = Get_SDP_value(sdp_info, "CONCURRENCY");
                            task_Transport = Get_SDP_value(sdp_info, "TRANSPORT");
                        }
                        else
                        {
                            time_out_str = Get_SDP_value(sdp_info, "Time_Out");
                            resend_delay_str = Get_SDP_value(sdp_info, "Resend_Delay");
                            block_size_str = Get_SDP_value(sdp_info, "Pack_Size");
                            task_max_str = Get_SDP_value(sdp_info, "Concurrency");
                            task_Transport = Get_SDP_value(sdp_info, "Mode");
                            
                        }
                        
                        UInt32 sdp_value;
                        // Timing values only grow. With a local time_out of 5000, a device value
                        // of 8000 is adopted, while 3000 leaves 5000. Empty or non-numeric values
                        // leave the field unchanged.
                        if (time_out_str != "" && UInt32.TryParse(time_out_str, out sdp_value))
                        {
                            if (devic_desc.time_out < sdp_value)
                            {
                                devic_desc.time_out = sdp_value;
                            }
                        }
                        // resend_delay follows the same rule: the larger of the local and device
                        // values wins.
                        if (resend_delay_str != "" && UInt32.TryParse(resend_delay_str, out sdp_value))
                        {
                            if (devic_desc.resend_delay < sdp_value)
                            {
                                devic_desc.resend_delay = sdp_value;
                            }
                        }
                        // Sizes only shrink. With a local block_size of 1024 and a device value of
                        // 512, transfers use 512; a device value of 4096 keeps 1024.
                        if (block_size_str != "" && UInt32.TryParse(block_size_str, out sdp_value))
                        {
                            if (devic_desc.block_size > sdp_value)
                            {
                                devic_desc.block_size = sdp_value;
                            }
                        }
                        // task_max also takes the smaller value, so stage 2 never runs more
                        // FileTasks at once than either side allows.
                        if (task_max_str != "" && UInt32.TryParse(task_max_str, out sdp_value))
                        {
                            if (devic_desc.task_max > sdp_value)
                            {
                                devic_desc.task_max = sdp_value;
                            }
                        }
                        // Unlike the numeric values, transport is simply replaced by any non-empty
                        // device value.
                        if (task_Transport != "")
                        {
                            devic_desc.Transport = task_Transport;
                        }

                        // Prints the agreed values before the start ask, which uses them.
                        device_task_desc_printf(devic_desc);

                        //发送升级开始协议
                        set_task_stat(DEVICE_TASK_STATE.STA_WAIT_START_REPLY);
                        // The state changes before the send, so a start reply processed later
                        // matches the expected state.
                        Send_Update_Start_Ask();
                    }
                    break;
                case DEVICE_TASK_MSG_VAL.MSG_UPDATE_PROTOCOL_TIMEOUT:
                    if (get_task_stat() == DEVICE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY)
                    {
                        // No start was requested, so no end ask is sent. The task reports ERRO to
                        // the finish callback and tears down directly.
                        task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                        set_task_stat(DEVICE_TASK_STATE.STA_NORMOAL_STANDBY);
                        if (this.device_finish_callback != null)
                        {
                            this.device_finish_callback(this.devic_desc, task_result);
                        }
                        else ;
                        destroy();
                    }
                    break;

                case DEVICE_TASK_MSG_VAL.MSG_UPDATE_END_REPLY:
                    if (get_task_stat() == DEVICE_TASK_STATE.STA_WAIT_END_REPLY)
                    {
                        //移除升级结束询问协议
                        udp_connect.remove_pack(devic_desc.dest_ip, Build_Pack_Magic("UpdateEndAsk"));
                        // The end reply can only downgrade the result. A null or short argc, or a
                        // zero byte at offset 80, forces ERRO; otherwise task_result keeps the
                        // value the earlier steps left.
                        if (revmsg.argc == null || revmsg.argc.Length <= 80 || revmsg.argc[80] == 0)
                        {
                            Console.WriteLine("device mean erro!");
                            task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                        }
                        else ;
                        // The finish callback runs before destroy, while the callback fields are
                        // still hooked.
                        if (this.device_finish_callback != null)
                        {
                            this.device_finish_callback(this.devic_desc, task_result);
                        }
                        else ;
                        destroy();
                    }
                    break;
                case DEVICE_TASK_MSG_VAL.MSG_UPDATE_END_TIMEOUT:
                    // No end reply came after the resend callback reached 4, so the task reports
                    // ERRO and tears itself down without the device's answer.
                    if (get_task_stat() == DEVICE_TASK_STATE.STA_WAIT_END_REPLY)
                    {
                        task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                        set_task_stat(DEVICE_TASK_STATE.STA_NORMOAL_STANDBY);
                        if (this.device_finish_callback != null)
                        {
                            this.device_finish_callback(this.devic_desc, task_result);
                        }
                        else ;
                        destroy();
                    }
                    break;
                case DEVICE_TASK_MSG_VAL.MSG_UPDATE_DESTORY:
                    // The abort depends on how far the exchange has got, so each state cancels its
                    // own pending packet.
                    switch (get_task_stat())
                    {
                        // Nothing is pending in standby, so the task just reports ERRO and tears
                        // down.
                        case DEVICE_TASK_STATE.STA_NORMOAL_STANDBY:
                            task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                            if (this.device_finish_callback != null)
                            {
                                this.device_finish_callback(this.devic_desc, task_result);
                            }
                            else ;
                            destroy();
                            break;

                        // Cancels the pending protocol ask before reporting, so its resend
                        // callback can no longer queue a timeout for a torn-down task.
                        case DEVICE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY:
                            //移除升级协议询问协议
                            udp_connect.remove_pack(devic_desc.dest_ip, Build_Pack_Magic("ProtocolAsk"));
                            task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                            set_task_stat(DEVICE_TASK_STATE.STA_NORMOAL_STANDBY);
                            if (this.device_finish_callback != null)
                            {
                                this.device_finish_callback(this.devic_desc, task_result);
                            }
                            else ;
                            destroy();
                            break;
                        
                        case DEVICE_TASK_STATE.STA_WAIT_START_REPLY:
                            udp_connect.remove_pack(devic_desc.dest_ip, Build_Pack_Magic("UpdateStartAsk"));
                            // No file has been sent yet, so the device is told to end straight
                            // away, and the update is reported as an error.
                            task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                            set_task_stat(DEVICE_TASK_STATE.STA_WAIT_END_REPLY);
                            Send_Update_End_Ask();
                            break;
                        
                        // Already ending: the pending end ask is cancelled and the task finishes
                        // with the current task_result, which this branch does not force to ERRO.
                        case DEVICE_TASK_STATE.STA_WAIT_END_REPLY:
                            udp_connect.remove_pack(devic_desc.dest_ip, Build_Pack_Magic("UpdateEndAsk"));
                            set_task_stat(DEVICE_TASK_STATE.STA_NORMOAL_STANDBY);
                            if (this.device_finish_callback != null)
                            {
                                this.device_finish_callback(this.devic_desc, task_result);
                            }
                            else ;
                            destroy();
                            break;
                        
                        // task_result is left alone in this branch. The device is told the update
                        // failed only if a file failure had already set ERRO. The end ask is sent
                        // later by FileTask_Finish_CallBack once the last running task has
                        // reported.
                        case DEVICE_TASK_STATE.STA_UPDATING_STEP1:
                        case DEVICE_TASK_STATE.STA_UPDATING_STEP2:
                            if (file_task_list.Count > 0)
                            {
                                set_task_stat(DEVICE_TASK_STATE.STA_UPDATE_EXIT);
                                Destory_All_FileTask();
                            }
                            //如果任务数为0，则直接发送中止消息，否则等到所有任务都已经销毁完成再发送，发送函数已经预先准备好
                            else
                            {
                                //发送升级结束协议
                                set_task_stat(DEVICE_TASK_STATE.STA_WAIT_END_REPLY);
                                Send_Update_End_Ask();
                            }
                            break;
                        
                        // STA_UPDATE_EXIT lands here, so a second destroy request during an abort
                        // is only logged.
                        default:
                            ManagerCenter.IO.LogWrite.Add_log_unusual("revmsg.msg=DEVICE_TASK_MSG_VAL.MSG_UPDATE_DESTORY,get_task_stat()未知");
                            break;
                    }
                    break;
                // The ASK message values and any unexpected value end here and are only logged.
                default:
                    ManagerCenter.IO.LogWrite.Add_log_unusual("Device_Task_Msg_dea方法收到未知消息，消息为：" + revmsg.ToString());
                    break;
            }
        }
        #endregion 协议相关

        #region 文件传输相关

        /// <summary>
        /// 按当前升级阶段启动空闲文件的传输任务
        /// </summary>
        /// <param name="info">未启动新任务时的原因说明</param>
        /// <returns>0为正常，-1为未启动任务</returns>
        private int toggle_file_transfer(ref String info)
        {
            // Called from the message thread and from FileTask callbacks; the lock keeps two
            // callers from starting tasks for the same idle file. It returns 0 when the fill loop
            // ran and -1 when the state is wrong or no file is idle. For example, in stage 2 with
            // task_max 3, one running task and five idle files, it starts two and returns 0.
            lock (file_task_lock)
            {
                List<FILE_INFO> list;
                UInt32 task_max;
                if (task_state == DEVICE_TASK_STATE.STA_UPDATING_STEP1)
                {
                    list = file_info_list1;
                    // Stage 1 allows only one running FileTask, whatever concurrency the device
                    // agreed to.
                    task_max = 1;
                    //第一阶段没有文件时直接进入第二阶段
                    if (file_info_list1.Count == 0)
                    {
                        // An empty loader list skips stage 1. The state is changed here directly,
                        // so callers see STEP2 after the call.
                        list = file_info_list2;
                        task_state = DEVICE_TASK_STATE.STA_UPDATING_STEP2;
                        task_max = devic_desc.task_max;
                    }
                }
                else if (task_state == DEVICE_TASK_STATE.STA_UPDATING_STEP2)
                {
                    list = file_info_list2;
                    task_max = devic_desc.task_max;
                }
                else
                {
                    // In STA_UPDATE_EXIT and every other non-transfer state nothing is started, so
                    // no new file begins while an abort is draining.
                    info = String.Format("task_state任务状态未知，不等于STA_UPDATING_STEP1，也不等于STA_UPDATING_STEP2,导致提前返回,file_task_list.Count={0}", file_task_list.Count);
                    return -1;
                }

                int idel_file_count = get_idel_file_count(list);
                if (idel_file_count > 0)
                {
                    // Only records why no slot is free; the loop below then does not run and the
                    // method still returns 0.
                    if (!(file_task_list.Count < task_max))
                    {
                        info = String.Format("file_task_list.Count < task_max不成立,导致提前返回,file_task_list.Count={0}", file_task_list.Count);
                    }
                    while (file_task_list.Count < task_max)
                    {
                        // Takes the first idle file in list order. It returns null when there are
                        // fewer idle files than free slots, which ends the fill early with 0.
                        FILE_INFO file = get_next_file(list);
                        if (file == null)
                        {
                            info = String.Format("file = get_next_file(list)得到的结果为null，导致提前返回,file_task_list.Count={0}", file_task_list.Count);
                            return 0;
                        }
                        // Marking the file before the FileTask exists keeps the next get_next_file
                        // call from returning it again.
                        file.stat = FILE_TASK_STATE.STA_TRANSFERING;
                        file.progress = 0;

                        FileTask.FILE_TASK_DESC file_desc = new FileTask.FILE_TASK_DESC();
                        DateTime start_time = DateTime.Now;
                        // A new fid is made for every attempt, including retries, so callbacks
                        // from an earlier attempt of the same file cannot match it. Only the
                        // millisecond part of the generation time is printed.
                        file.fid = getFid();
                        DateTime end_time = DateTime.Now;
                        TimeSpan span = end_time.Subtract(start_time);
                        Console.WriteLine(String.Format("生成file.fid用时：{0}", span.Milliseconds));

                        file_desc.cid = devic_desc.cid;
                        file_desc.fid = file.fid;
                        file_desc.file_len = file.file_len;
                        // The frame count is the length divided by a fixed 1024, not by
                        // block_size, using integer division. A 5000-byte file gives 4.
                        file_desc.file_framelen = file.file_len / 1024;
                        file_desc.local_file_name = file.local_file_name;
                        file_desc.file_name = file.file_name;
                        file_desc.dest_ip = devic_desc.dest_ip;
                        file_desc.dest_port = devic_desc.dest_port;
                        file_desc.check_type = devic_desc.check_type;
                        file_desc.local_port = devic_desc.local_port;
                        file_desc.resend_delay = devic_desc.resend_delay;
                        file_desc.time_out = devic_desc.time_out;
                        file_desc.block_size = devic_desc.block_size;
                        file_desc.type = Protocol.FILE_TRANSFER_TYPE.TYPE_DOWMLOAD;
                        file_desc.protocol = devic_desc.protocol;
                        file_desc.Transport = devic_desc.Transport;

                        // The task is started and then added to file_task_list. The list size is
                        // what the while condition counts against task_max, and
                        // FileTask_Finish_CallBack looks tasks up there by fid.
                        FileTask file_task = new FileTask(file_desc, udp_connect, false, new FileTask.FileTask_Finish_CallBack(FileTask_Finish_CallBack), new FileTask.FileTask_Progress_CallBack(FileTask_Progress_CallBack));
                        file_task.File_Task_Start();
                        file_task_list.Add(file_task);
                    }
                    return 0;
                }
                info = String.Format("没有需要传输的任务了，get_idel_file_count(list)={0}", idel_file_count);
            }
            return -1;
        }

        /// <summary>
        /// 生成在文件信息列表中不存在的fid
        /// </summary>
        private byte[] getFid()
        {
            // Keeps drawing until no entry in either list holds the same fid. Files that already
            // ran still keep their last fid, so those values are avoided too.
            byte[] fid = Get_fid();
            while (search_file_fid_exist(fid))
            {
                fid = Get_fid();
            }
            return fid;
        }

        /// <summary>
        /// 销毁所有文件任务
        /// </summary>
        private void Destory_All_FileTask()
        {
            // Only asks each running task to stop. Entries leave file_task_list later, when each
            // task's finish callback removes it.
            for (int i = 0; i < file_task_list.Count; i++)
            {
                file_task_list[i].File_Task_Destroy();
            }
        }

        /// <summary>
        /// print_enable gates the verbose log lines. The unfinished counts are snapshots stored at
        /// the end of each finish callback.
        /// </summary>
        private bool print_enable = true;
        private UInt32 finish_CallBack_count = 0;
        private int unfinish_file_count1 = 0;
        private int unfinish_file_count2 = 0;

        /// <summary>
        /// 文件任务完成回调
        /// </summary>
        /// <param name="task_desc">完成的任务</param>
        /// <param name="result">任务执行结果</param>
        private void FileTask_Finish_CallBack(FileTask.FILE_TASK_DESC task_desc, Protocol.FILE_FLAG result)
        {
            // Called by a FileTask when it ends. It matches the task and its FILE_INFO by fid,
            // records success or failure, and then either starts more transfers, moves to stage 2,
            // begins the end exchange, or queues an abort. Any exception is shown in a message box
            // and is not rethrown.
            try
            {
                if (print_enable)
                    ManagerCenter.IO.LogWrite.Add_log_unusual(String.Format(task_desc.dest_ip + "文件完成回调函数result={0}，get_unfinish_file_count(file_info_list1)={1}，get_unfinish_file_count(file_info_list2)={2}", result.ToString(), get_unfinish_file_count(file_info_list1), get_unfinish_file_count(file_info_list2)));
                // A fid that no longer matches a running task ends the callback early, before it
                // is counted.
                FileTask file_task = search_file_task_list2(task_desc.fid);

                /* file task not found error*/
                if (file_task == null)
                {
                    Console.WriteLine("Unknow file task, fid:" + task_desc.fid);
                    ManagerCenter.IO.LogWrite.Add_log_unusual("FileTask_Finish_CallBack方法遇到Unknow file task, fid:" + task_desc.fid);
                    return;
                }
                //回调次数加一
                finish_CallBack_count++;
                //根据fid查找当前传输文件的文件结构体
                FILE_INFO file_info = search_file_info_list2(task_desc.fid, file_info_list1);
                if (file_info == null)
                {
                    file_info = search_file_info_list2(task_desc.fid, file_info_list2);
                }
                if (file_info == null)
                {
                    /* file info not found error*/
                    Console.WriteLine("Unknow file info, fid:" + ByteToString(task_desc.fid, 2) + "file_name:" + task_desc.file_name);
                    ManagerCenter.IO.LogWrite.Add_log_unusual("FileTask_Finish_CallBack方法遇到Unknow file info, fid:" + ByteToString(task_desc.fid,2) + "file_name:" + task_desc.file_name);

                    return;
                }

                /* transfer success*/
                if (result == Protocol.FILE_FLAG.FILE_FLAG_OK)
                {
                    // A repeat success for a finished file is logged, but the file is still marked
                    // finished and its task removed.
                    if (file_info.stat == FILE_TASK_STATE.STA_FINISHED)
                    {
                        ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip + "遇到错误，文件已完成" + file_info.ToString());

                    }
                    Console.WriteLine("file " + file_info.file_name + " transfer success, fid: " + ByteToString(file_info.fid, 2) + "try count: " + file_info.try_count);
                    file_info.stat = FILE_TASK_STATE.STA_FINISHED;
                    file_info.result = true;
                    file_task_list.Remove(file_task);
                    if (print_enable) ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip + "文件信息" + file_info.ToString());
                }
                /* transfer fail*/
                else
                {
                    ManagerCenter.IO.LogWrite.Add_log_unusual("FileTask_Finish_CallBack方法遇到FileTask任务返回的result == Protocol.FILE_FLAG.FILE_FLAG_ERRO，导致所有文件任务终止");
                    // With try_count 3, the first and second failures put the file back to idle
                    // for another attempt, and the third marks it finished with result false.
                    file_info.try_count++;
                    Console.WriteLine("file " + file_info.file_name + " transfer fail, fid: " + ByteToString(file_info.fid, 2) + "try count: " + file_info.try_count);
                    /* reach max retry count */
                    if (file_info.try_count >= devic_desc.try_count)
                    {
                        file_info.stat = FILE_TASK_STATE.STA_FINISHED;
                        file_info.result = false;
                        file_task_list.Remove(file_task);

                        task_result = Protocol.UPDATE_FLAG.UPDATE_FLAG_ERRO;
                        // Outside an abort, a file that used up its attempts queues a destroy
                        // request and returns. The MSG_UPDATE_DESTORY branch then stops the
                        // remaining tasks. During an abort the code falls through to the exit
                        // check below.
                        if (get_task_stat() != DEVICE_TASK_STATE.STA_UPDATE_EXIT)
                        {
                            Device_Task_Destroy();
                            return;
                        }
                        else ;
                    }
                    else
                    {
                        // Back to idle, so the toggle_file_transfer call further down can pick it
                        // up again under a new fid.
                        file_info.stat = FILE_TASK_STATE.STA_IDEL;
                        file_info.result = false;
                        file_task_list.Remove(file_task);
                    }
                }
                //如果状态为退出状态
                if (get_task_stat() == DEVICE_TASK_STATE.STA_UPDATE_EXIT)
                {
                    //当任务列表为0时，说明被调用的回调函数是最后一个任务完成回调函数
                    if (file_task_list.Count == 0)
                    {
                        //发送升级结束协议
                        set_task_stat(DEVICE_TASK_STATE.STA_WAIT_END_REPLY);
                        Send_Update_End_Ask();
                    }
                    else
                    {
                        ManagerCenter.IO.LogWrite.Add_log_unusual(String.Format(task_desc.dest_ip + "get_task_stat() == DEVICE_TASK_STATE.STA_UPDATE_EXIT file_task_list.Count={0}", file_task_list.Count));
                    }
                }
                else
                {
                    //如果设备是第一阶段升级
                    if (get_task_stat() == DEVICE_TASK_STATE.STA_UPDATING_STEP1)
                    {
                        //如果文件结构体未完成的文件个数为0，则置状态为第二阶段升级
                        if (get_unfinish_file_count(file_info_list1) == 0)
                        {
                            // The state becomes STEP2 before the call, so toggle_file_transfer
                            // fills slots from the second list using the agreed concurrency.
                            set_task_stat(DEVICE_TASK_STATE.STA_UPDATING_STEP2);

                            String info = null;
                            toggle_file_transfer(ref info);                          
                            if (print_enable) ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip + "第二部分升级状态时调用，执行toggle_file_transfer（）");
                            if (info != null)
                            {
                                ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip + info);
                                Console.WriteLine(task_desc.dest_ip + info);
                            }
                        }
                        //如果文件结构体未完成的文件个数不为0，则继续任务传输
                        else
                        {
                            String info = null;
                            // Loader files still remain, so the freed slot goes to the next idle
                            // loader file, or to this same file again after a retryable failure.
                            toggle_file_transfer(ref info);
                            if (print_enable) ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip + "第一部分升级状态时调用，执行toggle_file_transfer（）");

                            if (info != null)
                            {
                                ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip+ info);
                                Console.WriteLine(task_desc.dest_ip + info);
                            }
                        }
                    }
                    //如果设备是第二阶段升级
                    else if (get_task_stat() == DEVICE_TASK_STATE.STA_UPDATING_STEP2)
                    {
                        //如果文件结构体未完成的文件个数为0，则发送升级结束协议
                        if (get_unfinish_file_count(file_info_list2) == 0)
                        {
                            //发送升级结束协议
                            set_task_stat(DEVICE_TASK_STATE.STA_WAIT_END_REPLY);
                            Send_Update_End_Ask();
                        }
                        //如果文件结构体未完成的文件个数不为0，则继续任务传输
                        else
                        {
                            String info = null;
                            // Refills the slot freed by this task from the remaining idle stage 2
                            // files.
                            toggle_file_transfer(ref info);
                            if (print_enable) ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip + "第二部分升级完成状态时调用，执行toggle_file_transfer（）");
                            if (info != null)
                            {
                                ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip+ info);
                                Console.WriteLine(task_desc.dest_ip + info);
                            }
                        }
                    }
                }
                
                // Log only, written when neither list has an unfinished file.
                if ((get_unfinish_file_count(file_info_list1) == 0) && (get_unfinish_file_count(file_info_list2) == 0))
                {
                    if (print_enable) ManagerCenter.IO.LogWrite.Add_log_unusual(String.Format(task_desc.dest_ip + "所有文件传输已完成result={0},get_task_stat()={1}", result.ToString(), get_task_stat().ToString()));
                }
                // Log only. It fires when this file is transferring again at this point, which
                // happens when the refill above has just restarted it after a retryable failure.
                if (file_info.stat==FILE_TASK_STATE.STA_TRANSFERING)
                {
                    int index = get_unfinish_file_first_index(file_info_list2);
                    ManagerCenter.IO.LogWrite.Add_log_unusual(task_desc.dest_ip + "传输状态出错" + String.Format("file_info.stat={0},index={1}", file_info.stat, index) + file_info.ToString());
                }
                unfinish_file_count1 = get_unfinish_file_count(file_info_list1);
                unfinish_file_count2 = get_unfinish_file_count(file_info_list2);
                if (print_enable) ManagerCenter.IO.LogWrite.Add_log_unusual(String.Format(task_desc.dest_ip + "退出文件完成回调函数result={0}，get_unfinish_file_count(file_info_list1)={1}，get_unfinish_file_count(file_info_list2)={2}", result.ToString(), unfinish_file_count1, unfinish_file_count2));
            }
            catch(Exception e)
            {
                // Errors in the callback are shown to the user instead of being passed back to the
                // FileTask that called it.
                ManagerCenter.CYMessageBox.Show(e.ToString());
            }

        }

        /// <summary>
        /// 文件传输进度回调的参数
        /// </summary>
        public class ObjectFileTask_Progress
        {
            /// <summary>
            /// Holds both values so they travel through the single state object that
            /// ThreadPool.QueueUserWorkItem allows.
            /// </summary>
            public FileTask.FILE_TASK_DESC task_desc;
            public int progress;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It finds the file by fid (loader list first), stores its
        /// clamped progress and reports the recalculated total. An unknown fid is only printed.
        /// </summary>
        private void deal_FileTask_Progress_CallBack(Object obj)
        {
            ObjectFileTask_Progress objectFileTask_Progress = obj as ObjectFileTask_Progress;
            FileTask.FILE_TASK_DESC task_desc = objectFileTask_Progress.task_desc;

            int progress = objectFileTask_Progress.progress;

            /* FInd the fid in file info lists, device 1&2*/
            FILE_INFO file_info = search_file_info_list2(task_desc.fid, file_info_list1);
            if (file_info == null)
            {
                file_info = search_file_info_list2(task_desc.fid, file_info_list2);
            }


            if (file_info == null)
            {
                /* not found the file info*/
                Console.WriteLine("Unknow device info, fid: " + ByteToString(task_desc.fid, 2));
                return;
            }

            // Only the upper bound is clamped; a report of 120 is stored as 100.
            if (progress > 100)
            {
                progress = 100;
            }
            else;
            file_info.progress = progress;

            //给出设备升级总进度
            //进度计算不需要增加
            if (this.device_progress_callback != null)
            {
                // The callback gets the overall percentage across both lists, not this file's own
                // value.
                this.device_progress_callback(this.devic_desc, calculate_device_progress());
            }
            else ;
        }

        /// <summary>
        /// 文件传输进度回调函数
        /// </summary>
        /// <param name="task_desc">传输文件对应的文件任务描述</param>
        /// <param name="progress">当前文件传输进度</param>
        private void FileTask_Progress_CallBack(FileTask.FILE_TASK_DESC task_desc, int progress)
        {
            // Hands the report to the thread pool, so the FileTask does not wait for the list
            // update or the caller's progress handler.
            ThreadPool.QueueUserWorkItem(new WaitCallback(deal_FileTask_Progress_CallBack), new ObjectFileTask_Progress() { task_desc = task_desc, progress = progress });
        }
        /// <summary>
        /// 声明一个执行异步的委托函数
        /// </summary>
        private delegate void FileTask_Progress_CallBack_Delegate(FileTask.FILE_TASK_DESC task_desc, int progress);

        /// <summary>
        /// 回调函数中异步更新进度
        /// </summary>
        private void Update_FileTask_Progress_CallBack(FileTask.FILE_TASK_DESC task_desc, int progress)
        {
            // Starts Load_FileTask_Progress_CallBack asynchronously through the delegate's
            // BeginInvoke and returns without waiting for it.
            FileTask_Progress_CallBack_Delegate D1 = new FileTask_Progress_CallBack_Delegate(Load_FileTask_Progress_CallBack);
            D1.BeginInvoke(task_desc, progress, null, null);
        }

        /// <summary>
        /// 装载file_info_list...file_info_list1结构体进度
        /// </summary>
        private void Load_FileTask_Progress_CallBack(FileTask.FILE_TASK_DESC task_desc, int progress)
        {
            /* FInd the fid in file info lists, device 1&2*/
            FILE_INFO file_info = search_file_info_list2(task_desc.fid, file_info_list1);
            if (file_info == null)
            {
                file_info = search_file_info_list2(task_desc.fid, file_info_list2);
            }

            if (file_info == null)
            {
                /* not found the file info*/
                Console.WriteLine("Unknow device info, fid: " + ByteToString(task_desc.fid, 2));
                return;
            }
            else;

            // As in the thread-pool handler, values above 100 become 100 and lower values are
            // stored unchanged.
            if (progress > 100)
            {
                progress = 100;
            }
            else;
            file_info.progress = progress;

            //给出设备升级总进度
            //进度计算不需要增加
            if (this.device_progress_callback != null)
            {
                this.device_progress_callback(this.devic_desc, calculate_device_progress());
            }
            else ;
        }
        #endregion 文件传输相关

        #region 设备升级状态换算

        /// <summary>
        /// 计算设备进度
        /// </summary>
        private int calculate_device_progress()
        {
            //计算当前进度总值
            int total_progress = 0;
            // Sums every file's progress from both lists and divides by the file count. For
            // example, two loader files at 100 and 50 plus one other file at 0 give 150 * 100 /
            // 300 = 50.
            List<FILE_INFO> list = file_info_list1;
            for (int i = 0; i <= list.Count-1 ; i++)
            {
                total_progress += list[i].progress;
            }

            list = file_info_list2;
            for (int i = 0; i <= list.Count-1 ; i++)
            {
                total_progress += list[i].progress;
            }

            //该值处于0~(文件1数量+文件2数量)*100
            return (total_progress * 100) / ((file_info_list1.Count + file_info_list2.Count) * 100);
        }
        #endregion 设备升级状态转换

        #region 文件信息列表和文件任务列表常用操作
        /// <summary>
        /// 创建文件列表
        /// </summary>
        /// <param name="file_name_arg">文件名</param>
        /// <param name="list">文件结构体</param>
        private void creat_file_info_list(List<String> file_name_arg, List<FILE_INFO> list)
        {
            // Turns each full local path into a device file name relative to its base folder. A
            // file directly in the folder, such as "a.bin", becomes "0:a.bin". For "sub/b.bin" the
            // first '/' becomes ':', giving "sub:b.bin".
            for (int i = 0; i < file_name_arg.Count; i++)
            {
                FILE_INFO file_info = new FILE_INFO();
                file_info.local_file_name = file_name_arg[i];
                // Both base folders are stripped after backslashes become '/', so the same method
                // serves either list.
                string file_name0 = file_info.local_file_name.Replace(@"\", "/").Replace(file_path1.Replace(@"\", "/"), "");
                file_name0 = file_name0.Replace(file_path2.Replace(@"\", "/"), "");
                //将//形式转化为/分割形式
                file_name0 = file_name0.Replace(@"\", "/");
                if (file_name0.IndexOf('/') == -1)
                {
                    file_info.file_name = "0:" + file_name0;
                }
                else
                {
                    // Only the first '/' is replaced: "sub/dir/c.bin" becomes "sub:dir/c.bin".
                    file_info.file_name = new StringBuilder(file_name0).Replace("/", ":", file_name0.IndexOf('/'), 1).ToString();
                }

                //根据文件名获取文件长度
                FileInfo info = new FileInfo(file_info.local_file_name);
                // The length is read once, here. file_len and the frame count given to FileTask
                // come from this value.
                file_info.file_len = (UInt32)info.Length;
                file_info.progress = 0;
                list.Add(file_info);
            }
        }

        /// <summary>
        /// 获取所有文件名
        /// </summary>
        static public List<string> get_all_files(string dir)
        {
            // Collects full file paths from dir and all its subfolders, in the order
            // Directory.GetFileSystemEntries returns them. Subfolders with no files or folders are
            // skipped.
            List<string> list = new List<string>();
            foreach (string fileName in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(fileName))
                {
                    FileInfo info1 = new FileInfo(fileName);
                    // A file marked read-only gets its attributes set to Normal, which also clears
                    // any other attributes it had.
                    if (info1.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        info1.Attributes = FileAttributes.Normal;
                    string name = info1.FullName;
                    list.Add(name);
                }
                else
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(fileName);
                    if (dirInfo.GetFiles().Length > 0 || dirInfo.GetDirectories().Length > 0)
                    {
                        List<string> fileList = get_all_files(dirInfo.FullName);
                        list.AddRange(fileList);
                    }
                    else ;
                }
            }

            return list;
        }

        /// <summary>
        /// 打印文件结构体列表信息
        /// </summary>
        /// <param name="list">文件结构体列表</param>
        public void file_info_list_printf(List<FILE_INFO> list)
        {
            // Prints each entry's name, length, fid, state, result and failed-attempt count to the
            // console.
            for (int i = 0; i < list.Count; i++)
            {
                Console.WriteLine("file :" + i);
                Console.WriteLine("file_name:" + list[i].file_name);
                Console.WriteLine("file_len:" + list[i].file_len);
                Console.WriteLine("fid:" + ByteToString(list[i].fid, 2));
                Console.WriteLine("stat:" + list[i].stat.ToString());
                Console.WriteLine("result:" + list[i].result);
                Console.WriteLine("try_count:" + list[i].try_count);
            }
        }

        /// <summary>
        /// 从文件结构体列表获取成功传输的文件个数
        /// </summary>
        /// <param name="list">输入文件结构体列表</param>
        public int get_success_count_from_file_info_list(List<FILE_INFO> list)
        {

            // Counts entries whose result is true. Failed, idle and still-running files all count
            // as unsuccessful.
            int success_file_count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].result == true)
                {
                    success_file_count++;
                }
                else ;
            }
            return success_file_count;
        }

        /// <summary>
        /// 16进制字符串转化16进制数
        /// </summary>
        /// <param name="hexString"></param>
        public static byte[] strToToHexByte(string hexString)
        {
            // Spaces are removed first, and then each pair of characters is read as one hex byte.
            // For example, "0A 1B" becomes {0x0A, 0x1B}.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        /// <summary>
        /// 查找finish表
        /// </summary>
        public int search_file_info_list(byte[] fid, List<FILE_INFO> list)
        {
            // Compares only the first two bytes of each fid and returns the first matching index,
            // or -1. The fid argument must have at least two bytes.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].fid[0] == fid[0] && list[i].fid[1] == fid[1])
                {
                    //token字符串匹配
                    return i;
                }
                else ;
            }

            return -1;
        }

        /// <summary>
        /// 查找finish表
        /// </summary>
        public FILE_INFO search_file_info_list2(byte[] fid, List<FILE_INFO> list)
        {
            // Same match as search_file_info_list, but returns the entry itself or null. The
            // finish and progress handlers use it to find a file by fid.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].fid[0] == fid[0] && list[i].fid[1] == fid[1])
                {
                    //token字符串匹配
                    return list[i];
                }
                else ;
            }

            return null;
        }

        /// <summary>
        /// 查找finish表
        /// </summary>
        public int search_file_task_list(byte[] fid)
        {
            // Looks among running FileTasks by their descriptor's first two fid bytes and returns
            // the first index, or -1.
            for (int i = 0; i < file_task_list.Count; i++)
            {
                if (file_task_list[i].task_desc.fid[0] == fid[0] && file_task_list[i].task_desc.fid[1] == fid[1])
                {
                    //token字符串匹配
                    return i;
                }
                else ;
            }

            return -1;
        }

        /// <summary>
        /// 查找fid指示的文件在设备文件信息列表中是否存在
        /// </summary>
        public bool search_file_fid_exist(byte[] fid)
        {
            // getFid uses this to reject a new fid already held by any entry in either list.
            // Entries whose fid length differs are never counted as matches.
            List<FILE_INFO> list = file_info_list1;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].fid.Length == fid.Length)
                {
                    // Only a fid that matches in every byte counts as taken.
                    if (Equals(list[i].fid, fid, fid.Length))
                    {
                        return true;
                    }
                }
            }

            list = file_info_list2;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].fid.Length == fid.Length)
                {
                    if (Equals(list[i].fid, fid, fid.Length))
                    {
                        return true;
                    }
                }
            }

            return false;

        }
        /// <summary>
        /// 查找finish表
        /// </summary>
        public FileTask search_file_task_list2(byte[] fid)
        {
            // Returns the running FileTask with this fid, or null once its finish callback has
            // removed it from the list.
            for (int i = 0; i < file_task_list.Count; i++)
            {
                if (file_task_list[i].task_desc.fid[0] == fid[0] && file_task_list[i].task_desc.fid[1] == fid[1])
                {
                    //token字符串匹配
                    return file_task_list[i];
                }
                else ;
            }
            return null;
        }

        /// <summary>
        /// 检查文件是够属于该升级任务
        /// </summary>
        /// <param name="file_name"></param>
        public bool check_file(string file_name)
        {
            // Exact, case-sensitive comparison against the full paths collected by get_all_files,
            // checking the loader list first.
            for (int i = 0; i < file_info_list1.Count; i++)
            {
                if (file_info_list1[i].local_file_name == file_name)
                {
                    return true;
                }
                else ;
            }

            for (int i = 0; i < file_info_list2.Count; i++)
            {
                if (file_info_list2[i].local_file_name == file_name)
                {
                    return true;
                }
                else ;
            }
            return false;
        }
        /// <summary>
        /// 将byte数据转换为16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        public static string ToHexString(byte[] bytes) // 0xae00cf => "AE00CF"
        {
            // A null array gives an empty string. Unlike ByteToString, no spaces are placed
            // between bytes.
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// Compares only the first len bytes, so both arrays must have at least len bytes. Callers
        /// check the lengths before calling.
        /// </summary>
        internal static bool Equals(byte[] b1, byte[] b2, int len)
        {
            for (int i = 0; i < len; i++)
                if (b1[i] != b2[i])
                    return false;

            return true;
        }

        /// <summary>
        /// 获取未传的文件个数
        /// </summary>
        private int get_unfinish_file_count(List<FILE_INFO> list)
        {
            // Counts entries not yet finished, so idle and transferring files both count. For
            // example, [FINISHED, IDEL, TRANSFERING] gives 2.
            int unfinish_file_count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].stat != FILE_TASK_STATE.STA_FINISHED)
                {
                    unfinish_file_count++;
                }
                else ;
            }
            return unfinish_file_count;
        }

        /// <summary>
        /// 获取第一个未传的文件索引
        /// </summary>
        /// <param name="list"></param>
        private int get_unfinish_file_first_index(List<FILE_INFO> list)
        {
            // Returns the first unfinished index, but also returns 0 when every file is finished
            // or the list is empty, so 0 alone does not mean the first file is pending.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].stat != FILE_TASK_STATE.STA_FINISHED)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// 获取
        /// </summary>
        private FILE_INFO get_next_file(List<FILE_INFO> list)
        {
            // Returns the first idle entry in list order, or null when none is idle. Transferring
            // and finished files are skipped.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].stat == FILE_TASK_STATE.STA_IDEL)
                {
                    return list[i];
                }
                else;

            }
            return null;
        }

        /// <summary>
        /// 获取
        /// </summary>
        private int get_idel_file_count(List<FILE_INFO> list)
        {
            // Counts idle entries only. toggle_file_transfer uses the count to decide whether any
            // transfer can start.
            int idel_file_count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].stat == FILE_TASK_STATE.STA_IDEL)
                {
                    idel_file_count++;
                }
                else;

            }
            return idel_file_count;
        }

        #endregion 文件信息列表和文件任务列表常用操作

        /// <summary>
        /// Builds a random 2-byte fid from the second group of a new GUID's text, which is four hex
        /// digits. For example, "1a2b" parses to 0x1A2B, and BitConverter.GetBytes gives {0x2B,
        /// 0x1A} on a little-endian machine.
        /// </summary>
        public byte[] Get_fid()
        {
            byte[] b = new byte[2];

            //用guid创建生成guid码
            String[] str = Guid.NewGuid().ToString().Split(new char[] { '-' });

            UInt16 fid = UInt16.Parse(str[1], System.Globalization.NumberStyles.AllowHexSpecifier);


            b = BitConverter.GetBytes(fid);

            return b;
        }

        /// <summary>
        /// Finds the first line of the reply that contains the key anywhere and returns the text
        /// between its first and second '='. For example, "PACKSIZE=512" gives "512". It returns ""
        /// when the key is absent or the line has no '='.
        /// </summary>
        private String Get_SDP_value(String src_str, String search_str)
        {
            bool flag = src_str.Contains(search_str);
            if (flag)
            {
                String[] s1 = src_str.Split('\n');
                for (int i = 0; i < s1.Length; i++)
                {
                    if (s1[i].Contains(search_str))
                    {
                        System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("=");
                        String[] s2 = r.Split(s1[i]);
                        return s2.Length > 1 ? s2[1] : "";
                    }
                    else ;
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
