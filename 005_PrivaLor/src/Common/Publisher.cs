/*
 * Process-wide singleton that relays text messages to every handler subscribed to
 * ExecuteInfoEvent.
 */
namespace PrivaLor.Common
{
    public class Publisher
    {
        private static Publisher instance;
        private static readonly object lockPublisher = new object();
        /// <summary>
        /// Lazy double-checked creation: the lock is taken only while the instance is still null.
        /// </summary>
        public static Publisher Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockPublisher)
                    {
                        if (instance == null)
                        {
                            instance = new Publisher();
                        }
                    }
                }
                return instance;
            }
        }
        //定义内部委托(绑定的是函数名)
        public delegate void ExecuteInfoEventHandler(string message);
        //定义观察者中的委托(绑定的是函数指针)
        public event ExecuteInfoEventHandler ExecuteInfoEvent;
        /// <summary>
        /// Calls every subscriber synchronously on the caller's thread; with no subscriber, the
        /// message is dropped.
        /// </summary>
        public void ExecuteInfo(string msg)
        {
            if (ExecuteInfoEvent != null)
            {
                //调用观察者中的委托 (每一个观察者中的委托绑定的函数进行执行)
                ExecuteInfoEvent(msg);
            }
        }
    }
}
