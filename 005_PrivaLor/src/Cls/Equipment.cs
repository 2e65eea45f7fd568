namespace ManagerCenter.Cls
{
    /// <summary>
    /// A device by its number: two decimal digits of device type, then for unit devices build (2), unit (2),
    /// room (4) and No5 (2), for the others the device number (4). EQUIP_NUMBER is the number without No5.
    /// </summary>
    public class Equipment
    {
        public enum Equipment_Type { None, DKW_TwoPlace, Phone, VIIP_VIRTUAL, VIIP_VIRTUAL_INDOOR }

        public Equipment_Type EType;
        public int Type, Build, Unit, Num, No, No5;
        public string EQUIP_NUMBER, EQUIP_NUMBER_ALL, SoftVersion, IP, BUDname;

        public Equipment(string number)
        {
            EQUIP_NUMBER_ALL = EQUIP_NUMBER = number;
            Type = int.Parse(number.Substring(0, 2));
            if (PrivaLor.Data.Device.IsUnitDevice(Type) && number.Length >= 10)
            {
                Build = int.Parse(number.Substring(2, 2));
                Unit = int.Parse(number.Substring(4, 2));
                Num = int.Parse(number.Substring(6, 4));
                No5 = number.Length >= 12 ? int.Parse(number.Substring(10, 2)) : 0;
                EQUIP_NUMBER = number.Substring(0, 10);
            }
            else
            {
                Num = int.Parse(number.Substring(2, 4));
            }
            BUDname = number;
        }
    }

    public class CmdMain
    {
        /// <summary>Function and sub-command bytes (38/39) of the UDP 8300 head: card administration.</summary>
        public enum CmdEnum { CMD_ADMIN = 0x04, CMD_ADMIN_CARD_REGISTER = 0x01 }
    }
}
