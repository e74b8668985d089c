/*
 * Turns an XML constant element into Java literal source text, picking the form from its Type
 * attribute. Numbers are parsed and re-printed with the invariant culture, so the output does not
 * depend on the machine's locale; wide types gain Java suffixes.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

namespace NorsaVia.Translators.Java
{
    static internal class LibraryConstantExpression
    {
        static public string Translate(XElement Expression)
        {
            switch (Expression.Attribute("Type").Value)
            {
                case "Text":
                    return "\"" + ValueExpression.Escape(Expression.Attribute("Value").Value) + "\"";
                case "Integer8":
                    // Parsing then re-printing normalises the text, so "007" becomes "7", and a
                    // value outside the type's range, such as "200" for Integer8, throws instead
                    // of emitting a bad literal.
                    return SByte.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case "Integer16":
                    return Int16.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case "Integer32":
                    return Int32.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case "Integer64":
                    // Suffixes mark the literal's Java type: "5" becomes "5L", and "1.5" becomes
                    // "1.5F" or "1.5D".
                    return Int64.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "L";
                case "Real32":
                    return Single.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "F";
                case "Real64":
                    return Double.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "D";
                case "TrueFalse":
                    // The comparison is exact and case-sensitive, so "true" or any other text
                    // yields false.
                    if (Expression.Attribute("Value").Value == "True")
                        return "true";
                    else
                        return "false";
                default:
                    throw new ArgumentException("Atributo inválido para ValueExpressionConstant.Type!");
            }
        }
    }
}
