/*
 * Two-byte command values for the resource exchange; each fits CommandHead.command, so 0x2010 is
 * sent as bytes 0x20 then 0x10.
 */
namespace GalvaNo.UpdateProtocol
{
    class PushResource_OrderCode
    {
        public const int ResourceAskCommand = 0x2010;
        public const int ResourceAskAnswer = 0x2090;
        public const int ResourceStaAnswer = 0x2011;
    }
}
