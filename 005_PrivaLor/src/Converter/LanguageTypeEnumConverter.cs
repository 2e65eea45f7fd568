/*
 * Six WPF value converters turn device setting enums into display strings and back. Each Convert
 * returns an empty string for null or for an enum value it has no case for. Each ConvertBack
 * returns a boxed nullable enum that stays null when the text matches nothing. Language and volume
 * labels are fixed literals. Device and house type labels are fetched from Lang.ReadResxBystrKey
 * on every call. The unlock time label is built from the enum's integer value. Convert and
 * ConvertBack must use the same literals or resource keys, or a shown value will not convert back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using PrivaLor.ComEnum;

namespace PrivaLor.Converter
{
   [ValueConversion(typeof(string), typeof(LanguageTypeEnum))]
    public class LanguageTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// Unboxes value straight to LanguageTypeEnum, so a binding that passes any other type
        /// throws InvalidCastException instead of reaching the empty result.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            LanguageTypeEnum type = (LanguageTypeEnum)value;
            string str =string.Empty;
            switch (type)
            {
                // Each language is shown by its own native name as a fixed literal, so the list
                // reads the same whatever UI language is active.
                case LanguageTypeEnum.ZH_CN:
                    str = "简体中文";
                    break;
                case LanguageTypeEnum.IT_IT:
                    str = "Italiano";
                    break;
                case LanguageTypeEnum.EN_US:
                    str = "English";
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// Exact, case-sensitive match against the same three literals Convert produces, so each
        /// named language round-trips. A null value reaches the default branch, and any other text
        /// also yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LanguageTypeEnum? val = null;
            switch ((string)value)
            {
                case "简体中文":
                    val = LanguageTypeEnum.ZH_CN;
                    break;
                case "Italiano":
                    val = LanguageTypeEnum.IT_IT;
                    break;
                case "English":
                    val = LanguageTypeEnum.EN_US;
                    break;
                default:
                    break;
            }
            return val;
        }
    }

    [ValueConversion(typeof(string), typeof(WriteDeviceTypeEnum))]
    public class WriteDeviceTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// Both labels come from Lang.ReadResxBystrKey, so ConvertBack must look up the same two
        /// keys for a round trip to work.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            WriteDeviceTypeEnum type = (WriteDeviceTypeEnum)value;
            string str = string.Empty;
            switch (type)
            {
                case WriteDeviceTypeEnum.OS:
                    str = Lang.ReadResxBystrKey("RemoteManage_devicetypecomboB_columns2");
                    break;
                case WriteDeviceTypeEnum.WALL:
                    str = Lang.ReadResxBystrKey("RemoteManage_devicetypecomboB_columns1");
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// Compares with string.Equals, which is ordinal and case-sensitive, against freshly
        /// fetched labels. OS is tested first, so if both keys returned the same text the result
        /// would be OS.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            WriteDeviceTypeEnum? val = null;
            string str = (string)value;
            if (str.Equals(Lang.ReadResxBystrKey("RemoteManage_devicetypecomboB_columns2")))
            {
                val = WriteDeviceTypeEnum.OS;
            }
            else if (str.Equals(Lang.ReadResxBystrKey("RemoteManage_devicetypecomboB_columns1")))
            {
                val = WriteDeviceTypeEnum.WALL;
            }
            return val;
        }
    }

    [ValueConversion(typeof(string), typeof(HouseTypeEnum))]
    public class HouseTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// Same pattern as the device type converter: Nomal and Villa map to the strings returned
        /// for two resource keys, and any other value gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            HouseTypeEnum type = (HouseTypeEnum)value;
            string str = string.Empty;
            switch (type)
            {
                case HouseTypeEnum.Nomal:
                    str = Lang.ReadResxBystrKey("lblDeviceInfoBuilding");
                    break;
                case HouseTypeEnum.Villa:
                    str = Lang.ReadResxBystrKey("2022081704");
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// Mirror of Convert. These keys must stay identical to those above, or a value shown by
        /// Convert converts back to null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            HouseTypeEnum? val = null;
            string str = (string)value;
            if (str.Equals(Lang.ReadResxBystrKey("lblDeviceInfoBuilding")))
            {
                val = HouseTypeEnum.Nomal;
            }
            else if (str.Equals(Lang.ReadResxBystrKey("2022081704")))
            {
                val = HouseTypeEnum.Villa;
            }
            return val;
        }
    }
    [ValueConversion(typeof(string), typeof(UnlockTimeTypeEnum))]
    public class UnlockTimeTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// There is no lookup table: the label is the enum's underlying integer followed by " s".
        /// For example, a member whose value is 30 becomes "30 s". Every defined member, and any
        /// integer cast to the enum, gets a label.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            UnlockTimeTypeEnum type = (UnlockTimeTypeEnum)value;
            string str = string.Empty;
           
                str = ((int)type).ToString()+" s";
           
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UnlockTimeTypeEnum? val = null;
            string str = (string)value;
            // Empty or null text gives null. Otherwise " s" is removed and the rest is parsed, so
            // "30 s" returns the member with value 30. Text that is not an integer after removal
            // makes int.Parse throw FormatException. The parsed integer is cast without checking
            // that the enum defines it.
            if(!string.IsNullOrEmpty(str))
            {
                val = (UnlockTimeTypeEnum)int.Parse(str.Replace(" s",""));
            }
            return val;
        }
    }
    [ValueConversion(typeof(string), typeof(RingingVolumeTypeEnum))]
    public class RingingVolumeTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// Labels are fixed English words, not resource strings, and ConvertBack tests these words
        /// first.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            RingingVolumeTypeEnum type = (RingingVolumeTypeEnum)value;
            string str = string.Empty;
            switch (type)
            {
                case RingingVolumeTypeEnum.Low:
                    str = "Low";
                    break;
                case RingingVolumeTypeEnum.Medium:
                    str = "Medium";
                    break;
                case RingingVolumeTypeEnum.High:
                    str = "High";
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// Matches the three English words first. Any other text is compared with the strings for
        /// three resource keys, so a localized label also maps back to Low, Medium or High. Text
        /// matching neither set yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RingingVolumeTypeEnum? val = null;
            switch ((string)value)
            {
                case "Low":
                    val = RingingVolumeTypeEnum.Low;
                    break;
                case "Medium":
                    val = RingingVolumeTypeEnum.Medium;
                    break;
                case "High":
                    val = RingingVolumeTypeEnum.High;
                    break;
                default:
                    if (((string)value).Equals(Lang.ReadResxBystrKey("2022081708")))
                    {
                        val = RingingVolumeTypeEnum.Low;
                    }
                    else if (((string)value).Equals(Lang.ReadResxBystrKey("2022081709")))
                    {
                        val = RingingVolumeTypeEnum.Medium;
                    }
                    else if (((string)value).Equals(Lang.ReadResxBystrKey("2022081710")))
                    {
                        val = RingingVolumeTypeEnum.High;
                    }
                    break;
            }
            return val;
        }
    }
    [ValueConversion(typeof(string), typeof(CallVolumeTypeEnum))]
    public class CallVolumeTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// Same labels and keys as the ringing volume converter, applied to CallVolumeTypeEnum. A
        /// label change made in only one of the two makes the volume lists display differently.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            CallVolumeTypeEnum type = (CallVolumeTypeEnum)value;
            string str = string.Empty;
            switch (type)
            {
                case CallVolumeTypeEnum.Low:
                    str = "Low";
                    break;
                case CallVolumeTypeEnum.Medium:
                    str = "Medium";
                    break;
                case CallVolumeTypeEnum.High:
                    str = "High";
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// Same two-stage match as the ringing volume ConvertBack, using the same three resource
        /// keys.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CallVolumeTypeEnum? val = null;
            switch ((string)value)
            {
                case "Low":
                    val = CallVolumeTypeEnum.Low;
                    break;
                case "Medium":
                    val = CallVolumeTypeEnum.Medium;
                    break;
                case "High":
                    val = CallVolumeTypeEnum.High;
                    break;
                default:
                    if (((string)value).Equals(Lang.ReadResxBystrKey("2022081708")))
                    {
                        val = CallVolumeTypeEnum.Low;
                    }
                    else if (((string)value).Equals(Lang.ReadResxBystrKey("2022081709")))
                    {
                        val = CallVolumeTypeEnum.Medium;
                    }
                    else if (((string)value).Equals(Lang.ReadResxBystrKey("2022081710")))
                    {
                        val = CallVolumeTypeEnum.High;
                    }
                    break;
            }
            return val;
        }
    }
}
