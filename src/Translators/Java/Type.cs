using NorsaVia.Utils;
using System.Xml.Linq;

namespace NorsaVia.Translators.Java
{
    /// <summary>
    /// Maps a type ID to the Java name used in declarations and casts.
    /// </summary>
    static class Type
    {
        public static string Translate(string Type)
        {
            // Only entries marked Declarable match here; any other ID, known or not, falls through
            // to the interface-style name.
            foreach (XElement T in IsKnown.KnownTypes.Elements())
                if (T.Attribute("ID").Value == Type && T.Attribute("Declarable").Value == "True")
                    return T.Attribute("JavaType").Value;
            // Unmatched IDs get an "I" prefix, e.g. "Shape" becomes IShape.
            return "I" + Type;
        }
    }
}
