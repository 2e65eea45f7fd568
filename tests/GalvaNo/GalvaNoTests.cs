extern alias galvano;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using galvano::GalvaNo;
using GalvaNo.UpdateProtocol;
using galvano::GalvaNo.UpdateProtocol;
using galvano::VS802_Update;
using VS802_Update.Cls;
using Xunit;

namespace Intercom.Tests.GalvaNo
{
    // GalvaNo's jobs as MainForm runs them, against the stand-in updater device at 127.0.0.2.
    public class GalvaNoTests : IDisposable
    {
        // The code joins BaseDirectory + "temp\\..."; under xunit on Mono BaseDirectory has no trailing '/', the exe's has.
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory, Exe = Path.GetDirectoryName(typeof(MainForm).Assembly.Location) + "/";
        private readonly UpdaterDevice device = new UpdaterDevice();
        private MainForm form;

        public GalvaNoTests()
        {
            foreach (string dir in new[] { "temp/loader", "temp/files", "data" }) { Directory.CreateDirectory(Base + dir); Directory.CreateDirectory(Exe + dir); }
            ResxEdit.Lang.Init();
            ResxEdit.Lang.languageflag = 0;
        }

        private MainForm Form { get { return form = form ?? new MainForm(); } }
        private UpdateManage Manage { get { return Form.manage; } }

        public void Dispose()
        {
            if (form != null) { form.manage.udp_connect.close(); form.manage.udp_connect2.close(); form.Dispose(); }
            device.Dispose();
        }

        private static void WaitFor(Func<bool> done) { for (int i = 0; i < 150 && !done(); i++) Thread.Sleep(100); }

        private static List<UpdateManage.DEVICE_ADDR> Addrs(int n)
        {
            return Enumerable.Range(0, n).Select(i => new UpdateManage.DEVICE_ADDR { addr = Enumerable.Repeat((byte)0xff, 6).ToArray() }).ToList();
        }

        private List<DEVICE_INFO> UpdateWith(byte[] firmware, string ip)
        {
            File.WriteAllBytes(Base + "fw.bin", firmware);
            var devices = new List<DEVICE_INFO> { new DEVICE_INFO { dest_ip = ip, dest_addr = device.Addr, dev_model = "", sec_code = "" } };
            Form.Update_devices(Base + "fw.bin", "fw.bin", 1, devices);
            WaitFor(() => devices[0].stat == DEVICE_STATE.STA_FINISHED);
            return devices;
        }

        [Fact]
        public void SearchFindsTheStandIn()
        {
            List<DEVICE_BASE_INFO> found = null;
            Manage.search_device("", "", Addrs(1), null, list => found = list);
            WaitFor(() => found != null);
            DEVICE_BASE_INFO d = Assert.Single(found);
            Assert.Equal("127.0.0.2", d.dest_ip);
            Assert.Equal(device.Addr, d.dest_addr);
            Assert.Equal("1C:00:00:00:00:02", d.mac);
        }

        [Fact]
        public void FirmwareUpdateLeavesTheFileOnTheDevice()
        {
            byte[] firmware = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            Assert.True(UpdateWith(firmware, "127.0.0.2")[0].result);
            Assert.True(device.Updated);
            Assert.Equal(firmware, device.Files["0:VS802_Full_Update.bin"]);
        }

        [Theory]
        [InlineData("127.0.0.2")] // the device refuses the update
        [InlineData("127.0.0.3")] // nobody answers: the protocol ask times out
        public void RefusedOrUnansweredUpdateFails(string ip)
        {
            device.AcceptUpdate = false;
            Assert.False(UpdateWith(new byte[100], ip)[0].result);
            Assert.False(device.Updated);
            Assert.Empty(device.Files);
        }

        [Fact]
        public void ResourcePushSendsTheImageAsJpeg()
        {
            using (Bitmap bmp = new Bitmap(64, 48)) bmp.Save(Base + "logo.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
            Form.Push(new DEVICE_BASE_INFO { dest_ip = "127.0.0.2", dest_addr = device.Addr }, ResourceType.Logo, Base + "logo.bmp");
            WaitFor(() => device.Files.ContainsKey("res/logo.jpg"));
            Assert.True(device.ResourceStarted);
            using (Image jpeg = Image.FromStream(new MemoryStream(device.Files["res/logo.jpg"])))
                Assert.Equal(new[] { 320, 240 }, new[] { jpeg.Width, jpeg.Height });
            Assert.Equal(new byte[] { 0xff, 0xd8 }, device.Files["res/logo.jpg"].Take(2));
        }

        [Fact]
        public void DeveloperModeIsEntered()
        {
            bool? result = null;
            Manage.Developer_Control("admin", "secret", "", "127.0.0.2", device.Addr, Protocol.DEVELOPER_CONTROL.DEVELOPER_ENTER, (ip, addr, type, ok) => result = ok);
            WaitFor(() => result != null);
            Assert.True(result);
            Assert.True(device.DeveloperMode);
        }

        [Fact]
        public void UnansweredDeveloperModeCanBeAskedAgain()
        {
            bool? result = null;
            Manage.Developer_Control("admin", "secret", "", "127.0.0.3", device.Addr, Protocol.DEVELOPER_CONTROL.DEVELOPER_ENTER, (ip, addr, type, ok) => result = ok);
            WaitFor(() => result != null);
            Assert.False(result);
            Assert.True(Manage.Developer_Control("admin", "secret", "", "127.0.0.2", device.Addr, Protocol.DEVELOPER_CONTROL.DEVELOPER_ENTER, (ip, addr, type, ok) => result = ok));
        }

        [Fact]
        public void CancelledSearchEndsAfterTheFirstAddress()
        {
            List<DEVICE_BASE_INFO> found = null;
            int rounds = 0;
            Manage.group_Device_Search_finesh += (addr, list) => { rounds++; MainForm.update_cancel_flag = true; };
            Manage.search_device("", "", Addrs(3), null, list => found = list);
            WaitFor(() => found != null);
            Assert.Equal(1, rounds);
            Assert.Single(found);
        }

        [Theory]
        [InlineData("127.0.0.1", "UpdateSuccess:127.0.0.2;")]
        [InlineData("127.0.0.9", "UpdateError:1")] // not an address of this machine
        public void CommandLineUpdatesTheListedDevices(string localIp, string expected)
        {
            File.WriteAllBytes(Exe + "fw.bin", new byte[2000]);
            using (FileStream fs = File.Create(Exe + "data/updatelist.bin"))
                new BinaryFormatter().Serialize(fs, new List<Equipment> { new Equipment { equip_type = "0A", equip_number = "0102030405", IP = "127.0.0.2", equip_xinghao = "", sec_code = "" } });
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", "GalvaNo.exe", Exe + "fw.bin", "fw.bin", "1", localIp, "0"))
                { WorkingDirectory = Exe, UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(30000));
                Assert.Contains(expected, output);
            }
        }
    }
}
