using System;
using System.Collections.Generic;
using System.Net;
using ManagerCenter.Cls;
using PrivaLor.ComEnum;
using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool;
using PrivaLor.Model;

namespace PrivaLor
{
    /// <summary>
    /// Settings the whole tool shares, and the 42-byte head of the UDP 8300 protocol. ManagerCenter.Header
    /// builds the head (008's CommandHead layout); its destination address is the device ID that the
    /// device's IP stands for under the intercom IP arithmetic (ipid.Change_IPToID).
    /// </summary>
    public class Header
    {
        public static Header header = new Header();
        public static string localIp;
        public static string FileLanguagePath = AppDomain.CurrentDomain.BaseDirectory + "language.txt";
        public static LanguageTypeEnum LanguageType;
        public static bool Romote_CompareHeaderEnable;
        public static List<UpdateConfigModel> VS802UpdateConfigModel = new List<UpdateConfigModel>();
        public static List<OtherNameModel> OtherNameModelList = new List<OtherNameModel>();

        /// <summary>len is the payload length, without the head.</summary>
        public byte[] CommonDataHead(string ip, byte cmdMain, byte cmdSub, short len)
        {
            return new ManagerCenter.Header().CommonDataHead(IPToID(ip), cmdMain, cmdSub, (short)(len + 42));
        }

        public Equipment Change_IPToEquip(string ip)
        {
            byte[] id = IPToID(ip);
            return new Equipment(id[0].ToString("D2") + BitConverter.ToString(id, 1).Replace("-", "")) { IP = ip };
        }

        private static byte[] IPToID(string ip)
        {
            lock (header)
            {
                new ipid().Change_IPToID(IPAddress.Parse(ip).GetAddressBytes());
                return (byte[])WelnonorCMD.DestAdd_H.Clone();
            }
        }
    }
}
