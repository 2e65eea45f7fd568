/*
 * Stores the list of EquipmentAuto records as one BinaryFormatter graph in the file at the
 * configured path. ReadListMethod returns an empty list when that file is missing or cannot be
 * deserialized, and WriteListMethod replaces the file's contents with the given list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using VS802_Update.Cls;

namespace VS802_Update
{
    public class EquipAutoSv
    {
        private string path = ManagerCenter.Config.EquipAutoSechearListFilePath;

        public List<EquipmentAuto> ReadListMethod()
        {
            List<EquipmentAuto> list = new List<EquipmentAuto>();

            if (!File.Exists(path))
                return list;

            FileStream stream = new FileStream(path, FileMode.Open);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // If deserialization throws, the error is swallowed and list stays the empty list
                // created above.
                list = (List<EquipmentAuto>)formatter.Deserialize(stream);
            }
            catch (Exception)
            {}
            finally
            {
                stream.Close();
            }

            // Null protocol values become empty strings, so callers can treat every entry's
            // protocol as a string without null checks.
            foreach (EquipmentAuto item in list)
            {
                if (item.protocol == null)
                    item.protocol = string.Empty;
            }

            return list;
        }

        public void WriteListMethod(List<EquipmentAuto> list)
        {
            using (FileStream fStream = new FileStream(path, FileMode.Create))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fStream, list);
            }
        }


    }
}
