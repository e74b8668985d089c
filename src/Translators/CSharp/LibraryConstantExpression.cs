/*
 * Converts a library constant element into a C# literal whose form is chosen by its Type
 * attribute.
 */
using System;
using System.Xml.Linq;
using NorsaVia.Utils;
using System.Globalization;

namespace NorsaVia.Translators.CSharp
{
	static class LibraryConstantExpression
	{
		/// <summary>
		/// Numbers are parsed and reprinted with the invariant culture, so malformed or
		/// out-of-range text throws (Integer8 "200" overflows SByte) and "." is the decimal point,
		/// e.g. Real64 "1.50" gives "1.5D".
		/// </summary>
		public static String Translate(XElement Expression)
		{
			switch (Expression.Attribute("Type").Value)
			{
				case "Text": return "\"" + ValueExpression.Escape(Expression.Attribute("Value").Value) + "\"";
				// C# has no suffix for sbyte or short literals, so these are written as bare
				// digits.
				case "Integer8": return SByte.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				case "Integer16": return Int16.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				case "Integer32": return Int32.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				case "Integer64": return Int64.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "L";
				case "Real32": return Single.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "F";
				case "Real64": return Double.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "D";
				// Only the exact text "True" gives true; anything else, even "true", gives false.
				case "TrueFalse": if (Expression.Attribute("Value").Value == "True") return "true"; else return "false";
				default: throw new ArgumentException("Atributo inválido para ValueExpressionConstant.Type!");
			}
		}
	}
}
