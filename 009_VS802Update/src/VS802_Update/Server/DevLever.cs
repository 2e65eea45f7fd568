/*
 * Declares the public class DevLever, which has no members.
 */
using static VS802_Update.Cls.Dev;

namespace VS802_Update.Server
{
    public class DevLever
    {
    }
}
