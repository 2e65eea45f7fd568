/*
 * Pairs a DEV_TYPE value with a display name.
 */
using System;
using static VS802_Update.Cls.Dev;

namespace VS802_Update.Models
{
    public class DevTypeInfo
    {
        public DEV_TYPE Type { get; set; }
        public string Name { get; set; }
    }
}
