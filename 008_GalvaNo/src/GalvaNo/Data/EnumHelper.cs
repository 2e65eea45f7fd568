/*
 * Builds int-keyed dictionaries from enum types via reflection and reads the description text of
 * single enum values. Each member is found as a public static field by its name. The plain class
 * reads DescriptionAttribute. The generic class runs the same lookups for a chosen attribute type
 * derived from DescriptionAttribute. Description lookups return an empty string, or skip the
 * entry, when no field or attribute is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;


namespace GalvaNo.Data
{
    public class EnumHelper
    {
        /// <summary>
        /// Maps each member's numeric value to its name. The foreach unboxes every value to int, so
        /// the type must be an enum with an int underlying type. A non-enum Type makes
        /// Enum.GetValues throw. Two members sharing one value make Add throw ArgumentException on
        /// the second.
        /// </summary>
        public static Dictionary<int, string> EnumToFieldDictionary(Type typeParam)
        {
            Dictionary<int, string> dic = new Dictionary<int, string>();

            foreach (int num in Enum.GetValues(typeParam))
            {
                string value = Enum.GetName(typeParam, num);
                dic.Add(num, value);
            }

            return dic;
        }

        /// <summary>
        /// A member with no field or no attribute hits continue and gets no entry at all. An
        /// exception inside the try is swallowed, and the value is stored with an empty string. For
        /// ResourceType this yields keys 0 to 4 and 7, with 0 mapped to "LOGO". The struct
        /// constraint does not require an enum, and Enum.GetValues sits outside the try, so a
        /// non-enum T throws.
        /// </summary>
        public static Dictionary<int, string> GetDescriptionDictionary<T>() where T : struct
        {
            Type type = typeof(T);
            Dictionary<int, string> dic = new Dictionary<int, string>();
            foreach (int num in Enum.GetValues(type))
            {
                string s = string.Empty;
                try
                {
                    FieldInfo f = type.GetField(Enum.GetName(type, num));
                    if (f == null)
                    {
                        continue;
                    }
                    DescriptionAttribute da = (DescriptionAttribute)Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute));
                    if (da == null)
                    {
                        continue;
                    }
                    s = da.Description;
                }
                catch { }
                dic.Add(num, s);
            }

            return dic;
        }

        /// <summary>
        /// ToString gives the member name that GetField looks up. A value that matches no single
        /// member, such as (ResourceType)5, turns into "5". No field then matches, and the result
        /// is an empty string. Any exception also ends in an empty string.
        /// </summary>
        public static string GetDescription<T>(T request) where T : struct
        {
            try
            {
                Type type = request.GetType();
                FieldInfo fd = type.GetField(request.ToString());
                if (fd == null)
                {
                    return string.Empty;
                }
                DescriptionAttribute da = (DescriptionAttribute)Attribute.GetCustomAttribute(fd, typeof(DescriptionAttribute));
                if (da != null)
                {
                    return da.Description;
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
    /// 枚举帮助类
    /// </summary>
    public class EnumHelper<DestAtt> where DestAtt : DescriptionAttribute
    {
        /// <summary>
        /// Identical to the non-generic name map; DestAtt plays no part here.
        /// </summary>
        public static Dictionary<int, string> EnumToFieldDictionary(Type typeParam)
        {
            Dictionary<int, string> dic = new Dictionary<int, string>();

            foreach (int num in Enum.GetValues(typeParam))
            {
                string value = Enum.GetName(typeParam, num);
                dic.Add(num, value);
            }

            return dic;
        }

        /// <summary>
        /// Same flow as the non-generic version, but GetCustomAttribute matches DestAtt or types
        /// derived from it. When DestAtt is a subclass, a member carrying only a plain
        /// DescriptionAttribute gets no entry.
        /// </summary>
        public static Dictionary<int, string> GetDescriptionDictionary<T>() where T : struct
        {
            Type type = typeof(T);
            Dictionary<int, string> dic = new Dictionary<int, string>();
            foreach (int num in Enum.GetValues(type))
            {
                string s = string.Empty;
                try
                {
                    FieldInfo f = type.GetField(Enum.GetName(type, num));
                    if (f == null)
                    {
                        continue;
                    }
                    DestAtt da = (DestAtt)Attribute.GetCustomAttribute(f, typeof(DestAtt));
                    if (da == null)
                    {
                        continue;
                    }
                    s = da.Description;
                }
                catch { }
                dic.Add(num, s);
            }

            return dic;
        }

        /// <summary>
        /// Same as the non-generic GetDescription, matching DestAtt instead of
        /// DescriptionAttribute.
        /// </summary>
        public static string GetDescription<T>(T request) where T : struct
        {
            try
            {
                Type type = request.GetType();
                FieldInfo fd = type.GetField(request.ToString());
                if (fd == null)
                {
                    return string.Empty;
                }
                DestAtt da = (DestAtt)Attribute.GetCustomAttribute(fd, typeof(DestAtt));
                if (da != null)
                {
                    return da.Description;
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
