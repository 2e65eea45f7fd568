/*
 * Builds UdpBufferModel send records from JSON text or raw bytes, copying the payload into a fixed
 * 1520-byte buffer and keeping its text and parsed BaseModel beside the send limit, delay and
 * callbacks.
 */
using lib_sip_upgrade.Model;
using Newtonsoft.Json;
using System;
using System.Text;

namespace lib_sip_upgrade.Common
{
    public class CommBase
    {
        public CommBase() { }

        /// <summary>
        /// JSON overload: encodes the text as UTF-8 and fixes the send limit at 3, with no
        /// callbacks; resendTime defaults to Constant.UdpFrameTimeout, 500.
        /// </summary>
        public UdpBufferModel CreatUdpBuff(string ip, int port, string json, string magic, string opNote, int resendTime = Constant.UdpFrameTimeout)
        {
            var sendBuf = Encoding.UTF8.GetBytes(json);
            return CreatUdpBuff(sendBuf, sendBuf.Length, ip, port, 3, resendTime, 0, magic, null, null);
        }

        public UdpBufferModel CreatUdpBuff(byte[] sendBuff, int datalength, string remoteIP, int Port, int sendnum, int delaytime, int sequence, string magic, UdpDelegate fun, UdpReceiveSuccess fun_success)
        {
            UdpBufferModel model = new UdpBufferModel();
            try
            {
                model.sendNum = 0;
                model.remoteHost = remoteIP;
                model.port = Port;
                model.buf = new byte[1520];
                // A payload longer than 1520 bytes makes Array.Copy throw, and non-JSON text
                // throws at deserialization; either way the catch returns the model with only the
                // fields set before the throw.
                Array.Copy(sendBuff, 0, model.buf, 0, datalength);
                model.bufStr = Encoding.UTF8.GetString(sendBuff);
                model.bufObj = JsonConvert.DeserializeObject<BaseModel<object>>(model.bufStr);
                model.nLength = datalength;
                model.sendNumMax = sendnum;
                model.timemap = delaytime;
                model.timemapcount = delaytime;
                model.udpDelegate = fun;
                model.successDelegate = fun_success;
                model.magic = magic;
                return model;
            }
            catch (Exception)
            {
                return model;
            }
        }
    }
}
