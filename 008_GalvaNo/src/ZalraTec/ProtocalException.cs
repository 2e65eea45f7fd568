/*
 * Thrown by the protocol clients when a head or address array has the wrong length.
 */
using System;

namespace ZalraTec
{
    public class ProtocalException : Exception
    {
        public ProtocalException(string message)
            : base(message)
        {
        }
    }
}
