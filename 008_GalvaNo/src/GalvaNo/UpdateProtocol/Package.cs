/*
 * Holds one update-protocol message as a payload with function and command codes; the source and
 * destination addresses are public fields assigned apart from the constructor.
 */
namespace GalvaNo.UpdateProtocol
{
    public class Package
    {
        private int funCode;
        private int commandCode;
        private byte[] data;

        public byte[] SrcAddr;
        public byte[] DstAddr;

        public Package(byte[] data, int funCode, int commandCode)
        {
            this.funCode = funCode;
            this.commandCode = commandCode;
            this.data = data;
        }

        /// <summary>
        /// Packs both codes into one value, funCode in the high byte: funCode 0x01 and commandCode
        /// 0x02 give 0x0102.
        /// </summary>
        public int Command
        {
            get
            {
                return (funCode << 8) + commandCode;
            }
        }

        public int FunCode
        {
            get
            {
                return funCode;
            }
        }

        public int CommandCode
        {
            get
            {
                return commandCode;
            }
        }

        /// <summary>
        /// Returns the array given to the constructor itself, not a copy.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return data;
            }
        }
    }
}
