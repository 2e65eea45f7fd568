/*
 * Validates one button entry's numeric ID and room, appends it to the accepted list only when both
 * are in range, and otherwise reports a localized message.
 */
using System;
using System.Collections.ObjectModel;

namespace PrivaLor.Service
{
    public class ButtonInfoCheckService
    {
        public ButtonInfoCheckService()
        {
        }

        public bool Check(PrivaLor.Model.ButtonInfo item, ObservableCollection<PrivaLor.Model.ButtonInfo> afterCheckList, out string error)
        {
            try
            {
                // A null ID or Room throws ArgumentNullException, which the ArgumentException
                // handler catches. Non-numeric text goes to the general handler instead, whose
                // message lists both ID and Room.
                int i = int.Parse(item.ID);
                int rm = int.Parse(item.Room);
                // ID must be 1..36 and room 1..200. ID is checked first, so for ID 40 and room 300
                // only the ID appears in the error.
                if (i < 1 || i > 36)
                {
                    throw new ArgumentException(" " + Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.ID);
                }
                if (rm < 1 || rm > 200)
                {
                    throw new ArgumentException(" " + Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.Room);
                }
                afterCheckList.Add(item);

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
                error = Lang.ReadResxBystrKey("msgDataValid") + "\r\n" + item.ID + " " + item.Room + " ";
                return false;
            }

        }
    }
}
