/*
 * Stores upgrade history records in one binary file and answers queries by type, number, time
 * range and result. Every call reads the whole list through ReadListMethod, which records in
 * readFailed whether deserialization failed, and writes changes back through WriteListMethod. Add
 * creates a timestamped record from a device's upgrade result and appends it only when the read
 * succeeded. Del_exceed_5000_records trims the file to the newest 5000 entries by time string.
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
    public class Update_historySv : Update_historytBaseFactory
    {
        private string path = AppDomain.CurrentDomain.BaseDirectory + "data\\update_history.bin";

        //上次读取历史文件是否失败
        private bool readFailed = false;

        //只允许反序列化升级历史记录相关类型
        private sealed class Update_historyListBinder : SerializationBinder
        {
            /// <summary>
            /// Accepts only the record type, its array and a list of it; any other name throws and
            /// the read counts as failed.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Update_history).FullName) return typeof(Update_history);
                if (typeName == typeof(Update_history[]).FullName) return typeof(Update_history[]);
                if (typeName.StartsWith("System.Collections.Generic.List`1[[" + typeof(Update_history).FullName + ","))
                    return typeof(List<Update_history>);
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }

        #region Update_history相关方法
        //获得升级历史记录列表方法
        private List<Update_history> ReadListMethod()
        {
            List<Update_history> list = new List<Update_history>();
            // Reset on every read so an earlier failure does not block later writes.
            readFailed = false;
            if (!File.Exists(path)) return list;
            FileStream fs = new FileStream(path, FileMode.Open);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();//用二进制格式器
                formatter.Binder = new Update_historyListBinder();
                list = (List<Update_history>)formatter.Deserialize(fs);
            }
            catch (Exception)
            { readFailed = true; }
            finally
            {
                fs.Close();
            }
            return list;
        }
        //写入升级历史记录列表方法
        private void WriteListMethod(List<Update_history> list)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                BinaryFormatter formatter = new BinaryFormatter();//用二进制格式器
                formatter.Serialize(fs, list);
            }
        }
        //获得记录列表
        public override List<Update_history> GetList()
        {           
            return ReadListMethod();
        }
         //查询升级历史记录列表
        public override List<Update_history> GetListBy(string devTypeValue, string search_number,DateTime datetime1, DateTime datetime2,
            int upgrade_result_comboboxSelectedIndex )
        {
            List<Update_history> list = ReadListMethod();

            //当设备类型为全部时，不使用查询条件
            
            string leixing=null;
             
            // A null or empty type means all types, and no type filter is applied.
            if (string.IsNullOrEmpty(devTypeValue)) { }
            else { leixing = devTypeValue; }   

            if (leixing != null){list = list.Where(d => d.equip_type == leixing).ToList();}
            //设备编号  为空时，不使用查询条件
            if (search_number.Length == 0) { }
            else 
            { 
                // Dashes are stripped from the search text, so "12-34" matches a stored number
                // "1234".
                list = list.Where(d => d.equip_number == search_number.Replace("-", "")).ToList(); 
            }

            //日期范围查询
            string time1= datetime1.ToString("yyyy-MM-dd HH:mm:ss");
            string time2 = datetime2.ToString("yyyy-MM-dd HH:mm:ss");
            
            //用字符串比较，很容易解决日期范围查询问题
            list = list.Where(d => string.Compare(d.time, time1) >= 0).ToList();//大于等于下限(年月日时分秒)
            list = list.Where(d => string.Compare(d.time, time2) <= 0).ToList();//小于等于上限(年月日时分秒)
        
            //升级结果查询 为全部时，不使用查询条件      
            if (upgrade_result_comboboxSelectedIndex == 2) { }
            else    {    list = list.Where(d => d.success == upgrade_result_comboboxSelectedIndex.ToString()).ToList(); }
            
            return list;
        }
       //按设备类型查询升级历史记录列表
        public override List<Update_history> GetListByEquip_type(string equip_type)
        {
            return ReadListMethod().Where(d => d.equip_type == equip_type).ToList();
        }
         //根据设备编号找设备升级记录方法 (按设备编号）
        public override List<Update_history> GetListByEquip_number(string equip_number)
        {
            return ReadListMethod().Where(d => d.equip_number == equip_number).ToList();
        }   
        
         // 删除5000条外记录方法
        public override bool Del_exceed_5000_records()
        {
            var list = ReadListMethod();
            // Nothing is written unless the count exceeds 5000.
            if (list.Count > 5000)
            {
                // Sorting the time strings ascending puts the oldest records first.
                List<Update_history> new_list = list.OrderBy(d => d.time).ToList();//按时间排序
                var count = new_list.Count;
                var removeCount = count - 5000;
                // With 5003 records, removeCount is 3, so the three oldest are dropped and 5000
                // remain.
                new_list.RemoveRange(0, removeCount);
                WriteListMethod(new_list);
            }
            return true;

        }
        #endregion
        //写Update_history
        public override void Add(DEVICE_INFO dev_info)
        {
            Update_history update_history = new Update_history();
            update_history.equip_type = dev_info.dest_addr[0].ToString("X2");
            update_history.equip_number = Common.ToHexString2(dev_info.dest_addr, 1, 5);
            // Stored in the format that GetListBy compares against.
            update_history.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); 
            update_history.success = (dev_info.result ? 1 : 0).ToString();

            var list = ReadListMethod();
            // Returns without writing when the existing file could not be read, leaving it
            // unchanged.
            if (readFailed) return;
            list.Add(update_history);
            WriteListMethod(list);


        }

    }

}
