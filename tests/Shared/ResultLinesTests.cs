using System;
using System.Collections.Generic;
using System.IO;
using VS802_Update.Cls;
using Xunit;

namespace Intercom.Tests.Shared
{
    using Common = VS802_Update.Cls.Common;

    public class ResultLinesTests
    {
        private static string Capture(Func<string> print)
        {
            TextWriter old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { print(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        [Fact]
        public void SuccessLineListsOnlyUpdatedDevices()
        {
            var list = new List<DEVICE_INFO>
            {
                new DEVICE_INFO { dest_ip = "127.0.0.2", result = true },
                new DEVICE_INFO { dest_ip = "127.0.0.3", result = false },
            };
            Assert.Equal("UpdateSuccess:127.0.0.2;", Capture(() => Common.PrintVS802UpdateResult(list)));
        }

        [Fact]
        public void ErrorLinesCarryDistinctCodes()
        {
            Assert.Equal("UpdateError:1", Capture(Common.PrintUpdateErrorByIP));
            Assert.Equal("UpdateError:2", Capture(Common.PrintUpdateErrorByPort));
            Assert.Equal("UpdateError:3", Capture(Common.PrintUpdateErrorByCancel));
        }
    }
}
