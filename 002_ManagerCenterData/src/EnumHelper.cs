/*
 * Builds lookups from enum values to member names, or to the text of a DescriptionAttribute on
 * each member, by reflection over the enum's fields. The non-generic class matches any
 * DescriptionAttribute. EnumHelper<DestAtt> has the same methods but matches only DestAtt and its
 * subclasses, which separates enums whose members carry several description attributes. Both
 * classes keep no state, and every call rebuilds its result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace ManagerCenter.Data
{
    public class EnumHelper
    {
        public static Dictionary<int, string> EnumToFieldDictionary(Type typeParam)
        {
            Dictionary<int, string> returnValue = new Dictionary<int, string>();
            // Each member, aliases included, is passed to Add, so an enum with two names for one
            // value (such as Device.Type) throws ArgumentException here; the unboxing to int also
            // requires an int-based enum.
            foreach (int i in Enum.GetValues(typeParam))
            {
                string valueType = Enum.GetName(typeParam, i);
                returnValue.Add(i, valueType);
            }
            return returnValue;
        }

        public static Dictionary<int, string> GetDescriptionDictionary<T>() where T : struct        
        {
            Type type = typeof(T);
            Dictionary<int, string> returnValue = new Dictionary<int, string>();
            string valName;
            FieldInfo fieldInfo;
            DescriptionAttribute member;
            foreach (int i in Enum.GetValues(type))
            {
                valName = string.Empty;
                // A continue inside the try skips the Add, so a member with no field or no
                // matching attribute is left out of the dictionary entirely; only an exception
                // leaves valName empty and still adds the entry.
                try
                {
                    fieldInfo = type.GetField(Enum.GetName(type, i));
                    if (fieldInfo == null)
                    {
                        continue;
                    }
                    // GetCustomAttribute throws AmbiguousMatchException when a member has more
                    // than one DescriptionAttribute subclass, as every EnumAlarm member does; the
                    // catch then adds that value with an empty string.
                    member = (DescriptionAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute));
                    if (member == null)
                    {
                        continue;
                    }
                    valName = member.Description;                 
                }
                catch
                { }
                returnValue.Add(i, valName);
            }
            return returnValue;
        }

        public static string GetDescription<T>(T request) where T : struct
        {
            try
            {
                Type type = request.GetType();
                // ToString gives the member name for a defined value; for an undefined one it
                // gives the number, GetField finds nothing, and the result is empty.
                FieldInfo fieldInfo = type.GetField(request.ToString());
                if (fieldInfo == null)
                {
                    return string.Empty;
                }
                DescriptionAttribute member = (DescriptionAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)); 
                if (member != null)
                {
                    return member.Description;
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Matching on DestAtt narrows the search; e.g. with MarkAttribute an EnumAlarm member yields
    /// only its Mark label, because AgAlarmEventAttribute and AgAlarmEventNameAttribute are not
    /// MarkAttribute subclasses.
    /// </summary>
    public class EnumHelper<DestAtt> where DestAtt : DescriptionAttribute
    {
        public static Dictionary<int, string> EnumToFieldDictionary(Type typeParam)
        {
            Dictionary<int, string> returnValue = new Dictionary<int, string>();
            foreach (int i in Enum.GetValues(typeParam))
            {
                string valueType = Enum.GetName(typeParam, i);
                returnValue.Add(i, valueType);
            }
            return returnValue;
        }

        public static Dictionary<int, string> GetDescriptionDictionary<T>() where T : struct
        {
            Type type = typeof(T);
            Dictionary<int, string> returnValue = new Dictionary<int, string>();
            string valName;
            FieldInfo fieldInfo;
            DestAtt member;
            foreach (int i in Enum.GetValues(type))
            {
                valName = string.Empty;
                try
                {
                    fieldInfo = type.GetField(Enum.GetName(type, i));
                    if (fieldInfo == null)
                    {
                        continue;
                    }
                    member = (DestAtt)Attribute.GetCustomAttribute(fieldInfo, typeof(DestAtt));
                    if (member == null)
                    {
                        continue;
                    }
                    valName = member.Description;
                }
                catch
                { }
                returnValue.Add(i, valName);
            }
            return returnValue;
        }

        public static string GetDescription<T>(T request) where T : struct
        {
            try
            {
                Type type = request.GetType();
                FieldInfo fieldInfo = type.GetField(request.ToString());
                if (fieldInfo == null)
                {
                    return string.Empty;
                }
                DestAtt member = (DestAtt)Attribute.GetCustomAttribute(fieldInfo, typeof(DestAtt));
                if (member != null)
                {
                    return member.Description;
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
