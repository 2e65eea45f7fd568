/*
 * Abstract base with no state that declares two CreatUdpBuff overloads, which differ only by a
 * trailing int sequence parameter; subclasses must implement both.
 */
namespace ManagerCenter.Data
{
    public abstract class UdpBuffBase
    {
        public abstract void CreatUdpBuff(byte[] sendBuff,
            int datalength, string remoteIP, int Port, int sendnum, int delaytime);

        public abstract void CreatUdpBuff(byte[] sendBuff,
            int datalength, string remoteIP, int Port, int sendnum, int delaytime, int sequence);

        protected UdpBuffBase()
        { }
    }
}
