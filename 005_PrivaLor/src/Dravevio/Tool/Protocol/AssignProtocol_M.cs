/*
 * Receives device frames, hands them to background tasks and lets callers poll for a reply within
 * a time limit. putCode and putCode_udp parse raw bytes into a CodeStruct, log a hex dump and
 * queue frames whose Key is nonzero. The thread started by the constructor pops each frame with
 * popCode and runs a threadPoolTask for it. That task stores every frame except key 0x50 into
 * NowDealCode, which the getKeyValue methods poll until it yields a match or the time runs out.
 * The queue, the event and NowDealCode are static, so all instances share them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using PrivaLor.Dravevio.Tool.Common;
using PrivaLor.Util;

namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class AssignProtocol_M
    {
        /// <summary>
        /// Runs on the thread pool for one frame. Key 0x50 is dropped, and any other key, 0xD0
        /// included, replaces the shared NowDealCode through setKeyValue.
        /// </summary>
        public class threadPoolTask
        {
            private CodeStruct threadData = null;

            public threadPoolTask(CodeStruct newCode)
            {
                threadData = newCode;
            }

            public void run()
            {
                if (threadData != null)
                {
                    switch (threadData.Key)
                    {
                        case 0xD0:
                            AssignProtocol_M.setKeyValue(threadData);
                            break;
                        case 0x50:
                            break;
                        default:
                            AssignProtocol_M.setKeyValue(threadData);
                            break;
                    }

                }
                threadData = null;
            }
        }

        private Thread mythread = null;
        /// <summary>
        /// Holds only the latest stored frame, and each new frame overwrites it, so a poller sees a
        /// reply only if it checks before the next frame replaces it. It starts as an empty
        /// CodeStruct so getValue can be called before any frame arrives.
        /// </summary>
        private static CodeStruct NowDealCode = new CodeStruct();
        /// <summary>
        /// wait_Obj holds this lock while it sleeps, so synchronous waiters on different threads
        /// take turns.
        /// </summary>
        private static readonly object obj = new object();
        private static Queue<CodeStruct> RecvQueue = new Queue<CodeStruct>();

        /// <summary>
        /// Starts unsignalled. putCode and putCode_udp set it and popCode waits on it, and each Set
        /// releases one waiter.
        /// </summary>
        private static AutoResetEvent autoreset = new AutoResetEvent(false);


        public AssignProtocol_M()
        {
            start();
        }

        /// <summary>
        /// The shared queue is cleared before the new reader thread starts, so frames queued
        /// earlier are discarded.
        /// </summary>
        public void start()
        {
            lock (RecvQueue)
            {
                RecvQueue.Clear();
            }
            mythread = new Thread(new ThreadStart(run));
            mythread.Start();
        }

        /// <summary>
        /// Aborts the reader thread and clears the field so start can create a new one.
        /// </summary>
        public void Stop()
        {
            if (mythread != null)
            {
                mythread.Abort();
                mythread = null;
            }
        }

        /// <summary>
        /// Never returns. Each loop blocks in popCode, starts the frame's task, then sleeps 50 ms,
        /// so it dispatches at most about 20 frames a second. A failure to start a task is logged
        /// and the loop goes on.
        /// </summary>
        public void run()
        {
            while (true)
            {
                CodeStruct code = popCode();
                try
                {
                    Task.Factory.StartNew(new threadPoolTask(code).run);
                    Thread.Sleep(50);
                }
                catch (Exception se)
                {
                    LogWrite.Add_log_unusual(se.Message + se.ToString());
                }
            }
        }

        /// <summary>
        /// Sleeps first, then checks NowDealCode for a match on key and enumber, and repeats until
        /// a match is found or the elapsed value ps, taken from DateTime.Now.Ticks * 100, reaches
        /// ms. The first sleep is the whole ms. Returns null if no match comes in time.
        /// </summary>
        public static CodeStruct getKeyValue(int key, byte[] enumber, long ms, long StartTime)
        {
            CodeStruct value = null;
            long ps = 0;
            long PreviousTime = DateTime.Now.Ticks * 100;

            while (ps - ms < 0)
            {
                wait_Obj(ms - ps);
                value = NowDealCode.getValue(key, enumber, StartTime);
                if (value != null)
                {
                    break;
                }
                ps = DateTime.Now.Ticks * 100 - PreviousTime;
            }

            return value;
        }

        /// <summary>
        /// Same polling as the overload above, matched on key alone.
        /// </summary>
        public static CodeStruct getKeyValue(int key, long ms, long StartTime)
        {
            CodeStruct value = null;
            long ps = 0;
            long PreviousTime = DateTime.Now.Ticks * 100;
            while (ps - ms < 0)
            {
                wait_Obj(ms - ps);
                value = NowDealCode.getValue(key, StartTime);
                if (value != null)
                {
                    break;
                }
                ps = DateTime.Now.Ticks * 100 - PreviousTime;
            }
            return value;
        }

        /// <summary>
        /// Measures elapsed time with TimeSpanHelper and sleeps (ms - ps) / 1000 between checks.
        /// With ms 3000 the first sleep is 3 ms, later sleeps shrink, and they reach 0 once fewer
        /// than 1000 units remain. The callback is passed on to getValue.
        /// </summary>
        public static CodeStruct getKeyValue(int key, byte[] enumber, long ms, long StartTime, CallBackInterFace callback)
        {
            CodeStruct value = null;
            long ps = 0;
            long PreviousTime = new TimeSpanHelper().GetTimeSpanReturnInt64();

            while (ps - ms < 0)
            {
                wait_Obj((ms - ps) / 1000);
                value = NowDealCode.getValue(key, enumber, StartTime, callback);
                if (value != null)
                {
                    break;
                }

                ps = new TimeSpanHelper().GetTimeSpanReturnInt64() - PreviousTime;
            }
            return value;
        }

        /// <summary>
        /// Async form of the callback overload. Task.Delay replaces the locked sleep, so the
        /// calling thread is not blocked and concurrent waiters don't take turns on obj. Returns
        /// null if nothing matches before the limit.
        /// </summary>
        public static async Task<CodeStruct> getKeyValueAsync(int key, byte[] enumber, long ms, long StartTime, CallBackInterFace callback = null)
        {
            CodeStruct resultvalue = null;
            long ps = 0;
            long PreviousTime = new TimeSpanHelper().GetTimeSpanReturnInt64();

            while (ps - ms < 0)
            {
                await wait_ObjAsync((ms - ps) / 1000);
                CodeStruct value;
                resultvalue = value = NowDealCode.getValue(key, enumber, StartTime, callback);
                if (value != null)
                {
                    break;
                }

                ps = new TimeSpanHelper().GetTimeSpanReturnInt64() - PreviousTime;
            }
            return resultvalue;
        }
       
        /// <summary>
        /// Publishes a frame to every poller by plain assignment to the shared field.
        /// </summary>
        public static void setKeyValue(CodeStruct newCode)
        {
            AssignProtocol_M.NowDealCode = newCode;
            notify_Obj();
        }
       
        /// <summary>
        /// Frames whose parsed Key is 0 are dropped without logging or queueing. Others are logged
        /// between START and END lines that name the serial port and carry a millisecond timestamp,
        /// queued under the lock, then signalled to popCode.
        /// </summary>
        public void putCode(byte[] b)
        {
            CodeStruct code = new CodeStruct(b);

            if (code.Key != 0)
            {
                string recvstrserice = SerialOperate.getStr_Com() + "-----is Recv START--------" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (string.Format(".{0}", System.DateTime.Now.Millisecond)) + "\r\n";
                recvstrserice = recvstrserice + GlobalUtil.bytes2HexString(b) + "\r\n";
                recvstrserice = recvstrserice + SerialOperate.getStr_Com() + "-----is Recv END--------" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (string.Format(".{0}", System.DateTime.Now.Millisecond)) + "\r\n";


                LogWrite.Add_log_common(recvstrserice);
                lock (RecvQueue)
                {
                    RecvQueue.Enqueue(code);
                }
                notify();
            }
            code = null;
        }


        private void wait()
        {

            autoreset.WaitOne();
        }

        private void notify()
        {
            autoreset.Set();          
        }

        /// <summary>
        /// Same as putCode, but the log lines name the UDP port instead of the serial port.
        /// </summary>
        public void putCode_udp(byte[] b)
        {
            CodeStruct code = new CodeStruct(b);

            if (code.Key != 0)
            {
                string recvstrserice = "udp port" + "-----is Recv START--------" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (string.Format(".{0}", System.DateTime.Now.Millisecond)) + "\r\n";
                recvstrserice = recvstrserice + GlobalUtil.bytes2HexString(b) + "\r\n";
                recvstrserice = recvstrserice + "udp port" + "-----is Recv END--------" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (string.Format(".{0}", System.DateTime.Now.Millisecond)) + "\r\n";


                LogWrite.Add_log_common(recvstrserice);
                lock (RecvQueue)
                {
                    RecvQueue.Enqueue(code);
                }
                notify();
            }
            code = null;
        }

        /// <summary>
        /// Blocks until it can dequeue a frame and never returns null.
        /// </summary>
        public CodeStruct popCode()
        {
            CodeStruct code = null;
            // Every SerialOperate starts a reader of this shared queue, so another reader may take
            // the frame first; the frame is taken under the lock, and the loop waits again then.
            while (code == null)
            {
                // Blocks until a frame is queued. One signal can cover several frames, so a signal
                // can be left over when the queue is already empty; the loop waits again then.
                while (RecvQueue.Count == 0)
                {
                    try
                    {
                        wait();
                    }
                    catch (Exception)
                    {
                    }
                }

                lock (RecvQueue)
                {
                    code = RecvQueue.Count > 0 ? RecvQueue.Dequeue() : null;
                }
            }

            return code;

        }

        /// <summary>
        /// Has an empty body, so setKeyValue wakes no waiter, and pollers find a new frame only on
        /// their next check.
        /// </summary>
        public static void notify_Obj()
        {
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to this parameterless overload fails to
        /// compile.
        /// </summary>
        [Obsolete("已过时,请采用wait_Obj", true)]
        public void wait_Obj()
        {

        }

        /// <summary>
        /// Sleeps i milliseconds while holding obj. If Convert.ToInt32 or Sleep throws, for example
        /// when i exceeds int.MaxValue, the exception is swallowed and the method returns at once.
        /// </summary>
        public static void wait_Obj(long i)
        {
            try
            {
                lock (obj)
                {
                    System.Threading.Thread.Sleep(Convert.ToInt32(i));
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Waits i milliseconds without blocking. Unlike wait_Obj, exceptions from the conversion
        /// or from Task.Delay reach the caller.
        /// </summary>
        public static async Task wait_ObjAsync(long i)
        {
            await Task.Delay(Convert.ToInt32(i));
        }


    }
}
