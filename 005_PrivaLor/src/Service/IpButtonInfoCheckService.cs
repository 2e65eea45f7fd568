/*
 * Validates one IP button entry and appends it to the accepted list only on success. It accepts
 * either a numeric room with an ID and an optional building, or a text room code holding a number
 * after U.
 */
using System;
using System.Collections.ObjectModel;

namespace PrivaLor.Service
{
    public class IpButtonInfoCheckService
    {
        public IpButtonInfoCheckService()
        {
        }

        public bool Check(PrivaLor.Model.ButtonInfo item, ObservableCollection<PrivaLor.Model.ButtonInfo> afterCheckList, out string error)
        {
            try
            {
                //房间号
                if (!int.TryParse(item.Room, out int t))
                {
                    if (item.Room == "GU")
                    {
                        afterCheckList.Add(item);

                        error = null;
                        return true;

                    }
                    // Takes the text after the first U. U5 gives 5 and is accepted, while AU40
                    // gives 40 and is rejected. A code with no U makes index 1 out of range, which
                    // the general handler reports. ID and building are not checked on this path.
                    int r = int.Parse(item.Room.Split('U')[1]);
                    if (r < 1 || r > 32)
                    {
                        throw new ArgumentException(" " + Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.Room);

                    }
                    afterCheckList.Add(item);
                }
                else
                {
                    int i = int.Parse(item.ID);
                    int rm = int.Parse(item.Room);
                    if (i < 1 || i > 36)
                    {
                        throw new ArgumentException(" " + Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.ID);
                    }
                    // The building is optional. When present it must be 0..999, and text that is
                    // not a number goes to the general handler.
                    if (!string.IsNullOrEmpty(item.Build))
                    {
                        int builniddata = Convert.ToInt32(item.Build);
                        if (builniddata < 0 || builniddata > 999)
                        {

                            throw new ArgumentException(" " + Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.Build);
                        }
                    }
                    // Room must be 1..1900 here, wider than the 1..200 allowed in
                    // ButtonInfoCheckService.
                    if (rm < 1 || rm > 1900)
                    {
                        throw new ArgumentException(" " + Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.Room);
                    }
                    afterCheckList.Add(item);
                }


                error = null;
                return true;
            }
            catch (ArgumentException ex)
            {
                error = ex.Message;
                return false;
            }
            catch (Exception)
            {
                error = Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.ID + "-" + item.Build + "-" + item.Room + " ";
                return false;
            }

        }
    }
}
