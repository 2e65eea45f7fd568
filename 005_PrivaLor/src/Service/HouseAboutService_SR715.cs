/*
 * Overrides the building and house option lists with wider ranges and inherits GetNo5List
 * unchanged from HouseAboutServiceBase. As in the base class, keys are numbers and values are
 * their decimal text.
 */
using PrivaLor.ComEnum;
using System;
using System.Collections.Generic;

namespace PrivaLor.Service
{
    public class HouseAboutService_SR715 : HouseAboutServiceBase
    {
        public override List<KeyValuePair<int, string>> GetBuildList(HouseTypeEnum houseType, PrivaLor.Data.Device.Type devType)
        {
            List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
            // Only elevators differ by device type here. A Nomal elevator gets buildings 1..999
            // plus 1000, 1000 entries in all, while other Nomal devices get 1..999. Non-Nomal
            // house types always get the single entry 0.
            if (devType == PrivaLor.Data.Device.Type.DEV_ELEVOTAR)
            {
                if (houseType == HouseTypeEnum.Nomal)
                {
                    for (int i = 1; i <= 999; i++)
                    {
                        data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                    // Added after the loop, so 1000 is the last option.
                    data.Add(new KeyValuePair<int, string>(1000, 1000.ToString()));
                }
                else
                {
                    // The single-pass loop adds just key 0 with text "0".
                    for (int i = 0; i <= 0; i++)
                    {
                        data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                }
            }
            else
            {
                if (houseType == HouseTypeEnum.Nomal)
                {
                    for (int i = 1; i <= 999; i++)
                    {
                        data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                }
                else
                {
                    for (int i = 0; i <= 0; i++)
                    {
                        data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Door stations and card units keep the base range 1..16, and elevators widen to 1..32.
        /// </summary>
        public override List<KeyValuePair<int, string>> GetHouseList(HouseTypeEnum houseType, PrivaLor.Data.Device.Type devType)
        {
            if (devType == Data.Device.Type.DEV_DOORSTATION)
            {
                List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
                for (int i = 1; i <= 16; i++)
                {
                    data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }

                return data;
            }
            else if (devType == Data.Device.Type.DEV_CARDUNIT)
            {
                List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
                for (int i = 1; i <= 16; i++)
                {
                    data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }

                return data;
            }
            else if (devType == Data.Device.Type.DEV_ELEVOTAR)
            {
                List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
                for (int i = 1; i <= 32; i++)
                {
                    data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }

                return data;
            }
            else
            {
                List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
                // Unlike the base class, Nomal houses here use the plain numbers 1..1900, 1900
                // entries, instead of i*100+j codes; other house types get 1..999. These bounds
                // match the room and building checks in IpButtonInfoCheckService.
                if (houseType == HouseTypeEnum.Nomal)
                {
                    for (int i = 1; i <= 1900; i++)
                    {
                        data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }

                    return data;
                }
                else
                {
                    for (int i = 1; i <= 999; i++)
                    {
                        data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }

                    return data;
                }
            }
        }
    }
}
