/*
 * Maps a type name to a C# return type. A known type gives its CSharpType attribute, and any other
 * name gets an "I" prefix, so "Shape" becomes "IShape".
 */
using NorsaVia.Utils;
using System;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Translators.CSharp
{
    internal static class ReturnType
    {
        public static String Translate(String Type)
        {
            var KnownType = Utils.IsKnown.KnownTypes.Elements().FirstOrDefault(T => T.Attribute("ID").Value == Type);

            if (KnownType != null)
                return KnownType.Attribute("CSharpType").Value;
            else
                return "I" + Type;
        }
    }
}
