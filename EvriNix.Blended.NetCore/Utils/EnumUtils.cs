/*
 * Maps enum values to text by reading attributes on the enum member whose name matches the value:
 * a custom DisplayName, the standard DescriptionAttribute or the XmlEnum name. Each lookup falls
 * back to the value's own name when no single member or attribute matches.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace EvriNix.Blended.NetCore.Utils
{
    public class EnumUtils
    {
        /// <summary>
        /// Attribute whose text field GetDisplayName returns for the enum member it marks.
        /// </summary>
        public class DisplayName : Attribute
        {
            public string text;

            public DisplayName(string _text)
            {
                text = _text;
            }
        }
        public class Index : Attribute
        {
            public int index;

            public Index(int n)
            {
                index = n;
            }
        }
        
        public static string GetDisplayName(Enum en)
        {
            // GetMember finds a member only when ToString yields a single member name; a combined
            // flags value such as "Read, Write" or an undefined value such as 7 matches none, so
            // the method returns ToString.
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DisplayName), false);

                if (attrs != null && attrs.Length > 0)
                    return ((DisplayName)attrs[0]).text;
            }

            return en.ToString();
        }

        public static string GetDescription(Enum en)
        {
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                // Same lookup and fallback as GetDisplayName, reading DescriptionAttribute
                // instead.
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return en.ToString();
        }

        /// <summary>
        /// Returns the XmlEnum name when present, so the text matches what the XML serializer
        /// writes. Combined flag values, which match no single member, give the enum's
        /// ToString("G").
        /// </summary>
        public static string ConvertToString(Enum e)
        {
            FieldInfo fi = e.GetType().GetField(e.ToString("G"));
            if (fi != null && fi.IsDefined(typeof(XmlEnumAttribute), false))
            {
                return ((XmlEnumAttribute)fi.GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]).Name;
            }
            return e.ToString("G");
        }
    }
}
