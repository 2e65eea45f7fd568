using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool.Common;
using PrivaLor.Dravevio.Tool.Protocol;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Intercom.Tests.PrivaLorDevice
{
    // The window's USB branch opens the port with SerialOperate.setSerialPort and runs SysDowLoad/SysUpLoad.runAsync,
    // whose steps are followed here (runAsync shows WPF dialogs; setSerialPort sets SerialPort.DiscardNull, whose
    // setter Mono leaves unimplemented): socat links two ptys, the stand-in panel opens one end, SerialOperate the other.
    public class SerialPanelTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pty" + Guid.NewGuid().ToString("N"))).FullName;
        readonly Process socat;
        readonly SerialPanel.SerialPanel panel;
        readonly SerialOperate tool = new SerialOperate();

        public SerialPanelTests()
        {
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/panel pty,raw,echo=0,link={dir}/tool") { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists(dir + "/tool"); i++) Thread.Sleep(100);
            panel = new SerialPanel.SerialPanel(dir + "/panel");
        }

        public void Dispose()
        {
            SerialOperate.closePort();
            // each SerialOperate's AssignProtocol_M runs a foreground thread for good (the program ends with Environment.Exit)
            foreach (var s in new[] { SerialOperate.Comm, tool })
                ((AssignProtocol_M)typeof(SerialOperate).GetField("aProtocol", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s)).Stop();
            panel.Dispose();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }

        static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);

        // setSerialPort's steps: the port at 19200 8N1, the reader thread, the handshake 0x30 and its 0xB0 reply
        CodeStruct Open()
        {
            var port = SerialOperate.serialPort;
            (port.PortName, port.BaudRate, port.Parity, port.DataBits, port.StopBits, port.ReadTimeout) = (dir + "/tool", 19200, Parity.None, 8, StopBits.One, int.MaxValue);
            port.Open();
            SerialOperate.setM_Cango(true);
            tool.start();
            SerialOperate.sendMsg(0x30, WelnonorCMD.DestAdd, Encoding.ASCII.GetBytes("UARTTEST"));
            return AssignProtocol_M.getKeyValue(0xB0, 600, new global::PrivaLor.Util.TimeSpanHelper().GetTimeSpanReturnInt64());
        }

        static Task<CodeStruct> Ack() => AssignProtocol_M.getKeyValueAsync(0xd0, WelnonorCMD.DestAdd, 3000, new global::PrivaLor.Util.TimeSpanHelper().GetTimeSpanReturnInt64());

        [Fact]
        public async Task PanelReceivesACardListAndGivesItBack()
        {
            Assert.NotNull(Open());
            // SysDowLoad card stage: erase area 23, one record per card with its address, the end frame
            int[] add = GlobalUtil.fnConverStr2Int(GlobalUtil.fnSetStrAlignRight(Encoding.ASCII.GetBytes("01002"), 5, 5), 5);
            Call(new SysDowLoad(null, 255), "fnFlashErase", 23);
            Assert.NotNull(await Ack());
            string[] cards = { "305419896", "65536" };
            for (int i = 0; i < cards.Length; i++)
            {
                SysDowLoad.fnCARDDownloader(i + 1, cards[i], add);
                Assert.Equal(0x02, (await Ack()).Data[8]);
            }
            SysDowLoad.fnUserListDownloaderEnd();
            // SysUpLoad card stage: count of table 22, then record by record from table 23
            ResxEdit.Lang.Init();   // App_Startup sets up the texts first; SysUpLoad reads one
            ResxEdit.Lang.languageflag = 1;
            var up = new SysUpLoad(null, 0xff);   // its table of UserInfo (WPF image fields) is not touched by these steps
            Call(up, "fnReadCnt", 22);
            var count = await Ack();
            Assert.Equal((0x03, 0x16, 2), (count.Data[12] & 0x0F, count.Data[13], count.Data[15] << 8 | count.Data[16]));
            for (int id = 1; id <= 2; id++)
            {
                Call(up, "fnReadOne", id, 0x17);
                var args = new object[] { (await Ack()).Data, 0 };
                var para = (byte[,])Call(up, "fnGetGuUartConfigParaNum", args);
                Assert.Equal(1, args[1]);
                Assert.Equal("01002", GlobalUtil.fnPhyAddToString(new[] { para[0, 3], para[0, 4] }));
                Assert.Equal(cards[id - 1], ((long)para[0, 5] << 24 | (long)para[0, 6] << 16 | (long)para[0, 7] << 8 | para[0, 8]).ToString());
            }
        }

        [Fact]
        public void BadCrcFromThePanelFailsTheHandshake()
        {
            panel.BadCrc = true;
            Assert.Null(Open());
        }
    }
}
