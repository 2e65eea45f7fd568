using lib_sip_upgrade.Common;
using lib_sip_upgrade.Enum;
using lib_sip_upgrade.Model;
using lib_sip_upgrade.Server.BaseUpgrade;
using ManagerCenter.Data;
using Newtonsoft.Json.Linq;
using PrivaLor.Common;
using PrivaLor.Update;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Intercom.Tests.PrivaLorDevice
{
    // MainFrame.SoftUpdate (WPF) checks the package with CommonSigner, then hands VI2F-PIT5WF devices to
    // SoftUpdateBySipService (LoadingDialog is WPF, so its library calls are made here) and the others to
    // VS802_Update.exe through updatelist.bin and five arguments (009's Program.Main loads WPF, so its reading is
    // done here as it does it).
    public class UpgradeTests
    {
        // A package as CommonSigner reads it: 4-byte head, 4-byte time, JSON length (LE), signature JSON, content.
        static string Package(string path, byte[] content, string hash)
        {
            var json = Encoding.UTF8.GetBytes("{\"SignatureRequest\":{\"ProductInfo\":{\"ProductName\":\"VI2F-PIT5WF\"},\"FirmwareInfo\":[{\"FileOffset\":\"0\",\"FileSize\":\""
                + content.Length + "\",\"HashValue\":\"" + hash + "\"}]}}");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("PKG12024").Concat(BitConverter.GetBytes(json.Length)).Concat(json).Concat(content).ToArray());
            return path;
        }

        // The hand-on as SoftUpdateBySip makes it; the device's end (127.0.0.2:8500) takes the update request and does
        // not answer, so no transfer follows (tests/SipUpgrade runs that).
        [Fact]
        public async Task SignedPackageIsHandedToTheSipLibrary()
        {
            var content = new byte[200000];
            new Random(7).NextBytes(content);
            string path = Package("sip-signed.bin", content, CommonSigner.ComputeSHA256Hex(content));
            Assert.True(CommonSigner.SignerUpgrade(path, "VI2F-PIT5WF"));
            using (var dev = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 8500)))
            {
                dev.Client.ReceiveTimeout = 5000;
                var sip = SipUpgradeServer.Instance;
                byte[] bytes = File.ReadAllBytes(path);
                await sip.StartUdp("127.0.0.1", "801801");
                sip.Upgrade("127.0.0.1", "127.0.0.2", "801801", path, "VI2F000000000001", "VI2F-PIT5WF",
                    new FileInfoModel { fileMD5 = Md5Helper.ComputeHash(bytes, false), fileName = path, fileSize = bytes.Length, fileType = SendTypeEnum.Firmware.ToString() },
                    new ProtocolModel { port = "8500", type = "http" });
                var ep = new IPEndPoint(IPAddress.Any, 0);
                JObject ask = JObject.Parse(Encoding.UTF8.GetString(dev.Receive(ref ep)).TrimEnd('\0'));
                JToken file = ask["payload"]["data"]["fileInfo"][0];
                Assert.Equal(("updateRequest", "801801", "VI2F000000000001"), ((string)ask["payload"]["cmd"], (string)ask["head"], (string)ask["payload"]["data"]["deviceId"]));
                Assert.Equal((Md5Helper.ComputeHash(bytes, false), bytes.Length), ((string)file["fileMD5"], (int)file["fileSize"]));
            }
        }

        [Fact]
        public void PackageWithAWrongHashFailsTheSignatureCheck()
        {
            Assert.False(CommonSigner.SignerUpgrade(Package("sip-bad.bin", new byte[1000], new string('0', 64)), "VI2F-PIT5WF"));
        }

        [Fact]
        public void UpdateListAndArgumentsAreWhatVS802UpdateReads()
        {
            // The device's Equip as Udp_Recv_Deal makes it from the search reply's deviceId
            var equip = new ManagerCenter.Cls.Equipment("500102000301") { IP = "127.0.0.2" };
            Update123.GetUpdatePathMethod(out string list, out string exe);
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "tool/VS802_Update/data");
            using (var fs = new FileStream(list, FileMode.Create))
                new BinaryFormatter().Serialize(fs, Update123.GetVS802UpdateDevMethod(new List<ManagerCenter.Cls.Equipment> { equip }));

            string file = "/tmp/new firmware/VIIP-OS_V50_SP2_Update.bin";
            var process = new StartProcess(exe, new[] { file, "VIIP-OS_V50_SP2.bin", new Update123().GetResourceParaMethod(file).ToString(), "127.0.0.1", "1" });
            // 009's Program: base directory is the exe's folder; arguments with "&nbsp" for spaces, 2 and 4 numbers
            string[] args = process.Process.StartInfo.Arguments.Split(' ');
            Assert.Equal((exe, 5, file, 0, 1), (process.Process.StartInfo.FileName, args.Length, args[0].Replace("&nbsp", " "), int.Parse(args[2]), int.Parse(args[4])));
            using (var fs = new FileStream(exe.Substring(0, exe.LastIndexOf('\\') + 1) + @"data\" + "updatelist.bin", FileMode.Open))
            {
                var read = (List<VS802_Update.Cls.Equipment>)new BinaryFormatter().Deserialize(fs);
                Assert.Equal(("127.0.0.2", "0102000301", "32"), (read.Single().IP, read[0].equip_number, read[0].equip_type));
            }
        }
    }
}
