/*
 * Sends three short card commands to a device over UDP and reports whether a reply arrived in
 * time. Each method copies a 42-byte header from Header.header.CommonDataHead into a buffer and
 * appends a small payload carrying the card type. It then hands the buffer to
 * Send_Message.CreatUdpBuff together with a success callback. That callback sets a captured flag
 * and signals a ManualResetEvent, which the method waits on for up to its timeout before returning
 * the flag, so false means no reply was reported within that many milliseconds.
 */
using System;
using System.Threading.Tasks;
using PrivaLor;

namespace PrivaLor.Server
{
    public class CardCommandServer
    {
        /// <summary>
        /// 发送清除卡片数据
        /// </summary>
        /// <param name="cardType">卡片类型</param>
        /// <param name="remoteIp">远程地址</param>
        /// <returns></returns>
        public async Task<bool> CardEmptyAsync(int cardType, string remoteIp, int timeout = 3000)
        {
            // The payload is 3 bytes at offset 42: two fixed bytes then the card type, so 45 bytes
            // in total are sent, and the header declares those 3.
            byte[] CommonHead = new byte[42];
            // Only the first 45 bytes are passed to CreatUdpBuff; the rest of the 1520-byte buffer
            // stays zero.
            byte[] sendBuff = new byte[1520];
            CommonHead = Header.header.CommonDataHead(remoteIp, 0x04, 0x04, 3);
            Array.Copy(CommonHead, sendBuff, 42);
            sendBuff[42] = Convert.ToByte(0x01);
            sendBuff[43] = Convert.ToByte(0x00);
            sendBuff[44] = Convert.ToByte(cardType);
            // The success callback writes this before setting the event, so once WaitOne returns
            // because of the signal, the value read afterwards is true.
            bool state = false;
            using (System.Threading.ManualResetEvent ewh = new System.Threading.ManualResetEvent(false))
            {
                Send_Message.Udp_Pack_Delegate fun = (sendtime) =>
                {
                    if (sendtime == 4)
                    {
                    }
                };
                // Any reported reply counts as success; its contents are only logged, never
                // checked.
                Send_Message.Udp_Pack_ReceiveSuccess fun_success = (pack, destip, buff, len) =>
                {
                    state = true;
                    ewh.Set();
                    LogWrite.Add_log_common("命令执行: destip=" + pack.remoteHost + ",magic=" + pack.magic + ",");
                };
                // The 45 bytes sent are the header plus the three payload bytes, and both
                // callbacks are passed along with them.
                Send_Message.CreatUdpBuff(sendBuff, 45, remoteIp, 8300, 3, 5000, 0, fun, fun_success);

                // The wait runs on a pool thread so the awaiting caller is not blocked. WaitOne
                // returns after timeout milliseconds without a signal, which leaves state false.
                await Task.Run(() =>
                {
                    // 最多等待timeout毫秒
                    ewh.WaitOne(timeout);
                });
            }
            // false covers both no reply at all and a reply that came after the wait ended.
            return state;
        }

        /// <summary>
        /// 读取门禁卡号
        /// </summary>
        /// <param name="cardType">卡片类类型</param>
        /// <param name="remoteIp">远程IP</param>
        /// <returns></returns>
        public async Task<bool> ReadDoorCardAsync(int cardType, string remoteIp, int timeout = 1500)
        {
            byte[] CommonHead = new byte[42];
            byte[] sendBuff = new byte[100];
            // Command 0x04/0x10 declares a 1-byte payload: only the card type follows the header.
            CommonHead = Header.header.CommonDataHead(remoteIp, 0x04, 0x10, 1);
            Array.Copy(CommonHead, sendBuff, 42);
            sendBuff[42] = Convert.ToByte(cardType);
            bool state = false;
            using (System.Threading.ManualResetEvent ewh = new System.Threading.ManualResetEvent(false))
            {
                Send_Message.Udp_Pack_Delegate fun = (sendtime) =>
                {
                    if (sendtime == 4)
                    {
                    }
                };
                Send_Message.Udp_Pack_ReceiveSuccess fun_success = (pack, destip, buff, len) =>
                {
                    state = true;
                    ewh.Set();
                    LogWrite.Add_log_common("命令执行: destip=" + pack.remoteHost + ",magic=" + pack.magic + ",");
                };
                // 43 bytes go out: the 42-byte header and the card type.
                Send_Message.CreatUdpBuff(sendBuff, 43, remoteIp, 8300, 2, 3000, 0, fun, fun_success);
                // Same wait as CardEmptyAsync, but with a default of 1500 ms.
                await Task.Run(() =>
                {
                    // 最多等待timeout毫秒
                    ewh.WaitOne(timeout);
                });
            }
            return state;
        }

        /// <summary>
        /// 读取名单
        /// </summary>
        /// <param name="cardType">卡片类类型</param>
        /// <param name="remoteIp">远程IP</param>
        /// <returns></returns>
        public async Task<bool> ReadNameListAsync(int cardType, string remoteIp, int timeout = 1000)
        {
            byte[] CommonHead = new byte[42];
            byte[] sendBuff = new byte[100];
            // Same layout as ReadDoorCardAsync except for the command byte 0x13 and a default wait
            // of 1000 ms.
            CommonHead = Header.header.CommonDataHead(remoteIp, 0x04, 0x13, 1);
            Array.Copy(CommonHead, sendBuff, 42);
            sendBuff[42] = Convert.ToByte(cardType);
            bool state = false;
            using (System.Threading.ManualResetEvent ewh = new System.Threading.ManualResetEvent(false))
            {
                Send_Message.Udp_Pack_Delegate fun = (sendtime) =>
                {
                    if (sendtime == 4)
                    {
                    }
                };
                // A reply only sets the flag; nothing is read from buff here.
                Send_Message.Udp_Pack_ReceiveSuccess fun_success = (pack, destip, buff, len) =>
                {
                    state = true;
                    ewh.Set();
                    LogWrite.Add_log_common("命令执行: destip=" + pack.remoteHost + ",magic=" + pack.magic + ",");
                };
                Send_Message.CreatUdpBuff(sendBuff, 43, remoteIp, 8300, 2, 3000, 0, fun, fun_success);
                await Task.Run(() =>
                {
                    // 最多等待timeout毫秒
                    ewh.WaitOne(timeout);
                });
            }
            return state;
        }
    }
}
