/*
 * Wraps one UDP socket bound to a local address and port, with three paths through it. A receive
 * thread waits until Start_recv is called and then hands each datagram to udp_recv_delegate. A
 * second thread drains a queue of packets that go out at once. Scheduled packs live in send_buff,
 * and a non-repeating timer fires for those in send_list, the ones with the least time left. Each
 * change to the schedule between ticks reads a stopwatch to credit every pack with the time
 * already gone before the timer is rearmed. send_locker guards the schedule, instant_send_locker
 * the instant queue and server_locker the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Diagnostics;
using System.Timers;
using System.Net;
using System.Threading;
using System.Windows;

public class UdpConfig_Connect
{
    //打包数据
    public class UdpConfig_Pack
    {
        /// <summary>
        /// Taken from pack_cumulative when the pack is built, so ids rise from 0 in creation order;
        /// lookup and removal by id use it.
        /// </summary>
        public int pack_id;
        public string destip;
        public int port;
        /// <summary>
        /// sendtime is how many timer ticks a pack gets before it leaves send_buff; sendcount
        /// counts the ticks so far and is the value udp_pack_deal hands to the delegate.
        /// </summary>
        public int sendtime;
        public int sendcount;
        /// <summary>
        /// Wait in ms between repeat ticks. After each tick timemap is reset to this, so a pack
        /// made with timemap 10 and timemap_val 1000 fires after 10 ms and then every 1000 ms.
        /// </summary>
        public int timemap_val;
        /// <summary>
        /// Wait in ms before this pack's next tick, counted from when its timecount was last
        /// zeroed.
        /// </summary>
        public int timemap;
        /// <summary>
        /// Ms counted toward timemap; timemap minus timecount is the time left, which get_nextpack
        /// compares across packs. It is negative for a pack added between ticks.
        /// </summary>
        public int timecount;
        public string magic;
        public byte[] buff;
        public int length;
        public Udp_Pack_Delegate udp_pack_delegate;
        public Udp_Pack_ReceiveSuccess success_delegate;
        public void udp_pack_deal()
        {
            if (udp_pack_delegate != null)
            {
                udp_pack_delegate(sendcount);
            }
        }
    }

    private string localip;
    private int Port;
    private UdpClient server;
    /// <summary>
    /// Every scheduled pack that still has ticks to come.
    /// </summary>
    private List<UdpConfig_Pack> send_buff;
    /// <summary>
    /// The part of send_buff due at the next tick; it holds more than one pack when several tie for
    /// the least time left.
    /// </summary>
    private List<UdpConfig_Pack> send_list;
    /// <summary>
    /// Packets for the instant send thread, sent in the order they were queued.
    /// </summary>
    private List<UdpConfig_Pack> instant_send_list;

    int pack_cumulative;//打包ID产生

    //接收数据处理
    public delegate void Udp_Recv_Delegate(string destip, byte[] buff, int len);
    public Udp_Recv_Delegate udp_recv_delegate;

    Thread recv_thread;
    Thread instant_send_Thread;
    private bool recv_flag;

    //数据打包委托函数
    public delegate void Udp_Pack_Delegate(int sendtime);
    public delegate void Udp_Pack_ReceiveSuccess(UdpConfig_Pack pack, string destip = null, byte[] buff = null, int len = 0);//接收成功判断委托，destip=null表示直接通过sendIp收消息。反之则需要特殊对待

    private Object send_locker;
    private Object instant_send_locker;
    private Object server_locker;

    //发送时钟
    private System.Timers.Timer timer;
    /// <summary>
    /// The interval the timer was last armed with; timer_Elapsed adds exactly this to every pack's
    /// timecount, not the measured time.
    /// </summary>
    private int next_timerval;
    /// <summary>
    /// Measures the time since the timer was last armed, so a change between ticks can credit each
    /// pack with the time already gone.
    /// </summary>
    private Stopwatch stopwatch;

    //信号量和信号量状态
    private AutoResetEvent recvEvent;
    private AutoResetEvent sendEvent;

    private bool open_flag;

    public UdpConfig_Connect(string ip, int port)
    {
        localip = ip;
        Port = port;

        //指定ip端口
        IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(localip), port);
        try
        {
            // Binds to the given local address and port; a failure is written to the console and
            // the exception goes on to the caller.
            server = new UdpClient(endpoint);
        }
        catch (Exception e)
        {
            Console.Write("端口监听失败，可能已经被别的应用程序所占用!");
            throw e;
        }

        open_flag = true;

        //缓存数据结构
        send_buff = new List<UdpConfig_Pack>();
        send_list = new List<UdpConfig_Pack>();
        instant_send_list = new List<UdpConfig_Pack>();

        pack_cumulative = 0;

        //信号量初始化
        recvEvent = new AutoResetEvent(false);
        sendEvent = new AutoResetEvent(false);
        recv_flag = false;
        //接收数据启动
        recv_thread = new Thread(udp_recv_deal);
        recv_thread.Start();
        instant_send_Thread = new Thread(thread_udp_sendMethod);
        instant_send_Thread.Start();

        //初始化锁
        send_locker = new object();
        instant_send_locker = new object();
        server_locker = new object();

        //初始化时钟
        timer = new System.Timers.Timer();
        // One tick per Start: the handler restarts the timer itself after rescheduling.
        timer.AutoReset = false;
        timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        timer.Stop();

        stopwatch = new Stopwatch();
    }

    public void Close()
    {
        // Clearing open_flag ends both loops. The socket is closed and nulled under server_locker,
        // so it is not closed in the middle of a send, and later sends skip it.
        open_flag = false;
        timer.Close();
        stopwatch.Stop();
        recv_thread.Abort();
        lock (server_locker)
        {
            server.Close();
            server = null;
        }
    }

    //清空队列
    public void Clean_sendbuff()
    {
        // Drops every scheduled pack and halts the timer and stopwatch; the timer stays stopped
        // until creat_udp_pack adds a pack to the empty schedule.
        lock (send_locker)
        {
            send_buff.Clear();
            send_list.Clear();
            timer.Stop();
            stopwatch.Stop();
        }
    }

    //查找pack-id号
    private int search_by_pack_id(int pack_id)
    {
        // Linear scan that returns the index or -1; remove_pack and set_pack_timemap call it under
        // send_locker, so the index stays valid while they use it.
        for (int i = 0; i < send_buff.Count; i++)
        {
            if (send_buff.ElementAt(i).pack_id == pack_id)
            {
                return i;
            }
        }
        return -1;
    }

    //查找magic
    private int search_by_magic(string dest_ip, string magic)
    {
        for (int i = 0; i < send_buff.Count; i++)
        {
            if ((send_buff[i].destip == dest_ip) && (send_buff[i].magic == magic))
            {
                return i;
            }
        }
        return -1;
    }

    //移除等待列表
    public bool remove_pack(int pack_id)
    {
        lock (send_locker)
        {
            int index = search_by_pack_id(pack_id);
            if (index != -1)
            {
                send_list.Remove(send_buff[index]);
                send_buff.RemoveAt(index);

                //列表暂时为空
                if (send_buff.Count == 0)
                {
                    // With no pack left, the timer is halted instead of rearmed.
                    Clean_sendbuff();
                }
                else
                {
                    // The schedule is redone only when the removed pack was the whole of
                    // send_list; if other due packs remain, the armed timer still fits them.
                    if (send_list.Count == 0)
                    {
                        timer.Stop();
                        stopwatch.Stop();
                        // Each pack is credited with the ms since the timer was armed, before
                        // get_nextpack compares the time left. For example, if the timer was armed
                        // for 100 ms and the pack is removed after 40 ms, a pack with timemap 300
                        // and timecount 0 then has 260 ms left.
                        for (int i = 0; i < send_buff.Count; i++)
                        {
                            //更新数据
                            send_buff[i].timecount += (int)stopwatch.ElapsedMilliseconds;
                        }

                        get_nextpack();
                        next_timerval = send_list.First<UdpConfig_Pack>().timemap - send_list.First<UdpConfig_Pack>().timecount;
                        // A pack whose wait ran out before the tick was handled has zero or less
                        // left, so the interval is kept at 1 ms or more, as at the tick.
                        timer.Interval = next_timerval < 1 ? 1 : next_timerval;
                        timer.Start();
                        stopwatch.Reset();
                        stopwatch.Start();
                    }
                }
                return true;
            }
        }
        return false;
    }

    //移除等待列表
    public bool remove_pack(string magic)
    {
        bool ret = false;//没有找到标记
        lock (send_locker)
        {
            for (int i = 0; i < send_buff.Count; i++)
            {
                if (send_buff[i].magic == magic)
                {
                    send_list.Remove(send_buff[i]);
                    send_buff.RemoveAt(i);
                    // RemoveAt shifts later items down, so the scan restarts at index 0 after the
                    // loop's increment; every pack with this magic is removed, not only the first.
                    i = -1;//rollback
                    ret = true;
                }
            }

            //列表暂时为空
            if (send_buff.Count == 0)
            {
                Clean_sendbuff();
            }
            else
            {
                if (send_list.Count == 0)
                {
                    timer.Stop();
                    stopwatch.Stop();
                    for (int i = 0; i < send_buff.Count; i++)
                    {
                        //更新数据
                        send_buff[i].timecount += (int)stopwatch.ElapsedMilliseconds;
                    }

                    get_nextpack();
                    next_timerval = send_list.First<UdpConfig_Pack>().timemap - send_list.First<UdpConfig_Pack>().timecount;
                    timer.Interval = next_timerval < 1 ? 1 : next_timerval;
                    timer.Start();
                    stopwatch.Reset();
                    stopwatch.Start();
                }
            }
        }
        return ret;
    }

    //主要用于避免设备返回消息需要指定目的地址的情况。
    /*
    dest_ip：接收包地址，
    magic：指定某包
    destip：返回包地址
    */
    public bool remove_pack(string dest_ip, string magic, string destip = null, byte[] buff = null, int len = 0)
    {
        bool ret = false;//没有找到标记
        lock (send_locker)
        {
            for (int i = 0; i < send_buff.Count; i++)
            {
                // Both the magic and the destination must match, so equal magic values sent to
                // other devices stay queued.
                if ((send_buff[i].magic == magic) && (send_buff[i].destip == dest_ip))//目标地址相等
                {
                    //启用委托
                    if (send_buff[i].success_delegate != null)
                    {
                        //异步启动委托
                        send_buff[i].success_delegate.BeginInvoke(send_buff[i], destip, buff, len, null, send_buff[i]);
                    }
                    send_list.Remove(send_buff[i]);
                    send_buff.RemoveAt(i);
                    i = -1;//rollback
                    ret = true;
                }
            }

            //列表暂时为空
            if (send_buff.Count == 0)
            {
                Clean_sendbuff();
            }
            else
            {
                if (send_list.Count == 0)
                {
                    timer.Stop();
                    stopwatch.Stop();
                    for (int i = 0; i < send_buff.Count; i++)
                    {
                        //更新数据
                        send_buff[i].timecount += (int)stopwatch.ElapsedMilliseconds;
                    }

                    get_nextpack();
                    next_timerval = send_list.First<UdpConfig_Pack>().timemap - send_list.First<UdpConfig_Pack>().timecount;
                    timer.Interval = next_timerval < 1 ? 1 : next_timerval;
                    timer.Start();
                    stopwatch.Reset();
                    stopwatch.Start();
                }
            }
        }
        return ret;
    }

    //修改pack_id发送数据频率
    public bool set_pack_timemap(int pack_id, int timemap)
    {
        // A zero or negative wait becomes 1 ms, the least the timer is ever armed with here.
        if (timemap <= 0)
        {
            timemap = 1;
        }

        lock (send_locker)
        {
            int index = search_by_pack_id(pack_id);
            if (index != -1)
            {
                //列表更新
                timer.Stop();
                stopwatch.Stop();
                for (int i = 0; i < send_buff.Count; i++)
                {
                    // Other packs are credited the elapsed time, while the target starts a fresh
                    // wait, so the change counts from now. For example, timemap 500 set 120 ms
                    // after arming means the next send is 500 ms from now, not 380.
                    if (i != index)
                    {
                        //更新数据
                        send_buff[i].timecount += (int)stopwatch.ElapsedMilliseconds;
                    }
                    else
                    {
                        send_buff[i].timemap_val = timemap;
                        send_buff[i].timemap = timemap;
                        send_buff[i].timecount = 0;
                    }
                }

                //重新安排发送时间
                get_nextpack();
                next_timerval = send_list.First<UdpConfig_Pack>().timemap - send_list.First<UdpConfig_Pack>().timecount;
                timer.Interval = next_timerval < 1 ? 1 : next_timerval;
                timer.Start();
                stopwatch.Reset();
                stopwatch.Start();

                return true;
            }
        }
        return false;
    }

    public bool set_pack_timemap(string dest_ip, string magic, int timemap)
    {
        if (timemap <= 0)
        {
            timemap = 1;
        }

        lock (send_locker)
        {
            // Works as the id overload does, but finds the pack by destination and magic; only the
            // first match is changed.
            int index = search_by_magic(dest_ip, magic);
            if (index != -1)
            {
                //列表更新
                timer.Stop();
                stopwatch.Stop();
                for (int i = 0; i < send_buff.Count; i++)
                {
                    if (i != index)
                    {
                        //更新数据
                        send_buff[i].timecount += (int)stopwatch.ElapsedMilliseconds;
                    }
                    else
                    {
                        send_buff[i].timemap_val = timemap;
                        send_buff[i].timemap = timemap;
                        send_buff[i].timecount = 0;
                    }
                }

                //重新安排发送时间
                get_nextpack();
                next_timerval = send_list.First<UdpConfig_Pack>().timemap - send_list.First<UdpConfig_Pack>().timecount;
                timer.Interval = next_timerval < 1 ? 1 : next_timerval;
                timer.Start();
                stopwatch.Reset();
                stopwatch.Start();

                return true;
            }
        }
        return false;
    }

    //添加委托方法
    public bool set_pack_delegate(int pack_id, Udp_Pack_Delegate fun)
    {
        int index = search_by_pack_id(pack_id);
        if (index != -1)
        {
            // Replaces any delegates already on the pack, while add_pack_delegate combines with
            // them and remove_pack_delegate detaches one.
            send_buff[index].udp_pack_delegate = fun;
            return true;
        }
        return false;
    }

    //添加委托方法
    public bool add_pack_delegate(int pack_id, Udp_Pack_Delegate fun)
    {
        int index = search_by_pack_id(pack_id);
        if (index != -1)
        {
            send_buff[index].udp_pack_delegate += fun;
            return true;
        }
        return false;
    }

    //删除委托方法
    public bool remove_pack_delegate(int pack_id, Udp_Pack_Delegate fun)
    {
        int index = search_by_pack_id(pack_id);
        if (index != -1)
        {
            send_buff[index].udp_pack_delegate -= fun;
            return true;
        }
        return false;
    }

    //创建 udp 数据包，并加入待发队列，缓调用函数
    public int creat_udp_pack(string destip, int port, byte[] buff, int len, int sendtime, int timemap, int timemap_val, Udp_Pack_Delegate fun, string magic, Udp_Pack_ReceiveSuccess fun_success = null)
    {
        // Both waits are raised to at least 1 ms, so the timer interval set from timemap below is
        // never zero.
        if (timemap <= 0)
        {
            timemap = 1;
        }

        if (timemap_val <= 0)
        {
            timemap_val = 1;
        }

        UdpConfig_Pack pack = new UdpConfig_Pack();
        pack.destip = destip;
        pack.port = port;
        pack.sendtime = sendtime;
        pack.sendcount = 0;
        pack.timemap = timemap;
        pack.timemap_val = timemap_val;
        pack.timecount = 0;
        pack.udp_pack_delegate = fun;
        pack.success_delegate = fun_success;
        pack.magic = magic;
        pack.length = len;
        pack.buff = new byte[len];
        Array.Copy(buff, pack.buff, len);
        // Ids come from one counter shared with the instant overload of creat_udp_pack.
        pack.pack_id = pack_cumulative++;

        //加入队列。只要加锁发送数据，忽略 send 函数的异步性
        lock (send_locker)
        {
            // When packs are already scheduled, the stopwatch shows how long ago the timer was
            // armed; the new pack then either takes over the next tick or joins the queue.
            if (send_buff.Count > 0)
            {
                //修改发送时间
                stopwatch.Stop();
                long timecount = stopwatch.ElapsedMilliseconds;

                // The pack takes over when it falls due before the armed tick. Example: the timer
                // was armed for 100 ms and 30 ms are gone, leaving 70. A timemap of 50 takes over,
                // every other pack is credited 30 ms, and the timer is rearmed for 50.
                if (pack.timemap < next_timerval - timecount)
                {
                    {
                        timer.Stop();
                        for (int i = 0; i < send_buff.Count; i++)
                        {
                            //更新数据
                            send_buff[i].timecount += (int)timecount;
                        }

                        //加入最新的包
                        send_buff.Add(pack);

                        //重新安排发送时间
                        send_list.Clear();
                        send_list.Add(pack);
                        next_timerval = pack.timemap;
                        timer.Interval = next_timerval;
                        timer.Start();
                        stopwatch.Reset();
                        stopwatch.Start();
                    }
                }
                else
                {
                    // Otherwise its count starts at minus the elapsed time, because the next tick
                    // adds the full armed interval to every pack. With 100 armed, 30 gone and
                    // timemap 200, its count is 70 at the tick, which leaves 130.
                    pack.timecount = -(int)timecount;
                    //加入
                    send_buff.Add(pack);
                    // Start without Reset resumes the stopwatch, so it keeps measuring from the
                    // original arming.
                    stopwatch.Start();
                }
            }
            else
            {
                // The first pack in an empty schedule is due alone, after timemap ms.
                next_timerval = pack.timemap;
                send_buff.Add(pack);
                send_list.Clear();
                send_list.Add(pack);
                timer.Interval = next_timerval;
                timer.Start();
                stopwatch.Reset();
                stopwatch.Start();
            }
        }
        return pack.pack_id;
    }

    //信号量方式控制启动接收数据
    public void Start_recv()
    {
        // One Set releases the receive thread waiting on recvEvent; the flag check stops repeated
        // calls from signalling again.
        if (!recv_flag)
        {
            recv_flag = true;
            recvEvent.Set();
        }
    }

    //信号量方式控制终止接收数据
    public void Stop_recv()
    {
        // Only clears the flag: a Receive already waiting still delivers its datagram before the
        // thread waits on recvEvent again.
        if (recv_flag)
        {
            recv_flag = false;
        }
    }

    //udp接收线程
    private void udp_recv_deal()
    {
        int recvLen = 0;
        string destip = "";
        byte[] buff;

        //定义地址
        IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, Port);

        while (open_flag)
        {
            //recv_flag为true时候才接收数据
            if (!recv_flag)
            {
                recvEvent.WaitOne();//等待recv_flag的状态改变
            }

            // Only SocketException is caught, so after a socket error the loop simply tries again.
            try
            {
                if (server != null)
                {
                    // Receive blocks until a datagram arrives and fills ipEndPoint with its
                    // sender, whose address is passed on as destip.
                    buff = server.Receive(ref ipEndPoint);
                    
                    recvLen = buff.Length;
                    destip = ipEndPoint.Address.ToString();

                    if (buff != null)
                    {
                        if (recvLen > 0)
                        {
                            //解开数据
                            udp_recv_delegate(destip, buff, recvLen);
                        }
                    }
                }
            }
            catch (SocketException)
            {
                
            }
        }
    }

    //立刻发送udp数据
    public int creat_udp_pack(string destip, int port, byte[] buff, int len)
    {
        // Builds a one-shot pack with no delay and queues it for thread_udp_sendMethod, outside
        // the timer schedule; the bytes are copied, so the caller may reuse buff.
        UdpConfig_Pack pack = new UdpConfig_Pack();
        pack.destip = destip;
        pack.port = port;
        pack.sendtime = 1;
        pack.sendcount = 0;
        pack.timemap = 0;
        pack.timemap_val = 0;
        pack.timecount = 0;
        pack.udp_pack_delegate = null;
        pack.magic = null;
        pack.length = len;
        pack.buff = new byte[len];
        Array.Copy(buff, pack.buff, len);
        pack.pack_id = pack_cumulative++;

        //加入队列。只要加锁发送数据，忽略 send 函数的异步性
        lock (instant_send_locker)
        {
            instant_send_list.Add(pack);
        }

        return pack.pack_id;
    }    

    //立刻发送数据线程，依靠加锁解决问题
    private void thread_udp_sendMethod()
    {
        while (open_flag)
        {
            // Packets go out one per loop in the order they were queued. The head is removed only
            // after it was sent, or after its send failed.
            if (instant_send_list.Count > 0)
            {
                // A destination that is not an IP address, or a send that fails, loses only this
                // packet: it has no retry, and the thread goes on with the next one.
                try
                {
                    //调用udp发送数据
                    IPAddress ip = IPAddress.Parse(instant_send_list[0].destip);
                    IPEndPoint endpoint = new IPEndPoint(ip, instant_send_list[0].port);

                    lock (server_locker)
                    {
                        if (server != null)
                        {
                            server.Send(instant_send_list[0].buff, instant_send_list[0].length, endpoint);
                        }
                    }
                }
                catch (Exception)
                {
                }

                lock (instant_send_locker)
                {
                    instant_send_list.RemoveAt(0);
                }
            }
            else
            {
                //睡眠，释放CPU资源
                Thread.Sleep(10);
            }
        }
    }

    //查找下一个等待最近的发送的包
    private void get_nextpack()
    {
        // Gathers into send_list every pack tied for the least time left, timemap minus timecount;
        // for example, left times of 40, 25 and 25 give the last two. It reads send_buff's first
        // item, and each caller calls it only while send_buff has packs.
        send_list.Clear();
        // The loop's first pass adds this first pack through the equal branch.
        int nexttimemap = send_buff.ElementAt(0).timemap - send_buff.ElementAt(0).timecount;
        for (int index = 0; index < send_buff.Count; index++)
        {
            if (send_buff.ElementAt(index).timemap - send_buff.ElementAt(index).timecount < nexttimemap)
            {
                nexttimemap = send_buff.ElementAt(index).timemap - send_buff.ElementAt(index).timecount;
                send_list.Clear();
                send_list.Add(send_buff.ElementAt(index));
            }
            else if ((send_buff.ElementAt(index).timemap - send_buff.ElementAt(index).timecount) == nexttimemap)
            {
                send_list.Add(send_buff.ElementAt(index));
            }
        }
    }

    //发送数据，时钟线程
    private void timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // The timer does not repeat; it is rearmed below only while packs remain.
        timer.Stop();
        IPAddress ip;
        IPEndPoint endpoint;
        List<UdpConfig_Pack> send_clone_list = new List<UdpConfig_Pack>();
        
        //复制发送队列
        lock (send_locker)
        {
            //更新发送队列
            for (int i = 0; i < send_buff.Count; i++)
            {
                // Crediting every pack with the armed interval brings each due pack's timecount up
                // to its timemap.
                send_buff[i].timecount += next_timerval;
            }
            for (int i = 0; i < send_list.Count; i++)
            {
                //修改发送计数
                send_list[i].sendcount++;
                send_clone_list.Add(send_list[i]);

                // A pack that has had all its ticks leaves send_buff; any other pack waits
                // timemap_val from now.
                if (send_list[i].sendcount >= send_list[i].sendtime)
                {
                    //需要删除
                    send_buff.Remove(send_list[i]);
                }
                else
                {
                    //下一次重新计算
                    send_list[i].timemap = send_list[i].timemap_val;
                    send_list[i].timecount = 0;
                }
            }
            //重新安排发送时间
            if (send_buff.Count > 0)
            {
                get_nextpack();
                next_timerval = send_list.First().timemap - send_list.First().timecount;
                // Packs whose wait already ran out would give zero or less, so the interval is
                // kept at 1 ms or more.
                timer.Interval = next_timerval < 1 ? 1 : next_timerval;
                timer.Start();
                stopwatch.Reset();
                stopwatch.Start();
            }
            else
            {
                timer.Stop();
            }
        }

        // Sending works on the copied list after send_locker is released, so socket calls do not
        // hold up the schedule; server_locker alone orders them against Close and the instant
        // thread.
        for (int i = 0; i < send_clone_list.Count; i++)
        {
            //发送数据
            if (send_clone_list[i].sendcount < send_clone_list[i].sendtime)
            {
                // A destination that is not an IP address, or a send that fails, skips this send
                // only: the delegate still runs, and so do the other packs of this tick.
                try
                {
                    //调用udp发送数据
                    ip = IPAddress.Parse(send_clone_list[i].destip);
                    endpoint = new IPEndPoint(ip, send_clone_list[i].port);

                    lock (server_locker)
                    {
                        if (server != null)
                        {
                            server.Send(send_clone_list[i].buff, send_clone_list[i].length, endpoint);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Runs after the send attempt, with a count that includes this tick.
                send_clone_list[i].udp_pack_deal();
            }
            else
            {
                //执行函数
                send_clone_list[i].udp_pack_deal();
            }
        }
    }
}
