/*
 * Runs one file transfer to a remote device as a state machine driven by a private message queue.
 * File_Task_Start sends an optional protocol request and then a file-start request over the shared
 * Udp_Connect. Replies, timer expiries, resend-exhaustion callbacks and external destroy requests
 * are all posted through send_msg and handled one at a time on a single thread-pool loop. After a
 * successful start reply the file goes out either in blocks the device asks for over UDP or as one
 * TCP stream. The task ends after a file-end exchange, a timeout or a destroy: it reports through
 * the finish callback and then tears itself down.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using static VS802_Update.Fs_agency;
using ManagerCenter.IO;
using System.Net.Sockets;
using System.Net;
using System.Text.RegularExpressions;
using VS802_Update.Cls;
using System.Threading.Tasks;
using System.IO;

namespace VS802_Update
{
    using static Protocol;

    /// <summary>
    /// Code runs on several threads: the caller's thread for start and destroy, a timer thread for
    /// timeouts, the queue thread for every message, and two extra tasks during a TCP transfer.
    /// Most state changes happen on the queue thread.
    /// </summary>
    public class FileTask
    {
        /// <summary>
        /// Invoked only from File_Task_Msg_deal on the queue thread, and each call is followed by
        /// destroy, which nulls the stored delegate, so each instance reports at most once.
        /// </summary>
        public delegate void FileTask_Finish_CallBack(FILE_TASK_DESC task_desc, FILE_FLAG result);

        /// <summary>
        /// Receives a percentage from 0 to 100. It is called on the queue thread for UDP transfers
        /// and on the send task for TCP transfers.
        /// </summary>
        public delegate void FileTask_Progress_CallBack(FILE_TASK_DESC task_desc, int progress);

        /// <summary>
        /// Static, so the count covers file-end requests from every FileTask instance in the
        /// process; it is read only by the log line in the MSG_FILE_END_ASK branch.
        /// </summary>
        private static uint msg_file_end_ask_num;

        public FILE_TASK_DESC task_desc;
        /// <summary>
        /// Defaults in milliseconds and bytes, copied into the descriptor by file_task_desc_preinit
        /// during construction; changing them afterwards does not affect a running task.
        /// </summary>
        public uint TIMEOUT_MAX = 8000;
        public uint RESEND_DELAY = 500;
        public uint BLOCK_SIZE = 1024;

        private Udp_Connect udp_connect;

        /// <summary>
        /// Set only by destroy; the queue loop checks it before each message and exits once it is
        /// true.
        /// </summary>
        private bool update_finish = false;
        /// <summary>
        /// Starts as FILE_FLAG_OK and is only ever set to FILE_FLAG_ERRO. The end request, the end
        /// reply and the finish callback all report its current value.
        /// </summary>
        private FILE_FLAG task_result;

        private FILE_TASK_STATE task_state;

        private System.Timers.Timer aTimer;
        private AutoResetEvent autoreset;

        private bool start_flag = false;

        /// <summary>
        /// Total bytes handed out so far, capped at file_len in the UDP path; it feeds
        /// calculate_file_progress and decides whether tcpfiletask reports success.
        /// </summary>
        private uint transfer_len = 0;

        /// <summary>
        /// Bytes served since the last UDP progress report; reset to zero each time the progress
        /// callback fires.
        /// </summary>
        private uint transfer_len_tmp = 0;

        /// <summary>
        /// FIFO of pending messages. Other threads only append under mutex_File_task_Queue, and
        /// only the queue thread removes, always at index 0.
        /// </summary>
        private List<FILE_TASK_MSG> File_task_Queue;

        private FileTask_Finish_CallBack file_task_finish_deal;

        private FileTask_Progress_CallBack file_task_progress_deal;

        /// <summary>
        /// When true, File_Task_Start negotiates parameters with a protocol request before the
        /// file-start request.
        /// </summary>
        private bool protocol_flag = false;

        /// <summary>
        /// Normal path: STA_NORMOAL_STANDBY, then optionally STA_WAIT_PROTOCOL_REPLY, then
        /// STA_WAIT_START_REPLY, STA_TRANSFERING and STA_WAIT_END_REPLY, and back to standby once
        /// destroyed. Every message handler first checks the current state, so a message that
        /// arrives late or twice in the wrong state is dropped.
        /// </summary>
        public enum FILE_TASK_STATE
        {
            STA_NORMOAL_STANDBY,
            STA_WAIT_START_REPLY,
            STA_TRANSFERING,
            STA_WAIT_END_REPLY,
            STA_WAIT_PROTOCOL_REPLY
        }

        #region

        //	任务消息发送
        public enum FILE_TASK_MSG_VAL
        {
            MSG_FILE_START_ASK,     /*文件开始请求*/
            MSG_FILE_START_REPLY,   /*文件开始应答*/
            MSG_FILE_START_TIMEOUT, /*文件开始超时*/

            MSG_FILE_END_ASK,       /*文件结束请求*/
            MSG_FILE_END_REPLY,     /*文件结束应答*/
            MSG_FILE_END_TIMEOUT,   /*文件结束超时*/

            MSG_FILE_DATA_ASK,      /*资源数据请求*/
            MSG_FILE_DATA_REPLY,    /*资源数据应答*/
            MSG_FILE_DATA_TIMEOUT,  /*资源数据超时*/

            MSG_FILE_TASK_DESTORY,      /*文件传输任务销毁*/

            MSG_PROTOCOL_ASK,          /* 协议包请求*/
            MSG_PROTOCOL_REPLY,        /* 协议包应答*/
            MSG_PROTOCOL_TIMEOUT,   /* 协议包请求超时*/
        }

        /// <summary>
        /// argc carries the raw received payload. File_Task_Msg_deal indexes it at fixed byte
        /// offsets only after has_payload confirms the length.
        /// </summary>
        public class FILE_TASK_MSG
        {
            public FILE_TASK_MSG_VAL msg; /*消息类型*/
            public byte[] argc; /*消息数据*/
            public string dest_ip;
            public string dest_port;
        }

        public class FILE_TASK_DESC
        {
            /// <summary>
            /// Writes one "name=value\r\n" line for each public field, in the order reflection
            /// returns them. This is used for the upgrade log before the start request.
            /// </summary>
            public override string ToString()
            {
                string s = string.Empty;
                Type obj_type = this.GetType();
                FieldInfo[] fs = obj_type.GetFields();

                foreach (FieldInfo field in fs)
                {
                    if (field.FieldType == typeof(string))
                    {
                        s += string.Format("{0}={1}\r\n", field.Name, field.GetValue(this));
                    }
                    else if(field.FieldType==typeof(byte[]) && field.GetValue(this) != null)
                    {
                        byte[] _byte = (byte[])(field.GetValue(this));
                        s += string.Format("{0}={1}\r\n", field.Name, Common.ByteToString(_byte,_byte.Length));
                    }
                    else
                    {
                        // Null byte arrays also end up here, where string.Format prints the null
                        // value as an empty string.
                        s += string.Format("{0}={1}\r\n", field.Name, field.GetValue(this));
                    }
                }
                return s;
            }
            public byte[] cid = new byte[4]; /*设备cid,前层ID*/

            public string dest_ip; /*目标IP*/
            public ushort dest_port; /*目标端口*/
            public ushort dest_data_port; /*传输端口,目标侧*/

            public ushort local_port; /*TCP或UDP本地端口*/

            public string local_file_name; /*文件全路径名*/

            public string file_name; /*资源名*/

            public uint file_len; /*文件长度   */
            /// <summary>
            /// Used only to scale the UDP progress-report interval, not to bound offsets.
            /// </summary>
            public uint file_framelen; // 文件总包数

            public FILE_TRANSFER_TYPE type; /*文件类型*/

            public byte[] fid = new byte[2];/*传输，客户生成、唯一ID*/
            /// <summary>
            /// Maximum bytes per UDP data reply. The protocol reply can only lower it.
            /// </summary>
            public uint block_size; /*发送的文件数据块大小，单位：字节*/
            public FILE_CHECK_TYPE check_type;
            public byte[] check_code = new byte[4]; /*校验值*/

            /// <summary>
            /// Timer interval in milliseconds for the data timeout. The protocol reply can only
            /// raise it.
            /// </summary>
            public uint time_out;
            public uint resend_delay;
            public string protocol = "V0.0";
            public string Transport = "UDP";
        }

        #endregion

        /// <summary>
        /// Guards File_task_Queue and the autoreset handle, so send_msg and destroy cannot touch
        /// the event while the other is disposing or setting it.
        /// </summary>
        private Mutex mutex_File_task_Queue = new Mutex();
        private bool isdestroyed = false;
        /// <summary>
        /// Shared by tcpfiletask, the send task and the receive task; the send task closes it to
        /// break the receive task out of a blocking Receive.
        /// </summary>
        private Socket clientSocket;
        private bool print_enable = false;
        /// <summary>
        /// Takes ownership of task_desc and fills its defaults in place, so the caller's descriptor
        /// object is changed too. The queue thread starts immediately, but nothing is sent until
        /// File_Task_Start.
        /// </summary>
        public FileTask(FILE_TASK_DESC task_desc,
            Udp_Connect udp_con, bool protocol_flag,
            FileTask_Finish_CallBack func,
            FileTask_Progress_CallBack func2)
        {
            //初始化资源
            this.task_desc = task_desc;
            this.udp_connect = udp_con;
            this.file_task_finish_deal = func;
            this.file_task_progress_deal = func2;
            this.protocol_flag = protocol_flag;

            // Must come before aTimer.Interval is set: a zero time_out would become the timer
            // interval, and System.Timers.Timer rejects an interval that is not positive.
            file_task_desc_preinit(task_desc);

            File_task_Queue = new List<FILE_TASK_MSG>();

            this.autoreset = new AutoResetEvent(false);

            //初始化定时器
            aTimer = new System.Timers.Timer();
            // The timer is created stopped. It only starts once a UDP transfer has been accepted,
            // in the MSG_FILE_START_REPLY branch.
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(Time_out_Deal);
            aTimer.Interval = task_desc.time_out;
            aTimer.Stop();

            task_result = FILE_FLAG.FILE_FLAG_OK;

            //启动普通状态
            set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);

            //后台运行消息队列
            ThreadPool.QueueUserWorkItem(new WaitCallback(file_queue_deal), null);
        }

        /// <summary>
        /// Tears the task down at once, with no finish callback and no file-end request;
        /// File_Task_Destroy is the queued alternative that follows the protocol.
        /// </summary>
        public void Stop()
        {
            if (!this.isdestroyed)
            {
                destroy();
            }
        }

        /// <summary>
        /// Idempotent through isdestroyed. The timer is unhooked and disposed first, so no timeout
        /// can be posted afterwards. The event is then set under the mutex to wake a queue thread
        /// blocked in WaitOne, and it is nulled so send_msg stops signalling it. The callbacks are
        /// cleared last, which is why every caller invokes the finish callback before calling
        /// destroy.
        /// </summary>
        private void destroy()
        {
            try
            {
                if (!this.isdestroyed)
                {
                    this.isdestroyed = true;
                    this.update_finish = true;
                    aTimer.Elapsed -= new System.Timers.ElapsedEventHandler(Time_out_Deal);
                    aTimer.Close();
                    aTimer.Dispose();
                    // Holding the mutex here pairs with send_msg, which checks autoreset for null
                    // under the same mutex before calling Set.
                    mutex_File_task_Queue.WaitOne();
                    if (this.autoreset != null)
                    {
                        this.autoreset.Set();

                        this.autoreset.Dispose();
                        this.autoreset = null;
                    }
                    mutex_File_task_Queue.ReleaseMutex();
                    // Clearing these delegates is what limits the finish callback to one call and
                    // stops late progress reports from the TCP send task.
                    this.file_task_finish_deal = null;
                    this.file_task_progress_deal = null;
                }
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual("VS802_Update.FileTask.destroy()异常" + ex.Message + ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Only zero fields get defaults; for example, a block_size of 0 becomes 1024 while 512
        /// stays 512. check_type is always forced to TYPE_NONE whatever the caller set.
        /// </summary>
        public void file_task_desc_preinit(FILE_TASK_DESC desc)
        {
            if (desc.block_size == 0)
            {
                desc.block_size = BLOCK_SIZE;
            }

            if (desc.resend_delay == 0)
            {
                desc.resend_delay = RESEND_DELAY;
            }

            if (desc.time_out == 0)
            {
                desc.time_out = TIMEOUT_MAX;
            }

            desc.check_type = FILE_CHECK_TYPE.TYPE_NONE;
        }

        /// <summary>
        /// Formats each of the first len bytes as two uppercase hex digits plus a space, so {0x0A,
        /// 0xFF} gives "0A FF ". len must not exceed the array length.
        /// </summary>
        public string ByteToString(byte[] InBytes, int len)
        {
            string StringOut = "";

            for (int inx = 0; inx < len; inx++)
            {
                StringOut = StringOut + String.Format("{0:X2} ", InBytes[inx]);
            }
            return StringOut;
        }

        /// <summary>
        /// True when argc is non-null and holds at least len bytes, so index len - 1 can be read;
        /// for example, has_payload(argc, 29) makes argc[28] readable.
        /// </summary>
        private static bool has_payload(byte[] argc, int len)
        {
            return argc != null && argc.Length >= len;
        }

        /// <summary>
        /// Builds the key under which a resending UDP packet is registered, for example
        /// "FileStartAsk" + cid hex + fid hex + dest_ip. remove_pack must be given the same string
        /// later, so the cid, fid and dest_ip used here must not change between sending a request
        /// and receiving its reply.
        /// </summary>
        private string Build_Pack_Magic(string cmd_str)
        {
            string magic = cmd_str;

            magic += ByteToString(task_desc.cid, 4);
            magic += ByteToString(task_desc.fid, 2);
            magic += task_desc.dest_ip;

            return magic;
        }

        #region 延时发送请求/应答处理

        /// <summary>
        /// Callback from Udp_Connect for the protocol request. Only a call with 4 posts
        /// MSG_PROTOCOL_TIMEOUT; values 1 to 3 and any others are ignored.
        /// </summary>
        private void File_Protocol_Ask_Delegate(int sendtime)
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
                    {
                        //延时超时
                        FILE_TASK_MSG msg = new FILE_TASK_MSG();

                        msg.msg = FILE_TASK_MSG_VAL.MSG_PROTOCOL_TIMEOUT;

                        send_msg(msg);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the protocol callback: a call with 4 posts MSG_FILE_START_TIMEOUT to the
        /// queue.
        /// </summary>
        private void File_Start_Ask_Delegate(int sendtime)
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
                    {
                        //延时超时
                        FILE_TASK_MSG msg = new FILE_TASK_MSG();

                        msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_START_TIMEOUT;

                        send_msg(msg);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A call with 4 posts MSG_FILE_END_TIMEOUT, which the queue acts on only while the task
        /// waits for the end reply.
        /// </summary>
        private void File_End_Ask_Delegate(int sendtime)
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
                    {
                        //延时超时
                        FILE_TASK_MSG msg = new FILE_TASK_MSG();

                        msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_END_TIMEOUT;

                        send_msg(msg);
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region 发送请求应答

        /// <summary>
        /// Registered under the "ProtocolAsk" key, which the reply, the end-request branch and the
        /// destroy branch all remove.
        /// </summary>
        private void Send_File_Protocol_Ask(string sdp_info)
        {
            SEND_BUFF s_buf = Creat_UpdateProtocolAsk_Pack(task_desc.cid, sdp_info, task_desc.protocol);

            //启动任务

            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port,
                s_buf.buff, (int)s_buf.len, 4, 10, (int)task_desc.resend_delay, File_Protocol_Ask_Delegate,
                Build_Pack_Magic("ProtocolAsk"));
        }

        /// <summary>
        /// Sends the file-start request to dest_port. Its reply, handled in MSG_FILE_START_REPLY,
        /// supplies the separate data port.
        /// </summary>
        private void Send_File_Start_Ask()
        {
            LogWrite.Add_log_upgrade($"发送0401指令时task_desc信息:{task_desc.ToString()}");
            SEND_BUFF s_buf = Creat_FileStartAsk_Pack(task_desc.cid, task_desc.fid, task_desc.type, task_desc.local_port, task_desc.file_len,
                task_desc.file_name, task_desc.protocol);

            //启动任务

            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port,
                s_buf.buff, (int)s_buf.len, 4, 10, (int)task_desc.resend_delay, File_Start_Ask_Delegate,
                Build_Pack_Magic("FileStartAsk"));
        }

        private void Send_File_End_Ask()
        {
            // Carries the current task_result. Every caller in this class sets it to
            // FILE_FLAG_ERRO first, so this request always reports a failure.
            SEND_BUFF s_buf = Creat_FileEndAsk_Pack(task_desc.cid, task_desc.fid, task_result, task_desc.check_type, task_desc.check_code);

            //启动任务

            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port,
                s_buf.buff, (int)s_buf.len, 4, 10, (int)task_desc.resend_delay, File_End_Ask_Delegate,
                Build_Pack_Magic("FileEndAsk"));
        }

        /// <summary>
        /// Sent only once, with no resend delegate or magic key, because it answers the device's
        /// own end request.
        /// </summary>
        private void Send_File_End_Reply(string info)
        {
            SEND_BUFF s_buf = Creat_FileEndReply_Pack(task_desc.cid, task_desc.fid,
                task_result, task_desc.check_type, task_desc.check_code, info, task_desc.protocol);
            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port, s_buf.buff, (int)s_buf.len);
        }

        private void Send_File_Data_Reply(FILE_FLAG flag, uint file_offset, byte[] data, uint len)
        {
            SEND_BUFF s_buf = Creat_FileDataReply_Pack(task_desc.cid, task_desc.fid,
                flag, file_offset, len, data, task_desc.protocol);
            // Data replies go to dest_data_port, the port taken from the start reply, not to the
            // control port dest_port.
            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_data_port, s_buf.buff, (int)s_buf.len);

        }

        #endregion

        /// <summary>
        /// Calling it a second time does nothing. The state is set before the send, so a reply that
        /// arrives quickly already finds the matching waiting state.
        /// </summary>
        public void File_Task_Start()
        {
            if (!this.start_flag)
            {
                this.start_flag = true;
                if (protocol_flag) /*协议包处理*/
                {
                    set_task_stat(FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY);
                    Send_File_Protocol_Ask(build_sdp_info());
                }
                else
                {
                    set_task_stat(FILE_TASK_STATE.STA_WAIT_START_REPLY);
                    Send_File_Start_Ask();
                }
            }
        }

        /// <summary>
        /// Produces newline-separated Key=Value lines ending in a NUL character. The keys
        /// Pack_Size, Time_Out and Resend_Delay are the ones MSG_PROTOCOL_REPLY later reads back
        /// from the device's answer.
        /// </summary>
        private string build_sdp_info()
        {
            string s = "";

            //临时认为udp
            s += "Mode=UDP\n";
            s += "Protocol=Custom\n";
            s += "Pack_Size=" + task_desc.block_size.ToString() + "\n";
            s += "Time_Out=" + task_desc.time_out.ToString() + "\n";
            s += "Resend_Delay=" + task_desc.resend_delay.ToString() + "\n";
            s += "Concurrency=10\n";
            s += "\0";

            return s;
        }

        /// <summary>
        /// Console dump of the negotiated parameters, called after a protocol reply has been
        /// applied.
        /// </summary>
        public void file_task_desc_printf(FILE_TASK_DESC desc)
        {
            Console.WriteLine("FILE_TASK_DESC:");
            Console.WriteLine("cid: " + ByteToString(desc.cid, 4));
            Console.WriteLine("dest_ip: " + desc.dest_ip);
            Console.WriteLine("dest_port: " + desc.dest_port.ToString());
            Console.WriteLine("dest_data_port: " + desc.dest_data_port.ToString());
            Console.WriteLine("local_port: " + desc.local_port.ToString());
            Console.WriteLine("block_size: " + desc.block_size.ToString());
            Console.WriteLine("time_out: " + desc.time_out.ToString());
            Console.WriteLine("resend_delay: " + desc.resend_delay.ToString());
            Console.WriteLine("check_type: " + desc.check_type.ToString());
        }

        #region 超时相关操作

        /// <summary>
        /// Uses the interval set in the constructor. A time_out raised by the protocol reply only
        /// takes effect at the first Reset_timer.
        /// </summary>
        public void Start_timer()
        {
            aTimer.Start();
        }

        public void Stop_timer()
        {
            aTimer.Stop();
        }

        /// <summary>
        /// Called on every UDP data request, so the data timeout measures the gap between requests
        /// rather than the whole transfer.
        /// </summary>
        public void Reset_timer()
        {
            aTimer.Stop();

            aTimer.Interval = task_desc.time_out;
            aTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread. Stopping first keeps the auto-repeating timer from firing again,
        /// and posting a message instead of acting here keeps all state changes on the queue
        /// thread.
        /// </summary>
        private void Time_out_Deal(Object source, System.Timers.ElapsedEventArgs e)
        {//定时器处理时间

            aTimer.Stop();
            //超时对考虑存送队列
            FILE_TASK_MSG msg = new FILE_TASK_MSG();

            msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_DATA_TIMEOUT;

            send_msg(msg);

        }

        #endregion

        #region 消息队列处理

        //外部任务销毁
        public void File_Task_Destroy()
        {
            // Unlike Stop, this goes through the queue, and the MSG_FILE_TASK_DESTORY branch
            // decides per state whether to send a file-end request first.
            FILE_TASK_MSG msg = new FILE_TASK_MSG();

            msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_TASK_DESTORY;

            send_msg(msg);
        }

        /// <summary>
        /// A plain field write with no locking. It is called from the caller's thread in
        /// File_Task_Start and otherwise from the queue thread.
        /// </summary>
        public void set_task_stat(FILE_TASK_STATE stat)
        {
            this.task_state = stat;
        }

        public FILE_TASK_STATE get_task_stat()
        {
            return this.task_state;
        }

        /// <summary>
        /// Safe to call from any thread. After destroy the message is still appended, but the queue
        /// loop has exited, so it is never handled.
        /// </summary>
        public void send_msg(FILE_TASK_MSG msg)
        {
            mutex_File_task_Queue.WaitOne();
            File_task_Queue.Add(msg);

            if (autoreset != null)
            {
                autoreset.Set();
            }

            mutex_File_task_Queue.ReleaseMutex();
        }

        /// <summary>
        /// Blocks on the event only when the queue is empty, then drains messages in arrival order.
        /// Each message is handled outside the mutex, so a handler can itself call send_msg without
        /// blocking on the lock held here.
        /// </summary>
        private void file_queue_deal(object o)
        {
            while (true)
            {
                if (this.update_finish == true)
                {
                    return;
                }

                if (this.File_task_Queue.Count == 0)
                {
                    autoreset.WaitOne();
                }

                while (this.File_task_Queue.Count > 0)
                {
                    if (this.update_finish == true)
                    {
                        break;
                    }
                    // Reading index 0 without the lock is consistent because only this thread
                    // removes items; other threads can only append behind it.
                    if (this.File_task_Queue[0] != null)
                    {
                        File_Task_Msg_deal(File_task_Queue[0]);
                    }
                    else
                    {
                    }

                    // The handled item is removed only after its handler returns. A destroy inside
                    // the handler sets update_finish, so the inner loop breaks on its next check
                    // and the outer loop returns.
                    mutex_File_task_Queue.WaitOne();
                    File_task_Queue.RemoveAt(0);
                    mutex_File_task_Queue.ReleaseMutex();
                }
            }
        }

        #endregion

        //计算百分比,下载完成的比例
        private int calculate_file_progress()
        {
            // The 100ul constant widens the product to 64 bits, so large files do not overflow;
            // for example, 3,000,000,000 bytes times 100 would exceed uint. 512 of 2048 bytes
            // gives 25. file_len must be nonzero.
            return (int)(transfer_len * 100ul / task_desc.file_len);
        }

        /// <summary>
        /// Finds the first line that contains search_str anywhere in it and returns the text
        /// between its first and second '='; for example, "Time_Out=9000" gives "9000". It returns
        /// "" when no line matches or the line has no '='.
        /// </summary>
        private string Get_SDP_value(string src_str, string search_str)
        {
            bool contain_flag = src_str.Contains(search_str);
            if (contain_flag == true)
            {
                // The input comes from ASCII-decoding the reply, so any characters after the value
                // on the same line, such as a trailing '\r', stay in the returned string.
                string[] lineargs = src_str.Split('\n');
                for (int i = 0; i < lineargs.Length; i++)
                {
                    if (lineargs[i].Contains(search_str))
                    {
                        Regex regex = new Regex("=");

                        string[] findargs = regex.Split(lineargs[i]);

                        if (findargs.Length < 2)
                        {
                            return "";
                        }

                        return findargs[1];
                    }
                }
                return "";
            }
            else
            {
                return "";
            }
        }

        //处理文件任务请求
        private void File_Task_Msg_deal(FILE_TASK_MSG revmsg)
        {
            // Each case first checks the state. Replies are matched to their request by removing
            // the resending packet registered under the same magic key.
            switch (revmsg.msg)
            {
                case FILE_TASK_MSG_VAL.MSG_PROTOCOL_REPLY:
                    
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY)
                    {
                        // Removing the "ProtocolAsk" packet first stops further resends and
                        // therefore the later callback that would post MSG_PROTOCOL_TIMEOUT.
                        udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("ProtocolAsk"));

                        string sdp_info = System.Text.Encoding.ASCII.GetString(revmsg.argc);

                        //Protocol协议解析

                        //更新参数

                        string time_out_data = Get_SDP_value(sdp_info, "Time_Out");

                        if (time_out_data != "")
                        {
                            // Negotiation keeps the more conservative values: the timeout and
                            // resend delay only grow, and the block size only shrinks. For
                            // example, a local time_out of 8000 and a device value of 10000 give
                            // 10000. A non-numeric value makes Convert.ToUInt32 throw.
                            if (this.task_desc.time_out < Convert.ToUInt32(time_out_data))
                            {
                                this.task_desc.time_out = Convert.ToUInt32(time_out_data);
                            }
                        }

                        string resend_delay_data = Get_SDP_value(sdp_info, "Resend_Delay");

                        if (resend_delay_data != "")
                        {
                            if (this.task_desc.resend_delay < Convert.ToUInt32(resend_delay_data))
                            {
                                this.task_desc.resend_delay = Convert.ToUInt32(resend_delay_data);
                            }
                        }

                        string block_size_data = Get_SDP_value(sdp_info, "Pack_Size");

                        if (block_size_data != "")
                        {
                            // A block size of 1024 and a device Pack_Size of 512 give 512, while a
                            // device value of 2048 leaves 1024.
                            if (this.task_desc.block_size > Convert.ToUInt32(block_size_data))
                            {
                                this.task_desc.block_size = Convert.ToUInt32(block_size_data);
                            }
                        }

                        file_task_desc_printf(task_desc);

                        set_task_stat(FILE_TASK_STATE.STA_WAIT_START_REPLY);
                        Send_File_Start_Ask();

                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_PROTOCOL_TIMEOUT:

                    // The protocol stage ends the task directly, without a file-end request,
                    // because no file-start exchange has happened yet.
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY)
                    {
                        this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                        if (this.file_task_finish_deal != null)
                        {
                            this.file_task_finish_deal(task_desc, task_result);
                        }
                        destroy();
                        set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_START_REPLY:
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_START_REPLY)
                    {
                        udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileStartAsk"));

                        // Byte 28 is the success flag. The data port sits at bytes 26 (low) and 27
                        // (high); for example, 0x90 and 0x1F give port 0x1F90, which is 8080.
                        if (has_payload(revmsg.argc, 29) && revmsg.argc[28] == 1) /*操作成功*/
                        {
                            //改变状态
                            ushort data_port=(ushort)((revmsg.argc[27]<<8) | revmsg.argc[26]) ;

                            task_desc.dest_data_port = data_port;

                            if(task_desc.Transport.Equals("TCP"))
                            {
                                LogWrite.Add_log_upgrade($"TCP开始传输文件,端口号:{data_port}");
                                // Waiting on Result blocks the queue thread for the whole TCP
                                // transfer, so any messages posted meanwhile are handled only
                                // after it returns.
                                Task<bool> t1 = new Task<bool>(tcpfiletask, task_desc);
                                t1.Start();
                                bool _flag = t1.Result;
                                if (_flag)
                                {
                                    LogWrite.Add_log_upgrade($"TCP传输文件正常结束");
                                }
                                else
                                {
                                    LogWrite.Add_log_upgrade($"TCP传输文件失败");
                                    FILE_TASK_MSG msg = new FILE_TASK_MSG();

                                    msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_DATA_TIMEOUT;
                                    this.send_msg(msg);
                                }
                            }
                            else
                            {
                                // UDP transfers are driven by the device's MSG_FILE_DATA_ASK
                                // requests, and the timer catches a device that stops asking.
                                Start_timer();
                            }

                            // The state changes only after a TCP transfer returns. A failure
                            // timeout posted above is handled after this line, so it finds
                            // STA_TRANSFERING and leads to the file-end request.
                            set_task_stat(FILE_TASK_STATE.STA_TRANSFERING);
                        }
                        else
                        {
                            // A short payload or a flag other than 1 ends the task at once,
                            // without a file-end request.
                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;

                            if (this.file_task_finish_deal != null)
                            {
                                this.file_task_finish_deal(task_desc, task_result);
                            }
                            destroy();
                            set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                            //出错
                        }
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_START_TIMEOUT:

                    // Unlike a protocol timeout, a start timeout still sends a file-end request,
                    // and the task finishes only on the end reply or the end timeout.
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_START_REPLY)
                    {
                        this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                        set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                        Send_File_End_Ask();

                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_DATA_ASK:

                    // Bytes 10 to 13 hold the requested file offset, read by BitConverter in the
                    // machine's byte order.
                    if (get_task_stat() == FILE_TASK_STATE.STA_TRANSFERING && has_payload(revmsg.argc, 14))
                    {
                        Reset_timer();

                        uint file_offset = BitConverter.ToUInt32(revmsg.argc, 10);
                        // When file_offset exceeds file_len this unsigned subtraction wraps
                        // around, but that case takes the error branch below and never uses
                        // value_len.
                        uint value_len = task_desc.file_len - file_offset;

                        if (file_offset > task_desc.file_len)
                        {
                            //回复错误帧数据
                            Send_File_Data_Reply(FILE_FLAG.FILE_FLAG_ERRO, file_offset, null, 0);
                        }
                        else
                        {
                            //获取数据回复
                            if (value_len > task_desc.block_size)
                            {
                                // Each reply is at most block_size bytes, and the final one covers
                                // the remainder; for example, file_len 2500, block_size 1024 and
                                // offset 2048 give 452 bytes.
                                value_len = task_desc.block_size;
                            }
                            
                            if (value_len > task_desc.file_len - file_offset)
                            {
                                value_len = task_desc.file_len - file_offset;
                            }

                            // The count grows on every request, so a repeated request for the same
                            // offset is counted again; the cap below keeps progress from passing
                            // 100.
                            transfer_len += value_len;
                            transfer_len_tmp += value_len;

                            if (transfer_len > task_desc.file_len)
                            {
                                transfer_len = task_desc.file_len;
                            }

                            // Reports come every (file_framelen / 100 + 1) * 1024 bytes or at
                            // completion; for example, a file_framelen of 500 gives (5 + 1) *
                            // 1024, so a report every 6144 bytes.
                            if ((this.file_task_progress_deal != null) &&
                                ((transfer_len_tmp >= (((task_desc.file_framelen) / 100 + 1) * 1024)) || (transfer_len == task_desc.file_len)))
                            {
                                transfer_len_tmp = 0;
                                file_task_progress_deal(task_desc, calculate_file_progress());
                            }

                            //获取数据
                            byte[] val;

                            // The read goes through the shared Fs_agency singleton by full path; a
                            // null result is answered with an error reply for the same offset.
                            Fs_agencySingle.get_file_data(task_desc.local_file_name, file_offset, value_len, out val);

                            //回复正确帧数据
                            if (val == null)
                            {
                                Send_File_Data_Reply(FILE_FLAG.FILE_FLAG_ERRO, file_offset, null, 0);
                            }
                            else
                            {
                                Send_File_Data_Reply(FILE_FLAG.FILE_FLAG_OK, file_offset, val, value_len);
                            }
                            val = null;
                        }
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_DATA_TIMEOUT:

                    // Posted either by the timer or after a failed TCP transfer. The task moves to
                    // the end handshake and reports failure when it finishes.
                    if (get_task_stat() == FILE_TASK_STATE.STA_TRANSFERING)
                    {
                        Console.WriteLine(task_desc.file_name + " 传输超时，已传输长度：" + transfer_len.ToString()
                            + "/" + task_desc.file_len.ToString());
                        this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                        //传输超时  向DM端发送文件结束
                        set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                        Send_File_End_Ask();
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_END_ASK:
                    // The device ended the transfer itself. The state decides whether the result
                    // stays OK: only a transfer in progress, or the wait for an end reply, keeps
                    // it when byte 26 is nonzero.
                    switch (get_task_stat())
                    {
                        case FILE_TASK_STATE.STA_NORMOAL_STANDBY:
                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                            break;
                        case FILE_TASK_STATE.STA_WAIT_START_REPLY:
                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileStartAsk"));

                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                            break;
                        case FILE_TASK_STATE.STA_TRANSFERING:
                            Stop_timer();

                            // A missing or zero status byte 26 marks the transfer as failed; a
                            // nonzero value leaves task_result as it was, which is OK unless set
                            // otherwise earlier.
                            if (!has_payload(revmsg.argc, 27) || revmsg.argc[26] == 0)
                            {
                                this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                            }

                            if (has_payload(revmsg.argc, 28) && revmsg.argc[27] == 1)
                            {
                                //对方主动发送结束
                            }
                            break;
                        case FILE_TASK_STATE.STA_WAIT_END_REPLY:
                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileEndAsk"));

                            if (!has_payload(revmsg.argc, 27) || revmsg.argc[26] == 0)
                            {
                                this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                            }
                            break;
                        case FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY:
                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("ProtocolAsk"));

                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                            break;
                        default:
                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;
                            LogWrite.Add_log_unusual($"File_Task_Msg_deal出错： case FILE_TASK_MSG_VAL.MSG_FILE_END_ASK;get_task_stat {get_task_stat().ToString()}");
                            break;
                    }


                    // The device's end request is always answered, whatever the state, before the
                    // task reports and destroys itself.
                    Send_File_End_Reply("null");
                    msg_file_end_ask_num++;
                    if(print_enable)LogWrite.Add_log_unusual($"{revmsg.dest_ip}收到设备的文件结束请求，返回应答，task_result状态为{task_result.ToString()},msg_file_end_ask_num总数={msg_file_end_ask_num}");
                    if (this.file_task_finish_deal != null)
                    {
                        this.file_task_finish_deal(task_desc, task_result);
                    }
                    else
                    {
                        LogWrite.Add_log_unusual($"File_Task_Msg_deal出错：file_task_finish_deal委托为null");
                    }
                    destroy();
                    set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_END_REPLY:
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_END_REPLY)
                    {
                        // Every path in this class that sends the end request has already set
                        // task_result to FILE_FLAG_ERRO, so this reply finishes the task with that
                        // error.
                        udp_connect.remove_pack(this.task_desc.dest_ip, Build_Pack_Magic("FileEndAsk"));

                        if (this.file_task_finish_deal != null)
                        {
                            this.file_task_finish_deal(task_desc, task_result);
                        }
                        destroy();
                        set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_END_TIMEOUT:

                    // The end handshake got no answer, so the task finishes as failed without a
                    // further request.
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_END_REPLY)
                    {
                        task_result = FILE_FLAG.FILE_FLAG_ERRO;
                        if (this.file_task_finish_deal != null)
                        {
                            this.file_task_finish_deal(task_desc, task_result);
                        }
                        destroy();
                        set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_TASK_DESTORY:

                    // External destroy: waiting stages with a pending start request, and active
                    // transfers, run the end handshake first; standby and protocol stages report
                    // and tear down at once.
                    switch (get_task_stat())
                    {
                        // In standby the finish callback still runs if it was not already cleared;
                        // if destroy had already run, the callback is null and nothing is reported
                        // twice.
                        case FILE_TASK_STATE.STA_NORMOAL_STANDBY:

                            //无事发生
                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;

                            if (this.file_task_finish_deal != null)
                            {
                                this.file_task_finish_deal(task_desc, task_result);
                            }

                            //防止已经finish
                            destroy();

                            break;
                        case FILE_TASK_STATE.STA_WAIT_START_REPLY:
                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;

                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileStartAsk"));

                            set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                            Send_File_End_Ask();

                            break;
                        case FILE_TASK_STATE.STA_TRANSFERING:
                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;

                            Stop_timer();

                            set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                            Send_File_End_Ask();
                            break;
                        // A file-end request is already pending here, so the task keeps waiting
                        // for its reply or its timeout.
                        case FILE_TASK_STATE.STA_WAIT_END_REPLY:

                            //DM方很少发起开始和结束
                            break;
                        case FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY:
                            this.task_result = FILE_FLAG.FILE_FLAG_ERRO;

                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("ProtocolAsk"));

                            if (this.file_task_finish_deal != null)
                            {
                                this.file_task_finish_deal(task_desc, task_result);
                            }
                            destroy();
                            set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                            break;
                        default:

                            break;
                    }
                    break;
                default:
                    break;

            }

        }

        #region TCP

        /*文件发送、TCP发送部分*/
        private bool tcpfiletask(object arg)
        {
            // Runs as a Task started and awaited by the queue thread. It returns true only if the
            // send side counted at least file_len bytes; any exception closes the socket and
            // returns false.
            Thread.CurrentThread.IsBackground = true;
            #region 发送文件

            try
            {
                FILE_TASK_DESC task_k = arg as FILE_TASK_DESC;
                // The CRC32 of the file is only written to the log; it is not sent or compared.
                uint crc = new CRC32Cls().GetCRC32File(task_k.local_file_name);
                LogWrite.Add_log_upgrade($"文件CRC32校验值={crc}");
                //1 发送文件字节
                //创建客户端Socket，连接到服务端
                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //配置SOCKET的IP端口
                IPAddress ip = IPAddress.Parse(MainWindow.Local_ip);
                // Binding to the configured local address with port 0 lets the system pick a free
                // local port, so the connection leaves from that network interface.
                clientSocket.Bind(new IPEndPoint(ip, 0));
                //客户机的IP端口配置
                IPAddress Serverip = IPAddress.Parse(task_k.dest_ip);
                //配置服务器IP与端口  
                IPEndPoint ipEndPoint = new IPEndPoint(Serverip, task_k.dest_data_port);
                //连接到远程IP
                Console.WriteLine("started connection service ....");
                //开始连接   
                clientSocket.Connect(ipEndPoint);
                // A send that blocks longer than 2000 ms throws, which ends the send task and is
                // caught as a failure.
                clientSocket.SendTimeout = 2000;
                Task<bool> t1 = new Task<bool>(sock_r_deal, task_k);
                t1.Start();

                Task<bool> t2 = new Task<bool>(sock_s_deal, task_k);
                t2.Start();

                // An exception in either task, such as Receive failing after the send task closes
                // the socket, makes WaitAll throw, which lands in the catch below.
                Task.WaitAll(t1, t2);
                Thread.Sleep(10);
                LogWrite.Add_log_upgrade("关闭TCP连接");
                clientSocket.Close();
                // transfer_len is incremented only by SendFile in this path, so this checks that
                // the whole file left through the socket.
                if (transfer_len >= task_k.file_len)
                {
                    //正常结束
                    return true;
                }
                //异常结束
                return false;
            }
            catch (Exception e)
            {
                if (clientSocket != null)
                {
                    if (clientSocket.Connected)
                    {
                        clientSocket.Shutdown(SocketShutdown.Both);
                    }
                    clientSocket.Close();
                }
                LogWrite.Add_log_unusual(e.Message);
                return false;
            }
            #endregion

        }

        /// <summary>
        /// Its return value is ignored; success is judged only by transfer_len in tcpfiletask.
        /// </summary>
        private bool sock_s_deal(object arg)
        {
            Thread.CurrentThread.IsBackground = true;
            try
            {
                // Uses task_desc from the instance rather than the passed argument; both refer to
                // the same descriptor.
                SendFile(task_desc.local_file_name);
            }
            finally
            {
                // An incomplete send closes the socket so the receive side stops waiting.
                if (transfer_len < task_desc.file_len)
                {
                    clientSocket.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Discards whatever the device sends and returns only when the device closes the
        /// connection, or throws when the send side closes the socket first.
        /// </summary>
        private bool sock_r_deal(object arg)
        {
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
               
                byte[] buff = new byte[10000];
                int revlen = clientSocket.Receive(buff, buff.Length, SocketFlags.None);
                // A zero-length read means the remote side closed the connection, which is the
                // normal end of a completed TCP transfer.
                if (revlen == 0)
                {
                    LogWrite.Add_log_upgrade($"TCP收到的数据长度={revlen}");
                    break;
                }
            }
            return false;
        }

        #endregion

        /*发送文件字节*/
        private void SendFile(string fileFullPath)
        {
            #region

            //获取文件长
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileFullPath);
            // The length captured here bounds the loop, so bytes appended to the file during the
            // transfer are not sent.
            long fileLen = fileInfo.Length;

            //读取文件
            //缓冲区
            byte[] buffer = new byte[1024 * 2];
            int readCount = 0; //已经成功读取的字节的个数
            long readLen = 0;

            using (System.IO.FileStream fileStream = new System.IO.FileStream(fileFullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // Reads in 2 KB chunks; a 5000-byte file goes out as 2048, 2048 and 904 bytes.
                while ((readCount = fileStream.Read(buffer, 0, buffer.Length)) > 0 && readLen < fileLen)
                {
                    readLen += readCount;

                    //发送
                    int lenj = clientSocket.Send(buffer, 0, readCount, SocketFlags.None);
                    // A short send stops the loop, leaving transfer_len below file_len, so the
                    // transfer is reported as failed.
                    if (lenj < readCount)
                    {
                        LogWrite.Add_log_unusual($"TCP发送缓存的字节={lenj}");
                        break;
                    }
                    transfer_len += (uint)readCount;

                    // Unlike the UDP path, progress is reported after every chunk; the 5000-byte
                    // example reports 40, 81 and then 100.
                    if (this.file_task_progress_deal != null)
                    {
                        this.file_task_progress_deal(task_desc, calculate_file_progress());
                    }
                }
                fileStream.Close();
            }

            #endregion
        }

    }
}
