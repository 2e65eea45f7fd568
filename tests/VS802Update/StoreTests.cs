using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using MySql.Data.MySqlClient;
using VS802_Update.Cls;
using Xunit;

namespace Intercom.Tests.VS802Update
{
    /// <summary>EquipmenAgency and Update_historyAgency with App.config DataMode "File" and MySQL.</summary>
    public class StoreTests
    {
        /// <summary>The agency as created with App.config DataMode = mode (it reads the setting into its field mode).</summary>
        static T In<T>(string mode) where T : new()
        {
            T agency = new T();
            typeof(T).GetField("mode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(agency, mode);
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "data");
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "data/equipment.bin");
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "data/update_history.bin");
            return agency;
        }

        static void Sql(string sql)
        {
            using (var c = new MySqlConnection("Database=vs802_database;Data Source=localhost;User Id=root;Password=YOUR_PASSWORD;Port=3307;CharSet=utf8;"))
            {
                c.Open();
                new MySqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        static DEVICE_BASE_INFO Found(byte type, string ip) =>
            new DEVICE_BASE_INFO { dest_addr = new byte[] { type, 1, 2, 3, 4, 5 }, dest_ip = ip, dev_model = "M ", mac = "1C:00" };

        [Fact]
        public void FileModeStoresFiltersAndEmptiesDevices()
        {
            var agency = In<EquipmenAgency>("File");
            agency.Add(Found(0x12, "127.0.0.2"));
            agency.Add(Found(0x31, "127.0.0.3"));
            Equipment e = Assert.Single(agency.GetListByEquip_type("12"));
            Assert.Equal("0102030405", e.equip_number);
            Assert.Equal("127.0.0.2", e.IP);
            Assert.Equal(2, agency.GetListByEquip_number("0102030405").Count);
            agency.Del();
            Assert.Empty(agency.GetListByEquip_type("12"));
        }

        [Fact]
        public void FileModeHistoryFiltersByResultAndKeepsTheNewest5000()
        {
            var agency = In<Update_historyAgency>("File");
            agency.Add(new DEVICE_INFO { dest_addr = new byte[] { 0x12, 1, 2, 3, 4, 5 }, result = true });
            agency.Add(new DEVICE_INFO { dest_addr = new byte[] { 0x12, 1, 2, 3, 4, 6 }, result = false });
            Update_history ok = Assert.Single(agency.GetListBy("12", "01-02-03-04-05", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 1));
            Assert.Equal("1", ok.success);
            Assert.Equal(2, agency.GetListBy("12", "", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 2).Count);

            var list = Enumerable.Range(0, 5002).Select(i => new Update_history { equip_type = "12", equip_number = i.ToString(), time = $"{new DateTime(2024, 1, 1).AddSeconds(5001 - i):yyyy-MM-dd HH:mm:ss}", success = "1" }).ToList();
            using (var fs = File.Create(AppDomain.CurrentDomain.BaseDirectory + "data/update_history.bin"))
                new BinaryFormatter().Serialize(fs, list);
            Assert.True(agency.Del_exceed_5000_records());
            List<Update_history> kept = agency.GetList();
            Assert.Equal(5000, kept.Count);
            Assert.DoesNotContain(kept, h => h.equip_number == "5000" || h.equip_number == "5001");
        }

        [Fact]
        public void FileModeHistoryThatDoesNotReadIsNotOverwritten()
        {
            var agency = In<Update_historyAgency>("File");
            File.WriteAllBytes(AppDomain.CurrentDomain.BaseDirectory + "data/update_history.bin", new byte[] { 1, 2, 3 });
            agency.Add(new DEVICE_INFO { dest_addr = new byte[] { 0x12, 1, 2, 3, 4, 5 }, result = true });
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(AppDomain.CurrentDomain.BaseDirectory + "data/update_history.bin"));
        }

        [Fact]
        public void MySqlModeFiltersAndEmptiesDevices()
        {
                        Sql("delete from equipment; insert into equipment (equip_type,equip_number,IP,protocol) values ('12','0102030405','127.0.0.2','V1.4'),('31','0102030405','127.0.0.3','')");
            var agency = In<EquipmenAgency>("MySQL");
            Equipment e = Assert.Single(agency.GetListByEquip_type("12"));
            Assert.Equal("V1.4", e.protocol);
            Assert.Equal(2, agency.GetListByEquip_number("0102030405").Count);
            agency.Del();
            Assert.Empty(agency.GetListByEquip_number("0102030405"));
        }

        [Fact]
        public void MySqlModeHistoryFiltersAndTrimsRowsOlderThanThe5001st()
        {
                        Sql("delete from update_history; insert into update_history (equip_type,equip_number,time,success) values ('12','0102030405','2024-05-01 10:00:00','1'),('12','0102030406','2024-05-01 11:00:00','0'),('31','0102030405','2024-05-01 10:30:00','1')");
            var agency = In<Update_historyAgency>("MySQL");
            Assert.Single(agency.GetListBy("12", "01-02-03-04-05", new DateTime(2024, 5, 1), new DateTime(2024, 5, 2), 1));
            Assert.Equal("0102030406", Assert.Single(agency.GetListBy("12", "", new DateTime(2024, 5, 1), new DateTime(2024, 5, 2), 0)).equip_number);
            Assert.Equal(2, agency.GetListBy("", "", new DateTime(2024, 5, 1, 10, 0, 0), new DateTime(2024, 5, 1, 10, 30, 0), 2).Count);

            Sql("delete from update_history; insert into update_history (equip_type,equip_number,time,success) values " +
                string.Join(",", Enumerable.Range(0, 5002).Select(i => $"('12','{i}','{new DateTime(2024, 1, 1).AddSeconds(i):yyyy-MM-dd HH:mm:ss}','1')")));
            Assert.True(agency.Del_exceed_5000_records());
            List<Update_history> kept = agency.GetList();
            Assert.Equal(5001, kept.Count); // the 5001st (devlist[5000]) stays: only strictly older rows go
            Assert.DoesNotContain(kept, h => h.equip_number == "0");
        }
    }
}
