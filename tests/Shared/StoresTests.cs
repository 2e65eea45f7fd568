using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VS802_Update.Cls;
using Xunit;

namespace Intercom.Tests.Shared
{
    /// <summary>006's file stores, as VS802_Update's agencies use them in File mode (data\ under the program folder).</summary>
    public class StoresTests
    {
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public StoresTests()
        {
            Directory.CreateDirectory(DataDir);
            new Data.EquipmentSv().Del();
            File.Delete(Path.Combine(DataDir, "update_history.bin"));
        }

        private static DEVICE_BASE_INFO Device(byte type, byte last, string ip)
        {
            return new DEVICE_BASE_INFO { dest_addr = new byte[] { type, 0, 0, 0, 0x12, last }, dev_model = " VS802 ", dest_ip = ip };
        }

        [Fact]
        public void EquipmentIsStoredFilteredAndCleared()
        {
            var sv = new Data.EquipmentSv();
            sv.Add(Device(0x1A, 0x34, "127.0.0.2"));
            sv.Add(Device(0x02, 0x35, "127.0.0.3"));

            List<Equipment> byType = new Data.EquipmentSv().GetListByEquip_type("1A");
            Assert.Single(byType);
            Assert.Equal("0000001234", byType[0].equip_number);
            Assert.Equal("VS802", byType[0].equip_xinghao);
            Assert.Equal("127.0.0.3", new Data.EquipmentSv().GetListByEquip_number("0000001235")[0].IP);
            Assert.True(File.Exists(Path.Combine(DataDir, "equipment.bin")));

            sv.Del();
            Assert.Empty(new Data.EquipmentSv().GetListByEquip_type("1A"));
        }

        [Fact]
        public void HistoryFiltersByTypeNumberTimeAndResult()
        {
            var sv = new Data.Update_historySv();
            sv.Add(new DEVICE_INFO { dest_addr = new byte[] { 0x1A, 0, 0, 0, 0x12, 0x34 }, result = true });
            sv.Add(new DEVICE_INFO { dest_addr = new byte[] { 0x1A, 0, 0, 0, 0x12, 0x35 }, result = false });
            DateTime from = DateTime.Now.AddMinutes(-1), to = DateTime.Now.AddMinutes(1);

            Assert.Equal(2, sv.GetListBy("", "", from, to, 2).Count);
            Assert.Single(sv.GetListBy("1A", "", from, to, 1));
            Assert.Equal("0", sv.GetListBy(null, "00000-01235", from, to, 2)[0].success);
            Assert.Empty(sv.GetListBy("1A", "", to, to.AddMinutes(1), 2));
        }

        [Fact]
        public void HistoryTrimKeepsTheNewest5000()
        {
            var list = new List<Update_history>();
            for (int i = 0; i < 5002; i++)
                list.Add(new Update_history { equip_type = "1A", time = new DateTime(2020, 1, 1).AddSeconds(i).ToString("yyyy-MM-dd HH:mm:ss") });
            using (var fs = File.Create(Path.Combine(DataDir, "update_history.bin")))
                new BinaryFormatter().Serialize(fs, list);

            var sv = new Data.Update_historySv();
            sv.Del_exceed_5000_records();

            List<Update_history> kept = sv.GetList();
            Assert.Equal(5000, kept.Count);
            Assert.DoesNotContain(kept, h => h.time == "2020-01-01 00:00:01");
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
