using NorsaVia.Utils;
using System.Xml.Linq;

namespace NorsaVia.Translators.Java
{
    static class ReturnType
    {
        public static string Translate(string Type)
        {
            // Unlike Type.Translate, this does not check Declarable.
            foreach (XElement T in IsKnown.KnownTypes.Elements())
                if (T.Attribute("ID").Value == Type)
                    return T.Attribute("JavaType").Value;
            return "I" + Type;
        }
    }
}
