using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IntercomDevice;
using Newtonsoft.Json;
using PrivaLor;
using PrivaLor.Model;
using PrivaLor.Server;
using PrivaLor.Util;
using Tftp.Net;
using Xunit;

namespace Intercom.Tests.PrivaLorNet
{
    // The jobs of 005's card tab and resource push, through the classes below the window (DowMulCardLoadByNet,
    // DowMulNameLoadByNet and UpMulCardLoadByNet open a WPF ProgressMonitor, so their steps are taken here as they take
    // them), against the stand-in device on 127.0.0.2.
    public class IntercomDeviceTests : IClassFixture<IntercomDeviceTests.Fixture>
    {
        const string Ip = "127.0.0.2";
        static readonly string Tmp = Path.Combine(Path.GetTempPath(), "privalor-net");
        readonly Device device;

        public class Fixture : IDisposable
        {
            public readonly Device Device;
            public Fixture()
            {
                if (Directory.Exists(Tmp)) Directory.Delete(Tmp, true);
                Header.localIp = "127.0.0.1";
                Device = new Device(Ip, Path.Combine(Tmp, "device"));
            }
            // Send_Message's UDP threads are foreground threads (the tool ends with Environment.Exit): close them.
            public void Dispose()
            {
                Device.Dispose();
                FieldInfo instance = typeof(Send_Message).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
                ((UdpConfig_Connect)typeof(Send_Message).GetField("udp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance.GetValue(null))).Close();
                instance.SetValue(null, null);
            }
        }

        public IntercomDeviceTests(Fixture f) { device = f.Device; }

        // One batch as DowMulCardLoadByNet sends it; the reply the success delegate gets, or null.
        static byte[] Register(string ip, params long[] cards)
        {
            byte[] reply = null;
            var done = new ManualResetEvent(false);
            new MulCardRegisterServer(cards.Select(c => new RegisterCardParams { Cardnum = c, Cardtype = 1 }).ToArray(), 1, 0, 0, ip)
                .RegisterCardMethod(n => { }, (pack, destip, buff, len) => { reply = buff.Take(len).ToArray(); done.Set(); });
            done.WaitOne(3000);
            return reply;
        }

        // A read as UpMulCardLoadByNet / CustomIPCamera ask it; the file Send_Message received into Resources.
        static async Task<byte[]> Read(Func<Task<bool>> ask, string file)
        {
            Send_Message.isReadFinish = false;
            Assert.True(await ask());
            for (int i = 0; i < 50 && !Send_Message.isReadFinish; i++) await Task.Delay(100);
            Assert.True(Send_Message.isReadFinish);
            return File.ReadAllBytes(AppDomain.CurrentDomain.BaseDirectory + "Resources\\" + file);
        }

        [Fact]
        public async Task CardsAreClearedThenDownloadedTenToAPacket()
        {
            device.Cards.Add(42);
            Assert.True(await new CardCommandServer().CardEmptyAsync(1, Ip, 3000));
            long[] cards = Enumerable.Range(1, 25).Select(i => 1234560L + i).ToArray();
            for (int i = 0; i < cards.Length; i += 10)
            {
                byte[] reply = Register(Ip, cards.Skip(i).Take(10).ToArray());
                Assert.Equal(new byte[] { (byte)Math.Min(10, cards.Length - i) }.Concat(Enumerable.Repeat((byte)1, Math.Min(10, cards.Length - i))), reply.Skip(45));
            }
            Assert.Equal(cards, device.Cards);
        }

        [Fact]
        public void NameListIsZippedEncodedAndUploadedByTftp()
        {
            string dir = Path.Combine(Tmp, "tool", "name_list");
            Directory.CreateDirectory(dir + "/img");
            Directory.CreateDirectory(Tmp + "/photos");
            using (var bmp = new Bitmap(8, 8)) bmp.Save(Tmp + "/photos/rossi.jpg", ImageFormat.Jpeg);
            PictureDealHelper.CompressImage(Tmp + "/photos/rossi.jpg", dir + "/img/3.jpg", 90, 16, true);
            string conf = JsonConvert.SerializeObject(new List<TftpNameModel> { new TftpNameModel { index = 3, devType = "IS", name = "Rossi",
                img = "/img/3.jpg", room = "0101", logicalAddress = "1", userCard = "1234567,89", userPassword = "1234" } });
            File.WriteAllText(dir + "/conf.json", conf);
            new ZipFloClass().ZipFile(dir, Tmp + "/tool/name_list.zip");
            TftpFile.Encrypt(Tmp + "/tool/name_list.zip", Tmp + "/tool/name_list.cnf");

            bool finished = false;
            var done = new ManualResetEvent(false);
            ITftpTransfer transfer = new TftpClient(IPAddress.Parse(Ip), 6973).Upload("name_list.cnf");
            transfer.OnFinished += t => { finished = true; done.Set(); };
            transfer.OnError += (t, e) => done.Set();
            using (var fs = File.OpenRead(Tmp + "/tool/name_list.cnf")) { transfer.Start(fs); done.WaitOne(10000); }

            Assert.True(finished);
            Assert.Equal(conf, File.ReadAllText(device.Store + "/name_list/conf.json"));
            Assert.Equal(File.ReadAllBytes(dir + "/img/3.jpg"), File.ReadAllBytes(device.Store + "/name_list/img/3.jpg"));
        }

        [Fact]
        public async Task CardsAndNameListAreReadBackFromTheDevice()
        {
            device.Cards.Clear();
            device.Cards.AddRange(new long[] { 1234567, 4000000000 });
            byte[] file = await Read(() => new CardCommandServer().ReadDoorCardAsync(1, Ip, 10000), "cardlist.bin");
            Assert.Equal("0012D687" + new string('0', 18) + "EE6B2800" + new string('0', 18), BitConverter.ToString(file).Replace("-", ""));

            string conf = "[{\"index\":1,\"devType\":\"IS\",\"name\":\"Bianchi\",\"img\":\"/img/1.jpg\",\"userCard\":\"55\"}]";
            Directory.CreateDirectory(device.Store + "/name_list/img");
            File.WriteAllText(device.Store + "/name_list/conf.json", conf);
            File.WriteAllBytes(device.Store + "/name_list/img/1.jpg", new byte[3000]);
            byte[] zip = await Read(() => new CardCommandServer().ReadNameListAsync(1, Ip, 10000), "name_list.zip");
            using (var z = new ZipArchive(new MemoryStream(zip)))
            {
                Assert.Equal(conf, new StreamReader(z.GetEntry("name_list/conf.json").Open()).ReadToEnd());
                Assert.Equal(3000, z.GetEntry("name_list/img/1.jpg").Length);
            }
            Assert.Equal(zip.Length, Send_Message.fileAllLength);
        }

        [Fact]
        public async Task ScreensaverIsFetchedOverHttpAndCounted()
        {
            string dir = Path.Combine(Tmp, "screensaver");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(dir + "/a.jpg", Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            File.WriteAllBytes(dir + "/è.png", new byte[] { 1, 2, 3 });
            File.WriteAllText(dir + "/notes.txt", "not sent");
            HttpService.RequestCount = 0;
            Assert.Equal("", new BribeliaPushResorce().Screensaver(dir, Ip));
            for (int i = 0; i < 50 && device.Fetched < 2; i++) await Task.Delay(100);
            Assert.Equal(2, HttpService.RequestCount);
            Assert.Equal(File.ReadAllBytes(dir + "/a.jpg"), File.ReadAllBytes(device.Store + "/resources/a.jpg"));
            Assert.Equal(3, new FileInfo(device.Store + "/resources/è.png").Length);
        }

        [Fact]
        public async Task NoAnswerEndsInATimeout()
        {
            Assert.False(await new CardCommandServer().CardEmptyAsync(1, "127.0.0.3", 1000));
            Assert.False(await new CardCommandServer().ReadDoorCardAsync(1, "127.0.0.3", 1000));
            Assert.Null(Register("127.0.0.3", 1));
        }

        [Fact]
        public async Task EmptyCardTableIsReadAsAnEmptyFile()
        {
            device.Cards.Clear();
            Assert.Empty(await Read(() => new CardCommandServer().ReadDoorCardAsync(1, Ip, 10000), "cardlist.bin"));
        }
    }
}
