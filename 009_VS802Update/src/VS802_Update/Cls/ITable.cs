/*
 * Declares how a row type is read from a DataRow, deleted and listed.
 */
using System.Collections.Generic;
using System.Data;

namespace VS802_Update.Cls
{
    public interface ITable<T>
    {
        T GetEquipmentByDr(DataRow dr);

        bool Del(T obj);

        List<T> GetList();
    }
}
