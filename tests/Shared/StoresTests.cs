using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VS802_Update.Cls;
using Xunit;

namespace Intercom.Tests.Shared
{
    /// <summary>006's file stores (data\ under the program folder); their jobs are tested through 009's agencies in File mode.</summary>
    public class StoresTests
    {
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public StoresTests()
        {
            Directory.CreateDirectory(DataDir);
            new Data.EquipmentSv().Del();
            File.Delete(Path.Combine(DataDir, "update_history.bin"));
        }

        [Fact]
        public void AFileOfAnotherTypeReadsAsEmpty()
        {
            using (var fs = File.Create(Path.Combine(DataDir, "equipment.bin")))
                new BinaryFormatter().Serialize(fs, new List<string> { "x" });
            Assert.Empty(new Data.EquipmentSv().GetListByEquip_type("1A"));
        }
    }
}
