/*
 * Fixed protocol sizes and port: a ten-byte public head, six-byte addresses and an eight-byte
 * cipher match CommandHead's default field lengths, and 8300 is the command port.
 */
using GalvaNo.Data;

namespace ZalraTec
{
    static class ProtocolConf
    {
        
        public const int VS801ProtocalHeadLen = 10;                         //10个字节 构成的管理系统搜索时的公共头文件：包括Magic(JALRATIX)，FactoryTag（厂家代码），FirmwareVer（固件版本）
        public const int VS801ProtocalAddrLen = 6;
        public const int VS801ProtocalCipherLen = 8;
        public const int VS801ProtocalCommanPort = 8300;
    }
}
