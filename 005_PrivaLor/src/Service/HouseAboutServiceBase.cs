/*
 * Builds the key/value option lists for building, house and No5 selections, where each key is a
 * number and each value is its decimal text. The lists depend on the house type and, for houses,
 * on the device type. All methods are virtual so HouseAboutService_SR715 can replace the ranges,
 * and HouseAboutServiceFactory decides which class callers get.
 */
using PrivaLor.ComEnum;
using System;
using System.Collections.Generic;

namespace PrivaLor.Service
{
    public class HouseAboutServiceBase
    {
        /// <summary>
        /// Nomal houses get buildings 1..999, and any other house type gets the single entry 0. In
        /// this class the device type does not change the result.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> GetBuildList(HouseTypeEnum houseType, PrivaLor.Data.Device.Type devType)
        {
            List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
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
            return data;
        }

        /// <summary>
        /// Door station, card unit and elevator devices each get houses 1..16, whatever the house
        /// type.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> GetHouseList(HouseTypeEnum houseType, PrivaLor.Data.Device.Type devType)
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
                for (int i = 1; i <= 16; i++)
                {
                    data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }

                return data;
            }
            else
            {
                List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
                // Nomal codes are i*100+j, with i from 1 to 63 and j from 1 to 32. Keys therefore
                // run 101..132, 201..232 and so on up to 6332, giving 2016 entries with gaps such
                // as 133..200.
                if (houseType == HouseTypeEnum.Nomal)
                {
                    for (int i = 1; i <= 63; i++)
                    {
                        for (int j = 1; j <= 32; j++)
                        {
                            data.Add(new KeyValuePair<int, string>(i * 100 + j, (i * 100 + j).ToString()));
                        }
                    }

                    return data;
                }
                else
                {
                    // Other house types get the plain sequence 1..999.
                    for (int i = 1; i <= 999; i++)
                    {
                        data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                    }

                    return data;
                }
            }
        }

        /// <summary>
        /// Both branches yield the same list, 1..4.
        /// </summary>
        public virtual List<KeyValuePair<int, string>> GetNo5List(HouseTypeEnum houseType)
        {
            List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();
            if (houseType == HouseTypeEnum.Nomal)
            {
                for (int i = 1; i <= 4; i++)
                {
                    data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }
                return data;
            }
            else
            {
                for (int i = 1; i <= 4; i++)
                {
                    data.Add(new KeyValuePair<int, string>(i, i.ToString()));
                }
                return data;
            }
        }
    }
}
