/*
 * Converts between the 6-byte device ID used for remote commands and a 10.x.x.x address, and
 * writes the result into the shared buffers WelnonorCMD.ipDestAdd_H and WelnonorCMD.DestAdd_H. An
 * ID is a type byte followed by BCD digit pairs. The address packs a 10-bit network number into
 * its second byte and the top two bits of its third; the remaining bits, split by device type,
 * hold an address, a door or device-kind index and a sub-address. Network 0 marks system-level
 * devices, 1023 marks phones with no network number, and other values carry unit devices or
 * phones.
 */
using System;
using PrivaLor.Dravevio.Global;

namespace PrivaLor.Dravevio.Tool
{
    public class ipid
    {
        /// <summary>
        /// The type bytes equal the matching Device.Type values; for example, 97 is 0x61, the
        /// indoor phone.
        /// </summary>
        const byte DEV_TYPE_UNKNOW = 0;/**< 未知设备 */
        const byte DEV_TYPE_TEST = 1;   /**<  测试板 >@hideinitializer */
        const byte DEV_TYPE_PC = 17;     /**< PC管理机 >@hideinitializer */
        const byte DEV_TYPE_GUARD = 18; /**<  管理机 >@hideinitializer */
        const byte DEV_TYPE_PERIMETERGATE = 19;   /**<  围墙机 >@hideinitializer */
        const byte DEV_TYPE_CARD = 20;  /**< 刷卡头（联网） >@hideinitializer */
        const byte DEV_TYPE_IPCAMERA = 21;   /**<  IP摄像头 >@hideinitializer */
        const byte DEV_TYPE_POWER_MODULE = 22;/**< POWER模块 */
//plus by 20171113 for IP模块 >
        const byte DEV_TYPE_GUARDUNIT = 49;    /**<  管理机(单元)>@hideinitializer */
        const byte DEV_TYPE_DOORSTATION = 50;   /**<  门口机(单元)>@hideinitializer */
        const byte DEV_TYPE_CARDUNIT = 52;   /**<  单元刷卡头 >@hideinitializer */
        const byte DEV_TYPE_ELEVOTAR = 53;   /**< 电梯联动模块 >@hideinitializer */
        const byte DEV_TYPE_UNIT_POWER_MODULE = 54;   /**< 单元电源模块 >@hideinitializer */
        const byte DEV_TYPE_INDOORPHONE = 97;  /**<  室内机 >@hideinitializer */
        const byte DEV_TYPE_SECONDOORSTATION = 98;  /**<  小门口机>@hideinitializer */
        /**
        * @brief BCD转换十进制

        * @param bcd 
        * @return 返回
        **/
        static public byte BCDToInt(byte bcd)
        {
            // Reads two packed decimal digits, so 0x47 gives 47.
            byte val;

            val = (byte)(((bcd >> 4) & 0x0F) * 10 +
                (bcd & 0x0F));

            return val;
        }
		/**
        * @brief 十进制转BCD
        * @param value 
        * @return 返回
        **/
        static public byte IntToBCD(int value)
        {
            byte bcd;
            // Packs a value from 0 to 99 into two nibbles, so 47 becomes 0x47.
            bcd = (byte)((value / 10 << 4) & 0xF0);
            bcd += (byte)((value % 10) & 0x0F);

            return bcd;
        }
		/**
        * @brief 获取IP字符串

        * @param ip 
        * @return 返回
        **/
        static public string ip_to_string(byte[] ip)
        {
            string s = "";
            s += (ip[0] & 0xFF).ToString() + "." +
                (ip[1] & 0xFF).ToString() + "." +
                (ip[2] & 0xFF).ToString() + "." +
                (ip[3] & 0xFF).ToString();
            return s;
        }
		/**
        * @brief 远程发命令时，ID转IP

        * @param ID 
        * @return 返回
        **/
        static public int Change_IDToIP(byte[] ID)
        {
            // Returns 1 after copying the four address bytes into WelnonorCMD.ipDestAdd_H, or
            // returns 0 without touching it when a field is out of range or the type is not
            // handled; the first address byte is set to 10 in every case.
            byte[] IPtemp = new byte[4];
            IPtemp[0] = 10;

            byte type = ID[0];

            if (type == DEV_TYPE_INDOORPHONE)  //if 1
            {
                int temp, addr;   byte door;
                temp = BCDToInt(ID[1]) * 10 + BCDToInt(ID[2]);
                if (temp > 999) { return 0; }
                // A zero network stores 1023 with all ten bits set, so byte 1 becomes 255; the
                // address then spans the low six bits of byte 2 and the low five bits of byte 3,
                // with door-1 in the top three bits.
                if (temp == 0)
                {
                    temp = 1023;  //网络位
                    addr = BCDToInt(ID[3]) * 100 + BCDToInt(ID[4]);
                    door = BCDToInt(ID[5]);	//防区

                    IPtemp[1] = (byte)((temp >> 2) & 0xff);
                    IPtemp[2] = (byte)(((temp & 0x03) << 6) | ((addr >> 5) & 0xff));
                    IPtemp[3] = (byte)(((addr & 0x1F)) | ((door - 1) << 5));
                }
                else
                {
                    byte high, low;
                    high = BCDToInt(ID[3]);
                    // high goes into the low six bits of byte 2 and low-1 into the low five bits
                    // of byte 3, hence the ranges 1–63 and 1–32; door 1–6 is stored as 0–5 in the
                    // top three bits.
                    if (high < 1 || high > 63) { return 0; }
                    low = BCDToInt(ID[4]);
                    if (low < 1 || low > 32) { return 0; }
                    door = BCDToInt(ID[5]);	//防区
                    if (door < 1 || door > 6) { return 0; }


                    IPtemp[1] = (byte)((temp >> 2) & 0xff);
                    IPtemp[2] = (byte)(((temp & 0x03) << 6) | high);
                    IPtemp[3] = (byte)((((door - 1) << 5) & 0xE0) | (low - 1));
                }
            }
            else if (type == DEV_TYPE_SECONDOORSTATION)
            {
                int temp, addr;   byte door;	//小门口机最多31个，占用5比特暂时够了
                temp = BCDToInt(ID[1]) * 10 + BCDToInt(ID[2]);
                if (temp > 999) { return 0; }
                if (temp == 0)
                {
                    temp = 1023;  //网络位
                    addr = BCDToInt(ID[3]) * 100 + BCDToInt(ID[4]);
                    // Small door stations reuse the phone layout with the door shifted up by 6, so
                    // their field holds 6 or 7 after subtracting one; Change_IPToID uses this to
                    // tell them apart from phones.
                    door = (byte)(BCDToInt(ID[5]) + 6);	//小门口机区域范围：7/8

                    IPtemp[1] = (byte)((temp >> 2) & 0xff);
                    IPtemp[2] = (byte)(((temp & 0x03) << 6) | ((addr >> 5) & 0xff));
                    IPtemp[3] = (byte)(((addr & 0x1F)) | ((door - 1) << 5));
                }
                else
                {
                    byte high, low;
                    high = BCDToInt(ID[3]);
                    if (high < 1 || high > 63) { return 0; }
                    low = BCDToInt(ID[4]);
                    if (low < 1 || low > 32) { return 0; }
                    door = (byte)(BCDToInt(ID[5]) + 6);	//小门口机区域范围：7/8
                    if (door < 7 || door > 8) { return 0; }

                    IPtemp[1] = (byte)((temp >> 2) & 0xff);
                    IPtemp[2] = (byte)(((temp & 0x03) << 6) | high);
                    IPtemp[3] = (byte)((((door - 1) << 5) & 0xE0) | (low - 1));
                }
            }
            else if (type == DEV_TYPE_DOORSTATION || type == DEV_TYPE_ELEVOTAR || type == DEV_TYPE_CARDUNIT || type == DEV_TYPE_UNIT_POWER_MODULE)	//if 1
            {
                int temp; byte enu;
                // For unit devices, byte 2 keeps only the two network bits and leaves its low six
                // bits zero. Byte 3 packs addr-1 into its top five bits and the device kind 0–3
                // into its low three; for example, door station ID {0x32, 0x01, 0x23, 0x00, 0x05,
                // 0x00} gives 10.8.64.32.
                temp = BCDToInt(ID[1]) * 10 + BCDToInt(ID[2]); 	//三个字节：XXX|XXXXX|XXX
                if (temp > 999) { return 0; }
                byte addr;
                addr = (byte)(BCDToInt(ID[3]) * 100 + BCDToInt(ID[4]));
                if (addr < 1 || addr > 32) { return 0; }
                switch (type)
                {
                    case DEV_TYPE_DOORSTATION: enu = 0; break;
                    case DEV_TYPE_ELEVOTAR: enu = 1; break;
                    case DEV_TYPE_CARDUNIT: enu = 2; break;
                    case DEV_TYPE_UNIT_POWER_MODULE: enu = 3; break;
                    default: return 0;
                }

                IPtemp[1] = (byte)((temp >> 2) & 0xff);
                IPtemp[2] = (byte)((temp & 0x03) << 6);
                IPtemp[3] = (byte)((((addr - 1) << 3) & 0xF8) | enu);

            }
            else
            {
                byte addr, enu;
                // System-level devices leave the network at 0: byte 1 is 0, byte 2 holds the kind
                // 0–5 and byte 3 holds the address 1–32; GUARD and GUARDUNIT share kind 1.
                addr = (byte)(BCDToInt(ID[1]) * 100 + BCDToInt(ID[2]));
                if (addr < 1 || addr > 32) { return 0; }

                switch (type)
                {
                    case DEV_TYPE_PC: enu = 0; break;
                    case DEV_TYPE_GUARD: enu = 1; break;
                    case DEV_TYPE_GUARDUNIT: enu = 1; break;
                    case DEV_TYPE_PERIMETERGATE: enu = 2; break;
                    case DEV_TYPE_IPCAMERA: enu = 3; break;
                    case DEV_TYPE_CARD: enu = 4; break;
                    case DEV_TYPE_POWER_MODULE: enu = 5; break;
                    default: return 0;
                }

                IPtemp[1] = 0;
                IPtemp[2] = enu;
                IPtemp[3] = addr;
            }


            // Shared static buffer, overwritten by the next successful call.
            Array.Copy(IPtemp, 0, WelnonorCMD.ipDestAdd_H, 0, 4);
            System.Console.WriteLine(WelnonorCMD.ipDestAdd_H);

            return 1;
        }
		/**
        * @brief 远程发命令时，IP转ID

        * @param IP 
        * @return 返回
        **/
        public byte Change_IPToID(byte[] IP)
        {
            // Decodes an address back into a 6-byte ID, copies it to WelnonorCMD.DestAdd_H and
            // returns 1; IP[0] in the caller's array is set to 10.
            byte[] IDtemp = new byte[6];
            byte t;
            byte devType;
            byte door_basic;
            int network = 0;

            IP[0] = 10;

            network = IP[1];
            network <<= 2;
            network += ((IP[2] & 0xC0) >> 6);

            if (network == 0) //推断出是管理机，PC机和Power的情况
            {
                t = IP[3];
                devType = (byte)(IP[2] & 0x3F);

                // A kind outside 0–5 leaves IDtemp[0] at 0, the unknown type.
                switch (devType)
                {
                    case 0: IDtemp[0] = DEV_TYPE_PC; break;
                    case 1: IDtemp[0] = DEV_TYPE_GUARD; break;
                    case 2: IDtemp[0] = DEV_TYPE_PERIMETERGATE; break;

                    case 3: IDtemp[0] = DEV_TYPE_IPCAMERA; break;
                    case 4: IDtemp[0] = DEV_TYPE_CARD; break;
                    case 5: IDtemp[0] = DEV_TYPE_POWER_MODULE; break;
                }

                // The address is split into hundreds and the remainder, each stored as BCD, so 5
                // becomes 0x00 and 0x05.
                IDtemp[1] = IntToBCD((byte)(t / 100));
                IDtemp[2] = IntToBCD((byte)(t % 100));
                IDtemp[3] = 0;
                IDtemp[4] = 0;
                IDtemp[5] = 0;
            }

            else if (network == 1023)
            {
                int addr;
                // Rebuilds the 11-bit address from six bits of byte 2 and five bits of byte 3; the
                // door field plus one gives 1–8.
                addr = (IP[2] & 0x3F);
                addr <<= 5;
                addr += (IP[3] & 0x1F);
                door_basic = (byte)((IP[3] & 0xE0) >> 5);
                door_basic = (byte)(door_basic + 1);
                IDtemp[1] = 0;
                IDtemp[2] = 0;
                IDtemp[3] = IntToBCD((byte)(addr / 100));
                IDtemp[4] = IntToBCD((byte)(addr % 100));
                IDtemp[5] = IntToBCD(door_basic);
                // For 0–9 the BCD byte equals the decimal value, so doors 7 and 8 become small
                // door station 1 and 2, and lower values stay indoor-phone doors.
                if (IDtemp[5] > 6)
                {
                    IDtemp[5] -= 6;
                    IDtemp[0] = DEV_TYPE_SECONDOORSTATION;
                }
                else
                {
                    IDtemp[0] = DEV_TYPE_INDOORPHONE;
                }
            }
            else
            {
                byte high, low;
                high = (byte)(IP[2] & 0x3F);
                if (high == 0)
                {
                    devType = (byte)(IP[3] & 0x07);
                    door_basic = (byte)(((IP[3] & 0xF8) >> 3) + 1);
                    switch (devType)
                    {
                        case 0: IDtemp[0] = DEV_TYPE_DOORSTATION; break;
                        case 1: IDtemp[0] = DEV_TYPE_ELEVOTAR; break;
                        case 2: IDtemp[0] = DEV_TYPE_CARDUNIT; break;
                        case 3: IDtemp[0] = DEV_TYPE_UNIT_POWER_MODULE; break;
                    }
                    // The network is split into tens and units, each stored as BCD.
                    IDtemp[1] = IntToBCD((byte)(network / 10));
                    IDtemp[2] = IntToBCD((byte)(network % 10));
                    IDtemp[3] = IntToBCD((byte)(door_basic / 100));
                    IDtemp[4] = IntToBCD((byte)(door_basic % 100));
                    IDtemp[5] = 0;
                }
                else
                {
                    low = (byte)((IP[3] & 0x1F) + 1);
                    door_basic = (byte)(((IP[3] & 0xE0) >> 5) + 1);

                    IDtemp[1] = IntToBCD((byte)(network / 10));
                    IDtemp[2] = IntToBCD((byte)(network % 10));
                    IDtemp[3] = IntToBCD(high);
                    IDtemp[4] = IntToBCD(low);
                    IDtemp[5] = IntToBCD(door_basic);

                    //早期的SMALL门口机为0，4，6，7。后期为0，1，7，8
                    if (IDtemp[5] > 6)
                    {
                        IDtemp[5] -= 6;
                        IDtemp[0] = DEV_TYPE_SECONDOORSTATION;
                    }
                    else
                    {
                        IDtemp[0] = DEV_TYPE_INDOORPHONE;
                    }
                }
            }

            // The six ID bytes overwrite the shared destination buffer.
            Array.Copy(IDtemp, 0, WelnonorCMD.DestAdd_H, 0, 6);
            System.Console.WriteLine(WelnonorCMD.DestAdd_H);
            return 1;
        }

    }
}
