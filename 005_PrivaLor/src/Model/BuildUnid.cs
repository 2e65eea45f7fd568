/*
 * Builds display labels for locations from building, unit and room numbers, using localized label
 * words read when the type is first initialized. A static mode flag, shared by every caller,
 * decides whether the unit number gets its own label or runs straight after the building number.
 * Three helpers wrap GetBuildUnidName with area and resident parts joined by ">>", so changing
 * that method changes all three. The villa, resident-only, building-only and unit-only helpers do
 * not use it.
 */
using System.Linq;
using System.Security.Cryptography;

namespace PrivaLor.Model
{
    public class BuildUnid
    {
        public enum BuildUnidType
        { 
            Disjoin=1,
            Join=2
        }
        /// <summary>
        /// Defaults to Disjoin. Because it is static, a change made through RWBuildUnidType affects
        /// every label built afterwards in the process.
        /// </summary>
        public static BuildUnidType _RWBuildUnidType = BuildUnidType.Disjoin;
        public static BuildUnidType RWBuildUnidType 
        {
            get
            {
                return _RWBuildUnidType;
            }
            set
            {
                _RWBuildUnidType = value;
            }
        }


        /// <summary>
        /// These label words are read at type initialization and concatenated into the labels
        /// below.
        /// </summary>
        public static string _strbuild = Lang.ReadResxBystrKey("AlarmDeal_String1");    //栋
        public static string _strunit = Lang.ReadResxBystrKey("AlarmDeal_String2");    //单元
        public static string _resident = Lang.ReadResxBystrKey("AlarmDeal_String3");    //住户

        public static string _villa = Lang.ReadResxBystrKey("UnitConfig_villa");   //别墅机

        public static string GetBuildUnidName(int buildno, int unitno)
        {
            string result=string.Empty;
            // Building 0 with unit 0 yields the villa word in either mode. Only both zero counts,
            // so (0, 5) still goes through the mode branches.
            if (buildno == 0 && unitno == 0)
            {
                result = _villa;
                return result;
            }
            // With buildno 3 and unitno 12, Join gives the building word followed by "312".
            // Disjoin gives the building word, "3", the unit word, then "12". Any other mode value
            // leaves the result empty.
            if(RWBuildUnidType==BuildUnidType.Join)
            {
                result = _strbuild + buildno.ToString() + unitno.ToString();
            }
            else if(RWBuildUnidType==BuildUnidType.Disjoin)
            {
                result = _strbuild + buildno.ToString() + _strunit + unitno.ToString();
            }
            return result;
        }

        public static string GetBuildUnidResidentName(int buildno, int unitno,int roomno)
        {
            // D4 pads the room number to at least four digits: 7 becomes "0007", and 12345 stays
            // "12345".
            string result = GetBuildUnidName(buildno, unitno) + ">>" + _resident + roomno.ToString("D4");
            return result;
        }
        public static string GetResidentName(int roomno)
        {
            string result = _resident + roomno.ToString("D4");
            return result;
        }

        public static string GetAreaBuildUnidResidentName(string area_name,int buildno, int unitno, int roomno)
        {
            string result = area_name + ">>" + GetBuildUnidResidentName(buildno, unitno, roomno);
            return result;
        }

        public static string GetAreaBuildUnidName(string area_name, int buildno, int unitno)
        {
            string result = area_name + ">>" + GetBuildUnidName(buildno,unitno);
            return result;
        }

        public static string GetAreaVillaResidentName(string area_name, int roomno)
        {
            // Villa labels use the villa word in place of the building and unit part, so they do
            // not depend on the mode flag.
            string result = area_name + ">>" + _villa + ">>" + _resident + roomno.ToString("D4");
            return result;
        }

        public static string GetAreaVillaName(string area_name)
        {
            string result = area_name + ">>" + _villa;
            return result;
        }

        public static string GetVillaResidentName(int roomno)
        {
            string result = _villa + ">>" + _resident+ roomno.ToString("D4");
            return result;
        }

        public static string GetBuildName(int buildno)
        {
            // Here the number comes before the word, with a space between them; 5 gives "5 "
            // followed by the building word, the reverse of the order in GetBuildUnidName.
            string result = string.Format("{0} {1}", buildno, _strbuild);
            return result;
        }
        public static string GetUnitName(int unitno)
        {
            string result = string.Format("{0} {1}", unitno, _strunit);
            return result;
        }
    }
}
