/*
 * Holds the user's choices for writing to a device: five nullable enum selections plus three
 * free-text number strings. Each property simply wraps its backing field, with no validation or
 * change notification. A separate Config class keeps one process-wide customer name.
 */
using PrivaLor.ComEnum;
using System;

namespace PrivaLor
{
    public class MainModel
    {
      
        /// <summary>
        /// Nullable so that "not yet chosen" can be told apart from any enum value. It starts out
        /// null. The other four enum fields follow the same pattern.
        /// </summary>
        private WriteDeviceTypeEnum? writeDeviceType;

        public WriteDeviceTypeEnum? WriteDeviceType
        {
            get { return writeDeviceType; }
            set { writeDeviceType = value; }
        }

        

        private UnlockTimeTypeEnum? unlockTime;

        public UnlockTimeTypeEnum? UnlockTime
        {
            get { return unlockTime; }
            set { unlockTime = value; }
        }


        private CallVolumeTypeEnum? callVolume;

        public CallVolumeTypeEnum? CallVolume
        {
            get { return callVolume; }
            set { callVolume = value; }
        }

        private RingingVolumeTypeEnum? ringingVolume;

        public RingingVolumeTypeEnum? RingingVolume
        {
            get { return ringingVolume; }
            set { ringingVolume = value; }
        }


        private HouseTypeEnum? houseType;

        public HouseTypeEnum? HouseType
        {
            get { return houseType; }
            set { houseType = value; }
        }



        /// <summary>
        /// Starts as null rather than empty until something assigns it, and any string is accepted.
        /// </summary>
        private String buildNum;

        public String BuildNum
        {
            get { return buildNum; }
            set { buildNum = value; }
        }

        private String houseNum;

        public String HouseNum
        {
            get { return houseNum; }
            set { houseNum = value; }
        }

        private String num;

        public String Num
        {
            get { return num; }
            set { num = value; }
        }
    }

    public class Config
    {
        public Config()
        {
        }
        /// <summary>
        /// Static, so one value is shared by every part of the program and by every Config
        /// instance. It starts as an empty string.
        /// </summary>
        public static string CustomerName = string.Empty;
    }
}
