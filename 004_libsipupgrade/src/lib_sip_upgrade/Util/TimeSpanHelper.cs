using System;

namespace lib_sip_upgrade.Util
{
    public class TimeSpanHelper
    {
        /// <summary>
        /// 时间戳: Unix time in milliseconds, for the frame's timestamp.
        /// </summary>
        public long GetTimeSpanReturnInt64()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
