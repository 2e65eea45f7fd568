/*
 * Runs one file upload to a device over UDP as a state machine driven by a message queue. The
 * constructor starts a background worker thread that handles queued messages one at a time.
 * send_msg is the way in for device replies and requests, the retry delegates' ask timeouts, the
 * one-shot timer's data timeout and File_Task_Destroy. File_Task_Start sends either a protocol
 * probe or the start ask. After that the device pulls blocks by offset, and the task answers them
 * from Fs_agency's in-memory cache. The ending paths report through the finish callback and call
 * destroy, which stops the timer and the worker loop.
 */
using System;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using ManagerCenter.IO;
using System.Timers;
namespace VS802_Update
{
    public class FileTask
    {
        /// <summary>
        /// These are the defaults file_task_desc_preinit applies when the descriptor leaves
        /// time_out, resend_delay or block_size at zero.
        /// </summary>
        public uint TIMEOUT_MAX = 5 * 1000;//单位ms
        public uint RESEND_DELAY = 500;    //单位ms
        public uint BLOCK_SIZE = 1024;

        /// <summary>
        /// The task writes back into this object: defaults, negotiated limits and the device's data
        /// port. The caller's instance therefore sees those changes, and both callbacks receive
        /// that same instance.
        /// </summary>
        public class FILE_TASK_DESC
        {
            /// <summary>
            /// cid and fid go into every outgoing packet and into the Build_Pack_Magic keys, which
            /// use only their first 4 and 2 bytes.
            /// </summary>
            public byte[] cid = new byte[4];
            public byte[] fid = new byte[2];
            public string dest_ip;
            public UInt16 dest_port;
            public UInt16 dest_data_port;
            public UInt16 local_port;
            public string local_file_name;
            public string file_name;
            /// <summary>
            /// file_len bounds every data request and is the divisor for progress; a zero length
            /// makes progress report 100.
            /// </summary>
            public UInt32 file_len;
            public Protocol.FILE_TRANSFER_TYPE type;
            public UInt32 block_size;
            public byte[] check_code = new byte[4];
            public Protocol.FILE_CHECK_TYPE check_type;
            public UInt32 time_out;
            public UInt32 resend_delay;
            public UInt32 file_framelen;                           // set by 009's DeviceTask; this copy sends UDP in V0.0
            public string protocol = "V0.0";
            public string Transport = "UDP";

            public override String ToString()
            {
                return "dest_ip=" + this.dest_ip +
                ",time_out=" + this.time_out + ",resend_delay=" + this.resend_delay +
                ",cid=" + GalvaNo.MainForm.bytetostring(this.cid) +
                ",fid=" + GalvaNo.MainForm.bytetostring(this.fid);
            }
        }

        public FILE_TASK_DESC task_desc;
        private Udp_Connect udp_connect;
        /// <summary>
        /// Starts as OK and is only ever set to ERRO afterwards. Whatever it holds goes into end
        /// packets and into the finish callback.
        /// </summary>
        private Protocol.FILE_FLAG task_result;
        /// <summary>
        /// Set by destroy; the worker loop checks it before and between messages and stops when it
        /// is true.
        /// </summary>
        private bool update_finish = false;
        /// <summary>
        /// File_Task_Msg_deal has cases for the REPLY values, the END and DATA asks, every TIMEOUT
        /// value and DESTORY. START_ASK, DATA_REPLY and PROTOCOL_ASK fall to its default and are
        /// dropped.
        /// </summary>
        public enum FILE_TASK_MSG_VAL
        {
            MSG_FILE_START_ASK = 0,
            MSG_FILE_START_REPLY,
            MSG_FILE_START_TIMEOUT,
            MSG_FILE_END_ASK,
            MSG_FILE_END_REPLY,
            MSG_FILE_END_TIMEOUT,

            MSG_FILE_DATA_ASK,
            MSG_FILE_DATA_REPLY,
            MSG_FILE_DATA_TIMEOUT,

            MSG_FILE_TASK_DESTORY,
            /*20151106 add for protocol setting task */
            MSG_PROTOCOL_ASK,
            MSG_PROTOCOL_REPLY,
            MSG_PROTOCOL_TIMEOUT,
        }
        /// <summary>
        /// argc carries the raw payload that the handlers index at fixed offsets; dest_ip appears
        /// only in log text.
        /// </summary>
        public class FILE_TASK_MSG
        {
            public FILE_TASK_MSG_VAL msg;
            public byte[] argc;
            public string dest_ip;
            public string dest_port;//多余
        }
        /// <summary>
        /// Both callbacks run on the worker thread inside File_Task_Msg_deal, so a slow handler
        /// holds up the queue. On the ending paths destroy follows right after the finish callback.
        /// </summary>
        public delegate void FileTask_Finish_CallBack(FILE_TASK_DESC task_desc, Protocol.FILE_FLAG result);
        public delegate void FileTask_Progress_CallBack(FILE_TASK_DESC task_desc, int progress);//进度为0-100

        /// <summary>
        /// STANDBY is both the state before File_Task_Start and the state after an ending path; the
        /// other states name the reply the task is waiting for.
        /// </summary>
        public enum FILE_TASK_STATE
        {
            STA_NORMOAL_STANDBY = 0,
            STA_WAIT_START_REPLY,
            STA_TRANSFERING,
            STA_WAIT_END_REPLY,
            STA_WAIT_PROTOCOL_REPLY,
        }
        private FILE_TASK_STATE task_state;
        /// <summary>
        /// One-shot data watchdog (AutoReset is false). It is armed by an accepted start reply,
        /// re-armed by each data request and stopped when the device ends the transfer or a destroy
        /// interrupts it.
        /// </summary>
        private System.Timers.Timer aTimer;
        private bool start_flag = false;
        /// <summary>
        /// Wakes the worker when it is blocked on an empty queue. destroy nulls it under the queue
        /// lock, and send_msg checks for null before signalling.
        /// </summary>
        private AutoResetEvent autoreset;
        /// <summary>
        /// FIFO of pending messages, and also the lock object that guards both the list and
        /// autoreset.
        /// </summary>
        private List<FILE_TASK_MSG> File_task_Queue;
        private FileTask_Finish_CallBack file_task_finish_deal;
        private FileTask_Progress_CallBack file_task_progress_deal;
        private Thread File_transfer_thread;
        /// <summary>
        /// transfer_len is the number of bytes served so far, clamped to file_len. transfer_len_tmp
        /// counts bytes since the last progress report and returns to 0 at each report.
        /// </summary>
        private uint transfer_len = 0;
        private uint transfer_len_tmp = 0;
        private bool protocol_flag = false;
        /// <summary>
        /// Descriptor defaults are applied before the timer interval is set, so a zero time_out
        /// becomes 5000 before it reaches Interval. The worker then starts, but nothing is sent
        /// until File_Task_Start. protocol_flag selects whether a parameter negotiation comes
        /// before the start ask.
        /// </summary>
        public FileTask(FILE_TASK_DESC task_desc, Udp_Connect udp_con, bool protocol_flag, FileTask_Finish_CallBack func, FileTask_Progress_CallBack func2)
        {
            this.task_desc = task_desc;
            this.udp_connect = udp_con;
            file_task_finish_deal = func;
            file_task_progress_deal = func2;
            this.protocol_flag = protocol_flag;
            File_task_Queue = new List<FILE_TASK_MSG>();
            autoreset = new AutoResetEvent(false);
            file_task_desc_preinit(task_desc);
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(Time_out_Deal);
            aTimer.Interval = task_desc.time_out;
            aTimer.AutoReset = false;
            task_result = Protocol.FILE_FLAG.FILE_FLAG_OK;
            set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
            File_transfer_thread = new Thread(new ThreadStart(file_queue_deal));
            File_transfer_thread.IsBackground = true;
            File_transfer_thread.Priority = ThreadPriority.AboveNormal;
            File_transfer_thread.Start();
        }
        /// <summary>
        /// Fills only the fields left at zero: block_size 0 becomes 1024, while 512 stays 512.
        /// check_type is forced to TYPE_NONE whatever the caller set.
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

            desc.check_type = Protocol.FILE_CHECK_TYPE.TYPE_NONE;
        }
        /// <summary>
        /// Produces two hex digits and a space per byte, so {0x01,0xAB} gives "01 AB ". len must
        /// not exceed the array length.
        /// </summary>
        public String ByteToString(byte[] InBytes, int len)
        {
            String StringOut = "";
            for (int i = 0; i < len; i++)
            {
                StringOut = StringOut + String.Format("{0:X2} ", InBytes[i]);
            }
            return StringOut;
        }
        /// <summary>
        /// Builds the key under which an ask is registered with creat_udp_pack and later cancelled
        /// with remove_pack. Send and removal must use the same command word and unchanged cid, fid
        /// and dest_ip. For example, "FileStartAsk" + "01 02 03 04 " + "00 01 " + the IP.
        /// </summary>
        string Build_Pack_Magic(string cmd_str)
        {
            string str;
            str = cmd_str;
            str += ByteToString(task_desc.cid, 4);
            str += ByteToString(task_desc.fid, 2);
            str += task_desc.dest_ip;
            return str;
        }
        /// <summary>
        /// Handed to creat_udp_pack together with the resend delay. Only sendtime 4 acts, by
        /// queuing MSG_PROTOCOL_TIMEOUT, so the timeout reaches the state machine through the same
        /// queue as the replies.
        /// </summary>
        private void File_Protocol_Ask_Delegate(int sendtime)
        {
            switch (sendtime)
            {
                case 1:
                case 2:
                case 3:
                    break;
                case 4:
                    FILE_TASK_MSG msg = new FILE_TASK_MSG();
                    msg.msg = FILE_TASK_MSG_VAL.MSG_PROTOCOL_TIMEOUT;
                    this.send_msg(msg);
                    break;
            }
        }
        /// <summary>
        /// Same pattern as for the probe: sendtime 4 queues MSG_FILE_START_TIMEOUT and values 1 to
        /// 3 do nothing.
        /// </summary>
        private void File_Start_Ask_Delegate(int sendtime)
        {
            switch (sendtime)
            {
                case 1:
                case 2:
                case 3:
                    break;
                case 4:
                    FILE_TASK_MSG msg = new FILE_TASK_MSG();
                    msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_START_TIMEOUT;
                    this.send_msg(msg);
                    break;
            }

        }
        /// <summary>
        /// sendtime 4 queues MSG_FILE_END_TIMEOUT, which ends the task with ERRO if the state is
        /// still STA_WAIT_END_REPLY.
        /// </summary>
        private void File_End_Ask_Delegate(int sendtime)
        {
            switch (sendtime)
            {
                case 1:
                case 2:
                case 3:
                    break;
                case 4:
                    FILE_TASK_MSG msg = new FILE_TASK_MSG();
                    msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_END_TIMEOUT;
                    this.send_msg(msg);
                    break;
            }

        }

        /// <summary>
        /// The probe goes to dest_port with NEED_RELY. It stays registered under the "ProtocolAsk"
        /// key until a protocol reply or a device end ask removes it.
        /// </summary>
        private void Send_File_Protocol_Ask(string sdp_info)
        {
            Protocol.SEND_BUFF pack = new Protocol.SEND_BUFF();
            pack = Protocol.Creat_UpdateProtocolAsk_Pack(task_desc.cid, sdp_info);
            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port, pack.buff, (int)pack.len, (int)Udp_Pack_Type.REASEE_MSG, (int)Udp_Pack_Flag.NEED_RELY,
                 (int)task_desc.resend_delay, File_Protocol_Ask_Delegate, this.Build_Pack_Magic("ProtocolAsk"));
        }
        /// <summary>
        /// Announces type, local_port, file_len and file_name. It is cancelled on a start reply
        /// that passes the length check, or on a device end ask or destroy while the task waits for
        /// that reply.
        /// </summary>
        private void Send_File_Start_Ask()
        {
            Protocol.SEND_BUFF pack = new Protocol.SEND_BUFF();
            pack = Protocol.Creat_FileStartAsk_Pack(task_desc.cid, task_desc.fid, task_desc.type, task_desc.local_port, task_desc.file_len, task_desc.file_name);
            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port, pack.buff, (int)pack.len, (int)Udp_Pack_Type.REASEE_MSG, (int)Udp_Pack_Flag.NEED_RELY,
                (int)task_desc.resend_delay, File_Start_Ask_Delegate, this.Build_Pack_Magic("FileStartAsk"));
        }
        /// <summary>
        /// Sends the current task_result. Every path that reaches it (start timeout, data timeout,
        /// destroy) has already set ERRO.
        /// </summary>
        private void Send_File_End_Ask()
        {
            Protocol.SEND_BUFF pack = new Protocol.SEND_BUFF();
            pack = Protocol.Creat_FileEndAsk_Pack(task_desc.cid, task_desc.fid, task_result, task_desc.check_type, task_desc.check_code);
            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port, pack.buff, (int)pack.len, (int)Udp_Pack_Type.REASEE_MSG, (int)Udp_Pack_Flag.NEED_RELY,
                 (int)task_desc.resend_delay, File_End_Ask_Delegate, this.Build_Pack_Magic("FileEndAsk"));
        }

        /// <summary>
        /// Single reply to a device end ask, sent without the retry arguments or a magic key, so no
        /// pending entry has to be removed afterwards.
        /// </summary>
        private void Send_File_End_Reply(string info)
        {
            Protocol.SEND_BUFF pack = new Protocol.SEND_BUFF();
            pack = Protocol.Creat_FileEndReply_Pack(task_desc.cid, task_desc.fid, task_result, task_desc.check_type, task_desc.check_code, info);
            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_port, pack.buff, (int)pack.len);
        }

        /// <summary>
        /// Goes to dest_data_port, learned from the start reply, rather than dest_port. Error
        /// replies pass null data with length 0.
        /// </summary>
        private void Send_File_Data_Reply(Protocol.FILE_FLAG flag, UInt32 file_offset, byte[] data, UInt32 len)
        {
            Protocol.SEND_BUFF pack = new Protocol.SEND_BUFF();
            pack = Protocol.Creat_FileDataReply_Pack(task_desc.cid, task_desc.fid, flag, file_offset, len, data);
            udp_connect.creat_udp_pack(task_desc.dest_ip, task_desc.dest_data_port, pack.buff, (int)pack.len);
        }

        /// <summary>
        /// start_flag makes repeated calls do nothing. The state is set before sending, so a fast
        /// reply already matches the state check when the worker handles it.
        /// </summary>
        public void File_Task_Start()
        {
            if (start_flag == false)
            {
                start_flag = true;
                if (protocol_flag)
                {
                    set_task_stat(FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY);
                    Send_File_Protocol_Ask(this.build_sdp_info());
                } else
                {
                    set_task_stat(FILE_TASK_STATE.STA_WAIT_START_REPLY);
                    Send_File_Start_Ask();
                }
            }
        }
        /// <summary>
        /// With the defaults this yields newline-terminated lines Mode=UDP, Protocol=Custom,
        /// Pack_Size=1024, Time_Out=5000, Resend_Delay=500 and Concurrency=10, plus the trailing
        /// NUL. The reply is read back with Get_SDP_value using the same keys.
        /// </summary>
        string build_sdp_info()
        {
            string sdp_info = "";
            sdp_info += "Mode=UDP" + "\n";
            sdp_info += "Protocol=Custom" + "\n";
            sdp_info += "Pack_Size="+task_desc.block_size + "\n";
            sdp_info += "Time_Out="+task_desc.time_out + "\n"; ;
            sdp_info += "Resend_Delay="+task_desc.resend_delay + "\n";
            sdp_info += "Concurrency=10" + "\n";
            sdp_info += "\0";//字符串结束符
            return sdp_info;
        }
        /// <summary>
        /// Called after negotiation, so it shows the values the transfer will actually use.
        /// </summary>
        public void file_task_desc_printf(FILE_TASK_DESC desc)
        {
            Console.WriteLine("FILE_TASK_DESC:");
            Console.WriteLine("cid: " + ByteToString(desc.cid, 4));
            Console.WriteLine("dest_ip: " + desc.dest_ip);
            Console.WriteLine("dest_port: " + desc.dest_port);
            Console.WriteLine("dest_data_port: " + desc.dest_data_port);
            Console.WriteLine("local_port: " + desc.local_port);
            Console.WriteLine("block_size: " + desc.block_size);
            Console.WriteLine("time_out: " + desc.time_out);
            Console.WriteLine("resend_delay: " + desc.resend_delay);
            Console.WriteLine("check_type: " + desc.check_type);

        }
        public void Start_timer()
        {
            aTimer.Enabled = true;
        }
        public void Stop_timer()
        {
            aTimer.Enabled = false;
        }
        /// <summary>
        /// Disabling first restarts the countdown from zero, and the countdown uses a time_out that
        /// negotiation may have raised.
        /// </summary>
        public void Reset_timer()
        {
            aTimer.Enabled = false;
            aTimer.Interval = task_desc.time_out;
            aTimer.Enabled = true;
        }
        /// <summary>
        /// The elapsed event can fire on another thread, so it only queues a message. The handler
        /// drops that message if the state is no longer STA_TRANSFERING.
        /// </summary>
        void Time_out_Deal(Object source, ElapsedEventArgs e)
        {
            FILE_TASK_MSG msg = new FILE_TASK_MSG();
            msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_DATA_TIMEOUT;
            send_msg(msg);
        }
        /// <summary>
        /// Only queues the request; what happens depends on the state when the worker handles it.
        /// </summary>
        public void File_Task_Destroy()
        {
            FILE_TASK_MSG msg = new FILE_TASK_MSG();
            msg.msg = FILE_TASK_MSG_VAL.MSG_FILE_TASK_DESTORY;
            send_msg(msg);
        }

        /// <summary>
        /// Called from the handlers on the worker thread. Setting the event before disposing it
        /// releases a worker blocked in WaitOne. Nulling it under the queue lock makes later
        /// send_msg calls skip the Set.
        /// </summary>
        void destroy()
        {
            update_finish = true;
            aTimer.Close();
            aTimer.Dispose();
            lock (File_task_Queue)
            {
                if (autoreset != null)
                {
                    autoreset.Set();
                    autoreset.Dispose();
                    autoreset = null;
                }
            }
        }
        public void set_task_stat(FILE_TASK_STATE stat)
        {
            task_state = stat;
        }
        public FILE_TASK_STATE get_task_stat()
        {
            return task_state;
        }
        /// <summary>
        /// Appends and signals under the same lock that destroy uses, so a message is never
        /// signalled on an event that destroy has already disposed.
        /// </summary>
        public void send_msg(FILE_TASK_MSG msg)
        {
            lock (File_task_Queue)
            {
                File_task_Queue.Add(msg);
                if (autoreset != null)
                {
                    autoreset.Set();
                }
            }
        }
        /// <summary>
        /// The head message is handled while it is still in the list and outside the lock, and
        /// removed only afterwards. Handlers can therefore call send_msg without deadlock, and new
        /// messages queue behind the current one. Once update_finish is set, the inner loop breaks
        /// and the outer loop returns.
        /// </summary>
        void file_queue_deal()
        {
            while (true)
            {
                if (update_finish == true)
                {
                    return;
                }
                if (File_task_Queue.Count == 0)
                {
                    autoreset.WaitOne();
                }
                while (File_task_Queue.Count > 0)
                {
                    if (update_finish == true)
                    {
                        break;
                    }
                    FILE_TASK_MSG cur_msg;
                    lock (File_task_Queue)
                    {
                        cur_msg = File_task_Queue[0];
                    }
                    if (cur_msg != null)
                    {
                        File_Task_Msg_deal(cur_msg);
                    }
                    lock (File_task_Queue)
                    {
                        File_task_Queue.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Guards fixed-offset reads of argc: len 29 permits reading argc[28].
        /// </summary>
        private static bool argc_has_len(FILE_TASK_MSG msg, int len)
        {
            return msg.argc != null && msg.argc.Length >= len;
        }

        /// <summary>
        /// Widening to ulong before multiplying keeps large files from overflowing. For example,
        /// 1536 of 2048 bytes gives 153600/2048 = 75.
        /// </summary>
        int calculate_file_progress()
        {
            if (task_desc.file_len == 0)
            {
                return 100;
            }
            return (int)(((ulong)this.transfer_len * 100) / task_desc.file_len);
        }

        /// <summary>
        /// Returns the text after the first '=' on the first line that contains search_str, so
        /// "Pack_Size=512" gives "512". If no line contains the key it returns "".
        /// </summary>
        string Get_SDP_value(string src_str, string search_str)
        {
            bool ok = src_str.Contains(search_str);

            if (ok)
            {
                string[] str = src_str.Split('\n');
                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i].Contains(search_str))
                    {
                        Regex reg = new Regex("=");
                        string[] ar = reg.Split(str[i]);
                        return ar[1];
                    }

                }
                return "";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Each case checks the current state first, so late or duplicate replies and timeouts are
        /// logged or ignored instead of acting twice.
        /// </summary>
        private void File_Task_Msg_deal(FILE_TASK_MSG revmsg)
        {
            switch (revmsg.msg)
            {
                case FILE_TASK_MSG_VAL.MSG_PROTOCOL_REPLY:
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY)
                    {
                        // The probe is cancelled before parsing, so it produces no further resends
                        // or MSG_PROTOCOL_TIMEOUT.
                        this.udp_connect.remove_pack(this.task_desc.dest_ip, this.Build_Pack_Magic("ProtocolAsk"));
                        string sdp_str;
                        sdp_str = System.Text.Encoding.ASCII.GetString(revmsg.argc);

                        // Negotiation keeps the more conservative value: time_out and resend_delay
                        // only grow, and block_size only shrinks. Local 5000/500/1024 against
                        // device Time_Out=8000, Resend_Delay=300 and Pack_Size=512 gives
                        // 8000/500/512.
                        string timeout_str = Get_SDP_value(sdp_str, "Time_Out");
                        if (timeout_str != "")
                        {
                            if (this.task_desc.time_out < Convert.ToUInt32(timeout_str))
                            {
                                this.task_desc.time_out = Convert.ToUInt32(timeout_str);
                            }
                        }
                        string resend_str = Get_SDP_value(sdp_str, "Resend_Delay");
                        if (resend_str != "")
                        {
                            if (this.task_desc.resend_delay < Convert.ToUInt32(resend_str))
                            {
                                this.task_desc.resend_delay = Convert.ToUInt32(resend_str);
                            }
                        }
                        string Pack_Size_str = Get_SDP_value(sdp_str, "Pack_Size");
                        if (Pack_Size_str != "")
                        {
                            if (this.task_desc.block_size > Convert.ToUInt32(Pack_Size_str))
                            {
                                this.task_desc.block_size = Convert.ToUInt32(Pack_Size_str);
                            }
                        }

                        this.file_task_desc_printf(task_desc);

                        this.set_task_stat(FILE_TASK_STATE.STA_WAIT_START_REPLY);
                        // The start ask goes out only after the limits are settled, so the timer
                        // and the data blocks use the negotiated values.
                        Send_File_Start_Ask();
                    }
                    else
                    {
                        LogWrite.Add_log_unusual(string.Format("异常：收到设备revmsg.dest_ip={0}的协议探测应答，但当前任务状态不对，导致无法发送开始开始命令,get_task_stat()={1}", revmsg.dest_ip, this.get_task_stat()));
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_PROTOCOL_TIMEOUT:
                    LogWrite.Add_log_unusual(string.Format("异常：设备revmsg.dest_ip={0}的协议探测指令超时", revmsg.dest_ip));
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY)
                    {
                        // A probe that gets no answer ends the task directly, with no end ask,
                        // since no transfer was announced.
                        task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                        if (file_task_finish_deal != null)
                        {
                            file_task_finish_deal(task_desc, task_result);
                        }
                        destroy();
                        set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    }
                    else
                    {
                        LogWrite.Add_log_unusual(string.Format("异常：设备revmsg.dest_ip={0}的协议探测指令超时,get_task_stat()={1}", revmsg.dest_ip, this.get_task_stat()));
                    }
                    break;
                case FILE_TASK_MSG_VAL.MSG_FILE_START_REPLY:
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_START_REPLY)
                    {
                        // A reply shorter than 29 bytes is dropped while the start ask is still
                        // registered, so its resends continue.
                        if (!argc_has_len(revmsg, 29))
                        {
                            LogWrite.Add_log_unusual(string.Format(
                                "异常：收到设备revmsg.dest_ip={0}的文件开始指令应答长度不足,get_task_stat()={1}",
                                revmsg.dest_ip, this.get_task_stat()));
                            break;
                        }
                        udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileStartAsk"));
                        // argc[28] equal to 1 accepts the transfer. Any other value ends the task
                        // with ERRO without sending an end ask.
                        if (revmsg.argc[28] == 0x01)
                        {
                            // The data port is little-endian in argc[26..27]: argc[26]=0x90 and
                            // argc[27]=0x1F give 0x1F90 = 8080.
                            task_desc.dest_data_port = revmsg.argc[27];
                            task_desc.dest_data_port <<= 8;
                            task_desc.dest_data_port |= revmsg.argc[26];
                            // The watchdog is armed here: if no data request arrives within
                            // time_out, MSG_FILE_DATA_TIMEOUT ends the transfer.
                            Reset_timer();
                            set_task_stat(FILE_TASK_STATE.STA_TRANSFERING);
                        }
                        else
                        {
                            LogWrite.Add_log_unusual(string.Format(
                                "异常：收到设备revmsg.dest_ip={0}的文件开始指令应答的结果异常，" +
                                "revmsg.argc[28] == 0x01不成立导致升级异常,get_task_stat()={1}，revmsg.argc[28]={2}",
                                revmsg.dest_ip, this.get_task_stat(), revmsg.argc[28]));

                            task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            if (file_task_finish_deal != null)
                            {
                                file_task_finish_deal(task_desc, task_result);
                            }
                            else
                            {
                                LogWrite.Add_log_unusual(string.Format(
                                     "异常：收到设备revmsg.dest_ip={0}的文件开始指令应答的结果，" +
                                     "但file_task_finish_deal为null导致出错,get_task_stat()={1}",
                                     revmsg.dest_ip, this.get_task_stat()));
                            }
                            destroy();
                            set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                        }
                    }
                    else
                    {
                        LogWrite.Add_log_unusual(string.Format(
                                     "异常：收到设备revmsg.dest_ip={0}的文件开始指令应答的结果，但当前任务状态不对，" +
                                     ",get_task_stat()={1}",
                                     revmsg.dest_ip, this.get_task_stat()));
                    }
                    break;

                case FILE_TASK_MSG_VAL.MSG_FILE_START_TIMEOUT:
                    // When the start ask's retries run out, the task ends through an ERRO end ask
                    // and reports on that exchange's reply or timeout.
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_START_REPLY)
                    {
                        task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                        set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                        Send_File_End_Ask();
                    }

                    // Logged for every start timeout, including those that arrive after the state
                    // has moved on.
                    LogWrite.Add_log_unusual(string.Format(
                                     /*20151106 add for wait reply timeout*/
                                     "异常：设备revmsg.dest_ip={0}的文件开始指令超时,get_task_stat()={1}",
                                     revmsg.dest_ip, this.get_task_stat()));
                    break;

                case FILE_TASK_MSG_VAL.MSG_FILE_DATA_ASK:


                    if (get_task_stat() == FILE_TASK_STATE.STA_TRANSFERING)
                    {
                        // At least 14 bytes are needed because the offset is read from
                        // argc[10..13].
                        if (!argc_has_len(revmsg, 14))
                        {
                            LogWrite.Add_log_unusual(string.Format(
                                "异常：收到设备revmsg.dest_ip={0}的文件数据请求长度不足,get_task_stat()={1}",
                                revmsg.dest_ip, this.get_task_stat()));
                            break;
                        }
                        // Any request of valid length re-arms the watchdog, even one that is then
                        // answered with an error.
                        Reset_timer();
                        UInt32 file_offset = BitConverter.ToUInt32(revmsg.argc, 10);
                        UInt32 tmp_len = task_desc.file_len - file_offset;
                        // An offset past the end gets an error reply while the task keeps
                        // transferring. An offset equal to file_len passes and yields a
                        // zero-length block.
                        if (file_offset > task_desc.file_len)
                        {
                            Send_File_Data_Reply(Protocol.FILE_FLAG.FILE_FLAG_ERRO, file_offset, null, 0);
                            LogWrite.Add_log_unusual(string.Format(
                                "收到数据：收到设备revmsg.dest_ip={0}的0403数据包请求，file_offset={1} > task_desc.file_len={2}导致出错返回 ,get_task_stat()={3}",
                                revmsg.dest_ip, file_offset, task_desc.file_len, this.get_task_stat()));
                            return;
                        }
                        // The block is the remainder capped at block_size: file_len 2500, offset
                        // 2048 and block_size 1024 give 452.
                        if (tmp_len > task_desc.block_size)
                        {
                            tmp_len = task_desc.block_size;
                        }
                        if (tmp_len > (task_desc.file_len - file_offset))
                        {
                            tmp_len = (task_desc.file_len - file_offset);
                        }
                        // This counts bytes served, not distinct bytes. A repeated request for the
                        // same offset adds again, which is why the total is clamped to file_len.
                        transfer_len += tmp_len;
                        transfer_len_tmp += tmp_len;
                        if (transfer_len > task_desc.file_len)
                        {
                            transfer_len = task_desc.file_len;
                        }
                        /*20151110 modify for run less*/
                        if (file_task_progress_deal != null)
                        {
                            // Reports after each 4096 bytes served, or at completion. With
                            // 1024-byte blocks that is once every four requests.
                            if (transfer_len_tmp >= 4 * 1024 || (transfer_len == task_desc.file_len))
                            {
                                transfer_len_tmp = 0;
                                file_task_progress_deal(task_desc, this.calculate_file_progress());
                            }
                        }

                        // Served from the Fs_agency cache keyed by local_file_name. Null means the
                        // name is not cached or the range runs past the cached length, and the
                        // device gets an error reply.
                        byte[] buff = Fs_agency.get_file_data(task_desc.local_file_name, file_offset, tmp_len);
                        if (buff == null)
                        {
                            Send_File_Data_Reply(Protocol.FILE_FLAG.FILE_FLAG_ERRO, file_offset, null, 0);
                            LogWrite.Add_log_unusual(string.Format(
                                "收到数据：收到设备revmsg.dest_ip={0}的0403数据包请求，file_offset={1} ; " +
                                "task_desc.file_len={2},buff为null导致PC发送错误标志 ,get_task_stat()={3}",
                                revmsg.dest_ip, file_offset, task_desc.file_len, this.get_task_stat()));
                            return;
                        }
                        Send_File_Data_Reply(Protocol.FILE_FLAG.FILE_FLAG_OK, file_offset, buff, tmp_len);
                    }
                    else
                    {
                        LogWrite.Add_log_unusual(string.Format(
                                "异常：收到设备revmsg.dest_ip={0}的文件数据请求，但当前任务状态不对,get_task_stat()={1}",
                                revmsg.dest_ip, this.get_task_stat()));
                    }
                    break;

                case FILE_TASK_MSG_VAL.MSG_FILE_DATA_TIMEOUT:
                    // No data request arrived within time_out. The transfer ends with an ERRO end
                    // ask and completes on its reply or timeout.
                    if (get_task_stat() == FILE_TASK_STATE.STA_TRANSFERING)
                    {
                        Console.WriteLine(task_desc.file_name + " 传输超时，已传输长度：" + transfer_len + "/" + task_desc.file_len);
                        task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                        set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                        Send_File_End_Ask();
                    }
                    break;

                // A device-initiated end is accepted in every state. The state decides which
                // pending ask is cancelled and whether the timer stops. The device's verdict in
                // argc[26] counts only while transferring or waiting for the end reply, where a 0
                // or a short payload means ERRO.
                case FILE_TASK_MSG_VAL.MSG_FILE_END_ASK:
                    LogWrite.Add_log_unusual(string.Format(
                            "收到数据：收到设备revmsg.dest_ip={0}结束命令0401数据包请求，get_task_stat()={1}",
                            revmsg.dest_ip, this.get_task_stat()));

                    switch (get_task_stat())
                    {
                        case FILE_TASK_STATE.STA_NORMOAL_STANDBY:
                            task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            break;
                        case FILE_TASK_STATE.STA_WAIT_START_REPLY:
                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileStartAsk"));
                            task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            break;
                        case FILE_TASK_STATE.STA_TRANSFERING:
                            Stop_timer();
                            if (!argc_has_len(revmsg, 27) || revmsg.argc[26] == 0)
                            {
                                task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            }
                            break;
                        case FILE_TASK_STATE.STA_WAIT_END_REPLY:
                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileEndAsk"));
                            if (!argc_has_len(revmsg, 27) || revmsg.argc[26] == 0)
                            {
                                task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            }
                            break;
                        case FILE_TASK_STATE.STA_WAIT_PROTOCOL_REPLY:
                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("ProtocolAsk"));
                            task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            break;
                        default:
                            LogWrite.Add_log_unusual(string.Format(
                                "异常：收到设备revmsg.dest_ip={0}结束命令0401数据包请求，状态get_task_stat()={1}",
                                revmsg.dest_ip, this.get_task_stat()));
                            break;
                    }
                    // The end ask is always answered, reported and followed by destroy, whatever
                    // state the task was in.
                    Send_File_End_Reply("null");
                    if (file_task_finish_deal != null)
                    {
                        file_task_finish_deal(task_desc, task_result);
                    }
                    else
                    {
                        LogWrite.Add_log_unusual(string.Format(
                                    "异常：收到设备结束命令0401数据包请求，FileTask_Finish_CallBack file_task_finish_deal为null",
                                    revmsg.dest_ip));
                    }
                    destroy();
                    set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    break;

                case FILE_TASK_MSG_VAL.MSG_FILE_END_REPLY:
                    // The end exchange is complete. task_result already holds OK or ERRO from
                    // earlier steps and is reported unchanged.
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_END_REPLY)
                    {
                        udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileEndAsk"));
                        if (file_task_finish_deal != null)
                        {
                            file_task_finish_deal(task_desc, task_result);
                        }
                        destroy();
                        set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    }
                    break;

                case FILE_TASK_MSG_VAL.MSG_FILE_END_TIMEOUT:
                    // The end ask got no reply after its retries, so the task finishes with ERRO
                    // and does not send an end ask again.
                    if (get_task_stat() == FILE_TASK_STATE.STA_WAIT_END_REPLY)
                    {
                        task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                        if (file_task_finish_deal != null)
                        {
                            file_task_finish_deal(task_desc, task_result);
                        }
                        destroy();
                        set_task_stat(FILE_TASK_STATE.STA_NORMOAL_STANDBY);
                    }
                    break;

                case FILE_TASK_MSG_VAL.MSG_FILE_TASK_DESTORY:
                    // From standby the task finishes at once with ERRO. While waiting for the
                    // start reply or transferring, it goes through an end ask so the device is
                    // told. While an end reply or a protocol reply is pending, nothing happens
                    // here.
                    switch (get_task_stat())
                    {
                        case FILE_TASK_STATE.STA_NORMOAL_STANDBY:
                            task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            if (file_task_finish_deal != null)
                            {
                                file_task_finish_deal(task_desc, task_result);
                            }
                            destroy();
                            break;
                        case FILE_TASK_STATE.STA_WAIT_START_REPLY:
                            task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            udp_connect.remove_pack(task_desc.dest_ip, Build_Pack_Magic("FileStartAsk"));
                            set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                            Send_File_End_Ask();
                            break;
                        case FILE_TASK_STATE.STA_TRANSFERING:
                            task_result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
                            Stop_timer();
                            set_task_stat(FILE_TASK_STATE.STA_WAIT_END_REPLY);
                            Send_File_End_Ask();
                            break;
                        case FILE_TASK_STATE.STA_WAIT_END_REPLY:
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

        }

    }
}
