/*
 * Holds the state of one resource transfer to a device. It records the endpoint and raw address,
 * the transfer stage, the resource kind, identifiers, file path, size limit, resolution and
 * format. It also stores a creation timestamp.
 */
using System;
using System.Net;

namespace GalvaNo.UpdateProtocol
{
    public class ResourceState
    {
        public IPEndPoint DstEndPoint { get; set; }

        public byte[] dstAddr;

        public StateType State { get; set; }

        public ResourceType ResourceType { get; set; }

        public int CID { get; set; }

        public int FileId { get; set; }

        public string FilePath { get; set; }

        public int SizeMax { get; set; }

        public struct ResolutionStruct
        {
            public int w;
            public int h;
        }

        public ResolutionStruct Resolution;

        public ResourceFormat Format { get; set; }

        public enum ResourceFormat
        {
              JPEG_YUV422 = 0x00,
        }

        public enum StateType
        {
            Ask,
            Prepare,
            Start,
            Suspend,
            Finlish,
        }

        public ResourceState()
        {
            // ResolutionStruct is a value type, so this only sets w and h to zero, which they
            // already are.
            Resolution  = new ResolutionStruct();
        }

        /// <summary>
        /// Taken in UTC ticks of 100 ns when the object is constructed. Elapsed time is
        /// DateTime.UtcNow.Ticks minus startTick.
        /// </summary>
        public long startTick = DateTime.UtcNow.Ticks;
    }
}
