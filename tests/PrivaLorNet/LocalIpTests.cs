using System.Net;
using System.Net.Sockets;
using System.Reflection;
using PrivaLor;
using PrivaLor.Server;
using Xunit;

namespace Intercom.Tests.PrivaLorNet
{
    public class LocalIpTests
    {
        /// <summary>cboLocalIP sets Header.localIp; the UDP 8300 commands after it leave from the address chosen.</summary>
        [Fact]
        public void CommandsLeaveFromTheLocalIpChosenLast()
        {
            string old = Header.localIp;
            using (var device = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 8300)))
            {
                device.Client.ReceiveTimeout = 3000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    foreach (string ip in new[] { "127.0.0.1", "127.0.0.3" })
                    {
                        Header.localIp = ip;
                        new CardCommandServer().ReadDoorCardAsync(1, "127.0.0.2", 0).Wait();
                        device.Receive(ref from);
                        Assert.Equal(ip, from.Address.ToString());
                    }
                }
                finally
                {
                    // Send_Message's UDP threads are foreground threads: close them.
                    Header.localIp = old;
                    FieldInfo instance = typeof(Send_Message).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
                    ((UdpConfig_Connect)typeof(Send_Message).GetField("udp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance.GetValue(null))).Close();
                    instance.SetValue(null, null);
                }
            }
        }
    }
}
