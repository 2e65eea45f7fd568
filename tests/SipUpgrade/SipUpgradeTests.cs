using lib_sip_upgrade;
using lib_sip_upgrade.Enum;
using lib_sip_upgrade.Model;
using lib_sip_upgrade.Server.BaseUpgrade;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Intercom.Tests.SipUpgrade
{
    // The library as 005 drives it (StartUdp on 127.0.0.1, Search, Upgrade) against the stand-in device on 127.0.0.2.
    public class SipUpgradeTests : IDisposable
    {
        readonly SipDevice.SipDevice device = new SipDevice.SipDevice();
        readonly SipUpgradeServer server = SipUpgradeServer.Instance;
        readonly BlockingCollection<(EnumTransferResult result, int outTime)> messages = new BlockingCollection<(EnumTransferResult, int)>();
        int progress;

        public SipUpgradeTests()
        {
            server.StartUdp("127.0.0.1", "801801").Wait();
            server.UpgradeMessageEvent += OnMessage;
            server.NotifyTransferProcessEvent += OnProgress;
        }

        void OnMessage(string message, EnumTransferResult result, int outTime) => messages.Add((result, outTime));
        bool OnProgress(string token, int size, int sent) => Interlocked.Increment(ref progress) > 0;

        public void Dispose()
        {
            server.UpgradeMessageEvent -= OnMessage;
            server.NotifyTransferProcessEvent -= OnProgress;
            device.Dispose();
        }

        static byte[] Firmware(string path, int size, int seed)
        {
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return bytes;
        }

        // Upgrades through the library and returns its first result other than Ongoing.
        EnumTransferResult Upgrade(string path)
        {
            server.Upgrade("127.0.0.1", "127.0.0.2", "801801", path, "VI2F000000000001", "VI2F-PIT5WF", new FileInfoModel(), new ProtocolModel());
            (EnumTransferResult result, int outTime) m;
            do Assert.True(messages.TryTake(out m, 10000), "no result"); while (m.result == EnumTransferResult.Ongoing);
            return m.result;
        }

        [Fact]
        public void SearchFindsTheDevice()
        {
            var found = new BlockingCollection<SearchDeviceModel>();
            Action<SearchDeviceModel> onFound = found.Add;
            server.SearchReceived += onFound;
            server.Search("801801", "VI2F-PIT5WF");
            Assert.True(found.TryTake(out var dev, 5000));
            server.SearchReceived -= onFound;
            Assert.Equal(("127.0.0.2", "VI2F000000000001"), (dev.ip, dev.deviceId));
        }

        [Fact]
        public void UpgradeCompletesAndTheDeviceHoldsTheFile()
        {
            byte[] file = Firmware("fw-sip.bin", 2621440, 1);
            Assert.Equal(EnumTransferResult.Success, Upgrade("fw-sip.bin"));
            Assert.Equal(file, device.Received);
        }

        [Fact]
        public void OlderStackUpgradeCompletesAndTheDeviceHoldsTheFile()
        {
            // ResourceBase keeps its sockets and HTTP listener for the process, so it gets its own loopback address.
            byte[] file = Firmware("fw-old.bin", 1500000, 2);
            var results = new BlockingCollection<EnumTransferResult>();
            Func<int, EnumTransferResult, bool> onResult = (t, r) => { results.Add(r); return true; };
            ResourceBase.NotifyTransferResultEvent += onResult;
            new ResourceBase("127.0.0.3", "127.0.0.2", "fw-old.bin", "fw-old.bin", "VI2F-PIT5WF");
            // A datagram that is not JSON, from anyone on the network, must not end the receive loop.
            using (var other = new UdpClient()) other.Send(Encoding.UTF8.GetBytes("hello"), 5, "127.0.0.3", 8500);
            EnumTransferResult result;
            do Assert.True(results.TryTake(out result, 10000), "no result"); while (result == EnumTransferResult.Ongoing);
            ResourceBase.NotifyTransferResultEvent -= onResult;
            Assert.Equal(EnumTransferResult.Success, result);
            Assert.Equal(file, device.Received);
        }

        [Fact]
        public void WrongMd5IsReportedAsFailure()
        {
            device.Corrupt = true;
            Firmware("fw-bad.bin", 1000, 3);
            Assert.Equal(EnumTransferResult.Failed, Upgrade("fw-bad.bin"));
        }

        [Fact]
        public void NoAnswerLeavesTheCountdownToTimeOut()
        {
            device.Dispose();
            Firmware("fw-none.bin", 1000, 4);
            server.Upgrade("127.0.0.1", "127.0.0.2", "801801", "fw-none.bin", "VI2F000000000001", "VI2F-PIT5WF", new FileInfoModel(), new ProtocolModel());
            Assert.True(messages.TryTake(out var m, 1000));
            Assert.Equal((EnumTransferResult.TFTP_TRANSFER_WIATING, SipUpgradeServer.communOutTime), m);
            Assert.False(messages.TryTake(out m, 2000));
        }

        [Fact]
        public void SecondUpgradeWithAnotherFileServesThatFileAndReportsProgressOnce()
        {
            Firmware("fw-first.bin", 1000, 5);
            Assert.Equal(EnumTransferResult.Success, Upgrade("fw-first.bin"));
            byte[] second = Firmware("fw-second.bin", 2000, 6);
            progress = 0;
            Assert.Equal(EnumTransferResult.Success, Upgrade("fw-second.bin"));
            Assert.Equal(second, device.Received);
            Assert.Equal(1, progress);
        }

        [Fact]
        public void FileServerServesEachNewAddressAtOnce()
        {
            File.WriteAllText("fw-http.bin", "firmware");
            var http = new HttpService();
            for (int i = 0; i < 10; i++)
            {
                string ip = "127.0.0." + (4 + i % 2);
                Assert.True(http.HttpUpdateService(ip, 8501, "fw-http.bin"));
                var get = new WebClient().DownloadStringTaskAsync("http://" + ip + ":8501/fw-http.bin");
                Assert.True(get.Wait(2000), "not served on " + ip);
            }
        }

        [Fact]
        public void StartRetriedOnAnotherAddressSearchesAndServesTheFileThere()
        {
            Firmware("fw-move.bin", 1000, 7);
            Assert.Equal(EnumTransferResult.Success, Upgrade("fw-move.bin"));   // the file server runs on 127.0.0.1
            using (var other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                other.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.4"), 8500));   // another program holds the port
                Assert.ThrowsAny<Exception>(() => server.StartUdp("127.0.0.4", "801801").Wait());
            }
            server.StartUdp("127.0.0.4", "801801").Wait();
            var found = new BlockingCollection<SearchDeviceModel>();
            Action<SearchDeviceModel> onFound = found.Add;
            server.SearchReceived += onFound;
            server.Search("801801", "VI2F-PIT5WF");
            Assert.True(found.TryTake(out _, 5000), "no search answer");
            server.SearchReceived -= onFound;
            Assert.Equal(EnumTransferResult.Success, Upgrade("fw-move.bin"));   // and now on 127.0.0.4
        }
    }
}
