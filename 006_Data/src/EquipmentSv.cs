/*
 * Keeps a list of device records in one binary file and answers lookups by device type or number.
 * Each public call reads the whole file through ReadListMethod, filters or changes the list in
 * memory, and writes it all back through WriteListMethod. Deserialization is limited by a binder
 * to the list and its element type. Add builds a record from a device info structure and appends
 * it, and Del replaces the stored list with an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VS802_Update.Cls;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace Data
{
    public class EquipmentSv : EquipmentBaseFactory
    {
        /// <summary>
        /// Single file holding the full device list, kept in a data folder under the application
        /// base directory; every read and write opens this path afresh.
        /// </summary>
        private string path = AppDomain.CurrentDomain.BaseDirectory + "data\\equipment.bin";

        //只允许反序列化设备列表相关类型
        private sealed class EquipmentListBinder : SerializationBinder
        {
            /// <summary>
            /// Only the record type, its array and a generic list of it are accepted; any other
            /// name throws SerializationException, which ReadListMethod catches, so such a file
            /// reads as an empty list.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Equipment).FullName) return typeof(Equipment);
                if (typeName == typeof(Equipment[]).FullName) return typeof(Equipment[]);
                // A generic list's type name starts with this prefix, followed by the element
                // type's assembly-qualified name, so only the prefix is compared.
                if (typeName.StartsWith("System.Collections.Generic.List`1[[" + typeof(Equipment).FullName + ","))
                    return typeof(List<Equipment>);
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }

        #region Equipment相关方法
        //获得设备列表方法
        private List<Equipment> ReadListMethod()
        {
            List<Equipment> list = new List<Equipment>();
            // No file yet means an empty list, not an error.
            if (!File.Exists(path)) return list;
            FileStream fs = new FileStream(path, FileMode.Open);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();//用二进制格式器
                formatter.Binder = new EquipmentListBinder();
                // Any failure here, such as a rejected type, corrupt data or a failed cast, leaves
                // the empty list from above.
                list = (List<Equipment>)formatter.Deserialize(fs);
            }
            catch (Exception)
            { }
            finally
            {
                fs.Close();
            }

            foreach (var item in list)
            {
                   // Records stored with no protocol get an empty string, so callers always
                   // receive a non-null value.
                   if (item.protocol == null)
                   {
                       item.protocol = string.Empty;
                   }              

            }
            return list;
        }
        //写入设备列表方法
        private void WriteListMethod(List<Equipment> list)
        {
            // FileMode.Create truncates an existing file, so the whole list is rewritten on each
            // call.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                BinaryFormatter formatter = new BinaryFormatter();//用二进制格式器
                formatter.Serialize(fs, list);
            }
        }
        //按设备类型查询列表
        public override List<Equipment> GetListByEquip_type(string equip_type)
        {
            // Each query reads the file again; no list is cached between calls.
            return ReadListMethod().Where(d => d.equip_type == equip_type).ToList();
        }
        //查询设备列表 (按设备编号）
        public override List<Equipment> GetListByEquip_number(string equip_number)
        {
            return ReadListMethod().Where(d => d.equip_number == equip_number).ToList();
        }
        public override bool Del()
        {
            // Writing an empty list clears every stored device.
            List<Equipment> list = new List<Equipment>();
            WriteListMethod(list);
            return true;
        }
        #endregion
        //写设备信息
        public override void Add(DEVICE_BASE_INFO dev_info)
        {
            Equipment equipment = new Equipment();
            // The first address byte becomes the type as two uppercase hex digits, for example
            // 0x1A gives "1A".
            equipment.equip_type = dev_info.dest_addr[0].ToString("X2");
            equipment.equip_number = Common.ToHexString2(dev_info.dest_addr, 1, 5);
            equipment.equip_xinghao = dev_info.dev_model.Trim();
            equipment.hardware_version = dev_info.hardware_version;
            equipment.software_version = dev_info.software_version;
            equipment.MCU_version = dev_info.mcu_version;
            equipment.IP = dev_info.dest_ip;
            equipment.MAC = dev_info.mac;
            equipment.comments = dev_info.comments;
            equipment.sec_code = dev_info.sec_code;
            equipment.protocol = dev_info.protocol;

            // Read, append, write; no duplicate check is made, so adding the same device twice
            // stores two entries.
            var list = ReadListMethod();
            list.Add(equipment);
            WriteListMethod(list);
        }
    }



}
