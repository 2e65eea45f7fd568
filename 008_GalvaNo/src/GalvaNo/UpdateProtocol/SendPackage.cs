/*
 * Extends Package with public fields for a destination endpoint, resend counters and interval, an
 * auto-stop flag, a byte buffer and a tick value. The constructor passes data, function code and
 * command code to Package unchanged.
 */
using System.Net;

namespace GalvaNo.UpdateProtocol
{
    class SendPackage : Package
    {
        public IPEndPoint dstPoint;
        public int reSendTimes;
        public int reSendCount;

        public int reSendSpanTicks;
        public bool autoStop;
        public byte[] packBuffer;
        public long ticks;


        public SendPackage(byte[] data, int funCode, int commandCode)
            : base(data, funCode, commandCode)
        { }
    }
}
