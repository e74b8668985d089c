/*
 * Maps a type name to a C# type for declarations. Only a known type whose Declarable is "True"
 * uses its CSharpType; any other name gets an "I" prefix.
 */
using NorsaVia.Utils;
using System;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Translators.CSharp
{
    internal static class Type
    {
        public static String Translate(String Type)
        {
            var KnownType = Utils.IsKnown.KnownTypes.Elements().FirstOrDefault(T => T.Attribute("ID").Value == Type && T.Attribute("Declarable").Value == "True");

            if (KnownType != null)
                return KnownType.Attribute("CSharpType").Value;
            else
                return "I" + Type;
        }
    }
}
