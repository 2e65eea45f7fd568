/*
 * Models a signed JSON message, with factories for outgoing requests and a parser that accepts
 * incoming packs only when their signature matches. A request payload is a hex string: a 4-byte
 * big-endian service id, a "01" byte, a 2-byte big-endian body length, then the UTF-8 body, which
 * GetServiceId and GetPlayload read back. ToString computes the signature while writing the JSON
 * through MyJson. A static counter gives session and data ids to every instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PrivaLor.Model
{
    public class UpdateSearchPack
    {
        public int dataFlow { get; set; }    // 数据流方向
        public long sessionId { get; set; }  // 会话ID
        public int code { get; set; }        // 错误码
        public string message { get; set; }  // 错误消息
        public int tenantId { get; set; }    // 租户id
        public string version { get; set; }  // 网络协议版本
        public string signMethod { get; set; } // 加密方式
        public string signature { get; set; }  // 加密字符串
        public long timestamp { get; set; }    // 操作时间戳
        public long dataId { get; set; }       // 操作流水号
        public int type { get; set; }          // 数据类型
        public long deviceId { get; set; }     // 设备ID

        public int length { get; set; }        // 云包体长度
        public string payload { get; set; }    // 云包体数据

        /// <summary>
        /// Hashes the text's bytes in the system default encoding and returns 32 lowercase hex
        /// characters, two per hash byte. Callers uppercase both the input and the output.
        /// </summary>
        public static string GenerateMD5(string txt)
        {
            using (MD5 mi = MD5.Create())
            {
                byte[] buffer = System.Text.Encoding.Default.GetBytes(txt);
                byte[] newBuffer = mi.ComputeHash(buffer);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < newBuffer.Length; i++)
                {
                    sb.Append(newBuffer[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Each constructed pack takes two consecutive values from this counter: the first gets
        /// sessionId 0 and dataId 1, the next gets 2 and 3.
        /// </summary>
        static long gobalId;
        long utcStart;

        public UpdateSearchPack()
        {
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            start = start.ToUniversalTime();
            // Dividing ticks by 10000 gives milliseconds. Subtracting the Unix epoch expressed in
            // milliseconds then makes timestamp the number of milliseconds since that epoch.
            utcStart = start.Ticks/10000;
            
            version = "1.0.1";
            signMethod = "md5";
            sessionId = gobalId++;
            dataId = gobalId++;
            tenantId = 556677;
            DateTime now = DateTime.UtcNow;
            timestamp = now.Ticks / 10000 - utcStart;
            type = 4;
            deviceId = 0;
        }

        public override string ToString()
        {
            MyJson json = new MyJson();
            json.AddItem("dataFlow", dataFlow);
            json.AddItem("sessionId", sessionId);
            // Code and message are written only when dataFlow is non-zero, which Ack sets to 1.
            if (dataFlow != 0)
            {
                json.AddItem("code", code);
                json.AddItem("message", message);
            }
            json.AddItem("tenantId", tenantId);
            json.AddItem("version",version);
            json.AddItem("signMethod", signMethod);

            // The fields are joined in this fixed order with no separators, then uppercased. For
            // example, tenantId 556677, version 1.0.1, method md5, timestamp T, dataId 1, deviceId
            // 0, type 4, length 0 and an empty payload give "5566771.0.1MD5", then T, then "1040".
            // The written signature is always recomputed here, and the signature property is never
            // read.
            string src = tenantId.ToString() + version + signMethod
                + timestamp.ToString() + dataId.ToString() + deviceId.ToString() + type.ToString()
                + length.ToString()+payload;

            json.AddItem("signature", GenerateMD5(src.ToUpper()).ToUpper());
            json.AddItem("timestamp", timestamp);
            json.AddItem("dataId", dataId);
            json.AddItem("type", type);
            json.AddItem("deviceId", deviceId);
            json.AddItem("length", length);
            json.AddItem("payload", payload);
            return json.ToString();
        }

        public bool CheckSignature()
        {
            string src = tenantId.ToString() + version + signMethod
                + timestamp.ToString() + dataId.ToString() + deviceId.ToString() + type.ToString()
                + length.ToString() + payload;
            // Builds the same source string as ToString and compares it with ordinal string
            // equality, so a received signature must be uppercase hex to match.
            string hash = GenerateMD5(src.ToUpper()).ToUpper();
            if (hash == signature)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// start and len count bytes. Byte j is parsed from the two hex characters at positions 2j
        /// and 2j+1 of payload. A null payload gives null.
        /// </summary>
        byte[] GetPlayloadByte(int start,int len)
        {
            if (payload != null)
            {
                byte[] r = new byte[len];
                for (int i = 0,j=start; j < payload.Length && i < len;j++)
                {
                    r[i++] = Convert.ToByte(payload[j * 2].ToString() + payload[j * 2 + 1].ToString(), 16);
                }
                return r;
            }
            return null;
        }

        public int GetServiceId()
        {
            byte[] b = GetPlayloadByte(0, 4);
            if (b != null)
            {
                // Reads the first four bytes most significant first, the inverse of
                // GetIntString(int): a payload beginning "000186a0" gives 100000. Returns 0 when
                // payload is null.
                return b[3] + (b[2] << 8) + (b[1] << 16) + (b[0] << 24);
            }
            return 0;
        }

        public string GetPlayload()
        {
            // Skips the 7-byte header (4 bytes of service id, 1 fixed byte, 2 bytes of length) and
            // decodes the rest as UTF-8. length is the total byte count, so a value of 7 or less
            // returns null.
            if (length > 7)
            {
                byte[] r = GetPlayloadByte(7,length-7);
                if (r != null)
                {
                    return Encoding.UTF8.GetString(r);
                }
            }
            return null;
        }

        public static UpdateSearchPack GetProtocolPack(string json)
        {
            try
            {
                // Any exception, including malformed JSON or a null result, is swallowed and
                // yields null, as does a signature mismatch.
                UpdateSearchPack cp = JsonConvert.DeserializeObject<UpdateSearchPack>(json);
                if (cp.CheckSignature())
                {
                    return cp;
                }
            }
            catch
            {
            }

            return null;
        }

        private static string GetIntString(int val)
        {
            byte[] arr = new byte[4];

            // Writes the value most significant byte first as 8 lowercase hex characters; 100000
            // becomes "000186a0".
            arr[3] = (byte)(val & 0xFF);
            arr[2] = (byte)((val>>8) & 0xFF);
            arr[1] = (byte)((val >> 16) & 0xFF);
            arr[0] = (byte)((val >> 24) & 0xFF);

            string r = "";
            foreach (byte i in arr)
            {
                r += Convert.ToString(i, 16).PadLeft(2, '0');
            }
            return r;
        }

        private static string GetIntString(short val)
        {
            byte[] arr = new byte[2];

            // Uses the same big-endian form in 4 hex characters. Callers cast the body length to
            // short, so only its low 16 bits survive; 40000 gives "9c40".
            arr[1] = (byte)(val & 0xFF);
            arr[0] = (byte)((val >> 8) & 0xFF);

            string r = "";
            foreach (byte i in arr)
            {
                r += Convert.ToString(i, 16).PadLeft(2, '0');
            }
            return r;
        }

        public static UpdateSearchPack GetSeachDev(string customerId,string deviceType)
        {
            try
            {
                UpdateSearchPack r = new UpdateSearchPack();
                r.dataFlow = 0;
                MyJson mj = new MyJson();
                mj.AddItem("customerId", customerId);
                mj.AddItem("deviceType", deviceType);
                string s = mj.ToString();
                byte[] arr = Encoding.UTF8.GetBytes(s);
                // The header is service id 100000, the fixed "01" byte and the body length,
                // followed by the MyJson body bytes as hex.
                string plyload = GetIntString(100000)+ "01"+GetIntString((short)arr.Length).PadLeft(4, '0');
                foreach (byte i in arr)
                {
                    plyload += Convert.ToString(i, 16).PadLeft(2, '0');
                }
                // length counts payload bytes including the header: a 40-byte body gives 14 + 80 =
                // 94 hex characters and a length of 47.
                r.length = plyload.Length / 2;
                r.payload = plyload;
                return r;
            }
            catch
            {
                return null;
            }
        }

        public static UpdateSearchPack StartUpgrade(int taskId, long devId, string url, string softwareVer, string md5)
        {
            try
            {
                UpdateSearchPack r = new UpdateSearchPack();
                r.dataFlow = 0;
                // The body is JSON array text built by concatenation, with numbers written bare
                // and the three strings wrapped in quotes as given. It is sent under service id
                // 100001.
                string s = "[" + taskId.ToString()+","+devId.ToString()+",\""+url+ "\",\""+softwareVer+"\",\""+md5+"\"]";
                byte[] arr = Encoding.UTF8.GetBytes(s);
                string plyload = GetIntString((int)100001) + "01" + GetIntString((short)arr.Length);
                foreach (byte i in arr)
                {
                    plyload += Convert.ToString(i, 16).PadLeft(2, '0');
                }
                r.length = plyload.Length / 2;
                r.payload = plyload;
                return r;
            }
            catch
            {
                return null;
            }
        }
        public static UpdateSearchPack GetProcess(long devId,string softwareVer)
        {
            try
            {
                UpdateSearchPack r = new UpdateSearchPack();
                r.dataFlow = 0;
                string s = "["  + devId.ToString() + ",\"" + softwareVer + "\"]";
                byte[] arr = Encoding.UTF8.GetBytes(s);
                string plyload = GetIntString((int)100002) + "01" + GetIntString((short)arr.Length);
                foreach (byte i in arr)
                {
                    plyload += Convert.ToString(i, 16).PadLeft(2, '0');
                }
                r.length = plyload.Length / 2;
                r.payload = plyload;
                return r;
            }
            catch
            {
                return null;
            }
        }

        public static UpdateSearchPack Ack(long sessionId,int code)
        {
            try
            {
                UpdateSearchPack r = new UpdateSearchPack();
                // dataFlow 1 makes ToString include code and message, sessionId echoes the
                // request's id, and the empty payload gives length 0. The constructor still
                // consumes two counter values.
                r.dataFlow = 1;
                r.sessionId = sessionId;
                r.code = code;
                r.length = 0;
                r.payload = "";
                return r;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Writes a JSON object from parallel name and value lists kept in call order. String values
    /// are quoted as given, numbers are written bare, and duplicate names are kept.
    /// </summary>
    class MyJson
    {
        List<string> nameList = new List<string>();
        List<string> valueList = new List<string>();
        public void AddItem(string item,string value)
        {
            nameList.Add(item);
            valueList.Add("\""+value+"\"");
        }

        public void AddItem(string item, int value)
        {
            nameList.Add(item);
            valueList.Add(value.ToString());
        }

        public void AddItem(string item, ulong value)
        {
            nameList.Add(item);
            valueList.Add(value.ToString());
        }
        public void AddItem(string item, long value)
        {
            nameList.Add(item);
            valueList.Add(value.ToString());
        }

        public override string ToString()
        {
            // Pairs are joined with commas and newlines in insertion order; with no items the
            // result is a pair of braces separated by two newlines.
            string json = "{\n";
            for (int i = 0; i < nameList.Count && i < valueList.Count; i++)
            {
                if (i != 0)
                {
                    json += ",\n";
                }
                json += "\"" + nameList[i] + "\":" + valueList[i];
            }
            json += "\n}";
            return json;
        }
    }
}
