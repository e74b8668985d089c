/*
 * Turns a value element of an XML tree into a C# expression string. Translate builds constants,
 * variable reads, casts, function calls, null and the five arithmetic operators here, and hands
 * any other name to LogicalExpression.Translate. That class sends comparison operands back here,
 * so conditions can appear inside values and values inside conditions. Arithmetic operands come
 * from the first child of LeftExpression and RightExpression. Each operator brackets just the
 * operand kinds that C# precedence or left-to-right grouping would otherwise regroup, and Scope
 * and Type turn scope and type names into C# text along the way.
 */
using NorsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Translators.CSharp
{
    internal static class ValueExpression
    {
        /// <summary>
        /// Recursive entry point: every nested element, including cast operands and call arguments,
        /// comes back through here.
        /// </summary>
        public static String Translate(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            switch (Expression.Name.LocalName)
            {
                case "Constant":
                    return TranslateConstant(Expression);

                case "GetVariable":
                    return TranslateGetVariable(ElementsType, Expression);

                case "Cast":
                    return TranslateCast(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "CallFunction":
                    return TranslateCallFunction(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Null":
                    return TranslateNull();

                case "Sum":
                    return TranslateSum(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Subtract":
                    return TranslateSubtract(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Multiply":
                    return TranslateMultiply(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Divide":
                    return TranslateDivide(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Remainder":
                    return TranslateRemainder(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                default:
                    // Condition names such as True, Equal or And are handled there. Passing true
                    // means an unknown name fails there with the ValueExpression message.
                    return LogicalExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression, true);
            }
        }

        /// <summary>
        /// Numbers are parsed and printed with the invariant culture, so decimals always use a dot.
        /// A malformed or out-of-range value throws FormatException or OverflowException instead of
        /// reaching the output. For example, Integer16 "0042" becomes "42" and Integer16 "40000"
        /// throws. A missing Type attribute, or a missing Value attribute for a known Type, throws
        /// NullReferenceException.
        /// </summary>
        private static String TranslateConstant(XElement Expression)
        {
            switch (Expression.Attribute("Type").Value)
            {
                case "Text":
                    return "\"" + Escape(Expression.Attribute("Value").Value) + "\"";

                case "Character":
                    return "'" + Escape(Expression.Attribute("Value").Value) + "'";

                case "Integer8":
                    return SByte.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                case "Integer16":
                    return Int16.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                case "Integer32":
                    return Int32.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                // The L suffix types even a small value as long, so 7 becomes "7L". Integer8 and
                // Integer16 get no suffix, as C# has none for those types.
                case "Integer64":
                    return Int64.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "L";

                // The F and D suffixes type the literal as float and double. Without F, "1.5"
                // would be a double literal that cannot be assigned to a float.
                case "Real32":
                    return Single.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "F";

                case "Real64":
                    return Double.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "D";

                // Only the exact text "True" gives true. Any other value, including "true", gives
                // false.
                case "TrueFalse":
                    if (Expression.Attribute("Value").Value == "True")
                        return "true";
                    else
                        return "false";

                // Any other Type value, or an empty one, throws ArgumentException.
                default:
                    throw new ArgumentException("Atributo inválido para ValueExpressionConstant.Type!");
            }
        }

        /// <summary>
        /// Escapes a Text or Character value for a C# literal: backslashes, quotes and line breaks.
        /// </summary>
        internal static String Escape(String Value)
        {
            // Backslashes are doubled first, so the backslashes added by the later replacements
            // are not doubled again. The text a"b becomes a\"b. If the backslash step ran last, it
            // would become a\\"b, which ends the literal early. Both kinds of quote are escaped in
            // either kind of literal, which C# accepts.
            return Value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Scope "View" with Variable "Count" gives "this.View.Count", while an empty scope gives a
        /// plain "Count". The variable name is copied unchanged.
        /// </summary>
        private static String TranslateGetVariable(Dictionary<String, ElementType> ElementsType, XElement Expression)
        {
            String Result = Scope.Translate(ElementsType, Expression.Attribute("Scope").Value);
            if (Result != "")
                Result += "." + Expression.Attribute("Variable").Value;
            else
                Result = Expression.Attribute("Variable").Value;

            return Result;
        }

        /// <summary>
        /// Wraps both the cast and its operand in an outer pair of brackets, so "((T)(x))" stays
        /// intact whatever operator surrounds it, and the operand in its own, so the cast takes
        /// all of a + b or -1. Only the first child element is used as the operand.
        /// </summary>
        private static String TranslateCast(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            // The type name goes through Type.Translate, so a type that is not a declarable known
            // type comes out with an "I" prefix, as in "((IShape)(x))".
            return "((" + Type.Translate(Expression.Attribute("Type").Value) + ")(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + "))";
        }

        /// <summary>
        /// A scope ending in " Functions" is handed whole to CallKnownScope.Translate before
        /// anything is written. Otherwise the output is the translated scope, a dot, the function
        /// name and the arguments in brackets. An empty scope gives a bare call.
        /// </summary>
        private static String TranslateCallFunction(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            String Scope = Expression.Attribute("Scope").Value;
            if (Scope.EndsWith(" Functions"))
                return CallKnownScope.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

            String Result = Translators.CSharp.Scope.Translate(ElementsType, Scope);
            if (Result != "")
                Result += ".";

            Result += Expression.Attribute("Function").Value + "(";
            // First starts false and turns true after the first argument, so a comma goes before
            // every argument but the first. Three children give "f(a, b, c)", and none gives
            // "f()". Every child element is an argument, in document order.
            Boolean First = false;
            foreach (XElement ParameterExpression in Expression.Elements())
            {
                if (First)
                    Result += ", ";
                else
                    First = true;

                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, ParameterExpression);
            }
            Result += ")";

            return Result;
        }

        private static String TranslateNull()
        {
            return "null";
        }

        /// <summary>
        /// Brackets a Subtract, Multiply, Divide or Remainder operand on either side, while a
        /// nested Sum stays bare. Sum(a, Sum(b,c)) gives "a + b + c", Sum(Subtract(a,b), c) gives
        /// "(a - b) + c" and Sum(a, Multiply(b,c)) gives "a + (b * c)".
        /// </summary>
        private static String TranslateSum(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            String Result;
            XElement LeftExpression = Expression.Element("LeftExpression").Elements().First();
            if ((LeftExpression.Name.LocalName == "Subtract")
             || (LeftExpression.Name.LocalName == "Multiply")
             || (LeftExpression.Name.LocalName == "Divide")
             || (LeftExpression.Name.LocalName == "Remainder"))
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression);
            Result += " + ";

            XElement RightExpression = Expression.Element("RightExpression").Elements().First();
            if ((RightExpression.Name.LocalName == "Subtract")
             || (RightExpression.Name.LocalName == "Multiply")
             || (RightExpression.Name.LocalName == "Divide")
             || (RightExpression.Name.LocalName == "Remainder"))
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression);

            return Result;
        }

        /// <summary>
        /// A Sum or any other arithmetic operand gets brackets. The right side matters most:
        /// Subtract(a, Sum(b,c)) must give "a - (b + c)", because "a - b + c" would compute
        /// something else, and Subtract(a, Subtract(b,c)) must give "a - (b - c)".
        /// </summary>
        private static String TranslateSubtract(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            String Result;
            XElement LeftExpression = Expression.Element("LeftExpression").Elements().First();
            // On the left a nested Subtract stays bare, because C# groups "a - b - c" from the
            // left as (a - b) - c, which is what Subtract(Subtract(a,b), c) means.
            if ((LeftExpression.Name.LocalName == "Sum")
             || (LeftExpression.Name.LocalName == "Multiply")
             || (LeftExpression.Name.LocalName == "Divide")
             || (LeftExpression.Name.LocalName == "Remainder"))
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression);
            Result += " - ";

            XElement RightExpression = Expression.Element("RightExpression").Elements().First();
            if ((RightExpression.Name.LocalName == "Sum")
             || (RightExpression.Name.LocalName == "Subtract")
             || (RightExpression.Name.LocalName == "Multiply")
             || (RightExpression.Name.LocalName == "Divide")
             || (RightExpression.Name.LocalName == "Remainder"))
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression);

            return Result;
        }

        /// <summary>
        /// Brackets a Sum, Subtract, Divide or Remainder operand, but never a nested Multiply, so
        /// Multiply(Multiply(a,b), c) gives "a * b * c". The bracket on a Divide operand matters
        /// for integers. Multiply(2, Divide(3,2)) gives "2 * (3 / 2)", which is 2, while "2 * 3 /
        /// 2" would be 3.
        /// </summary>
        private static String TranslateMultiply(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            String Result;
            XElement LeftExpression = Expression.Element("LeftExpression").Elements().First();
            if ((LeftExpression.Name.LocalName == "Sum")
             || (LeftExpression.Name.LocalName == "Subtract")
             || (LeftExpression.Name.LocalName == "Divide")
             || (LeftExpression.Name.LocalName == "Remainder"))
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression);
            Result += " * ";

            XElement RightExpression = Expression.Element("RightExpression").Elements().First();
            if ((RightExpression.Name.LocalName == "Sum")
             || (RightExpression.Name.LocalName == "Subtract")
             || (RightExpression.Name.LocalName == "Divide")
             || (RightExpression.Name.LocalName == "Remainder"))
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression);

            return Result;
        }

        /// <summary>
        /// Any other arithmetic operand is bracketed. For example, Divide(a, Multiply(b,c)) gives
        /// "a / (b * c)" rather than "a / b * c". A nested Divide is bracketed on the right only.
        /// </summary>
        private static String TranslateDivide(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            String Result;
            // On the left a nested Divide stays bare, as C# reads "a / b / c" as (a / b) / c. On
            // the right the bracket keeps the value: Divide(8, Divide(4,2)) gives "8 / (4 / 2)",
            // which is 4, where "8 / 4 / 2" would be 1.
            XElement LeftExpression = Expression.Element("LeftExpression").Elements().First();
            if ((LeftExpression.Name.LocalName == "Sum")
             || (LeftExpression.Name.LocalName == "Subtract")
             || (LeftExpression.Name.LocalName == "Multiply")
             || (LeftExpression.Name.LocalName == "Remainder"))
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression);
            Result += " / ";

            XElement RightExpression = Expression.Element("RightExpression").Elements().First();
            if ((RightExpression.Name.LocalName == "Sum")
             || (RightExpression.Name.LocalName == "Subtract")
             || (RightExpression.Name.LocalName == "Multiply")
             || (RightExpression.Name.LocalName == "Divide")
             || (RightExpression.Name.LocalName == "Remainder"))
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression);

            return Result;
        }

        /// <summary>
        /// The same rule as Divide: a Sum, Subtract, Multiply or Divide operand is bracketed, and a
        /// nested Remainder on the right only.
        /// </summary>
        private static String TranslateRemainder(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            String Result;
            // A nested Remainder on the left stays bare, as "a % b % c" groups from the left. On
            // the right, Remainder(7, Remainder(5,3)) gives "7 % (5 % 3)", which is 1, where "7 %
            // 5 % 3" would be 2.
            XElement LeftExpression = Expression.Element("LeftExpression").Elements().First();
            if ((LeftExpression.Name.LocalName == "Sum")
             || (LeftExpression.Name.LocalName == "Subtract")
             || (LeftExpression.Name.LocalName == "Multiply")
             || (LeftExpression.Name.LocalName == "Divide"))
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftExpression);
            Result += " % ";

            XElement RightExpression = Expression.Element("RightExpression").Elements().First();
            if ((RightExpression.Name.LocalName == "Sum")
             || (RightExpression.Name.LocalName == "Subtract")
             || (RightExpression.Name.LocalName == "Multiply")
             || (RightExpression.Name.LocalName == "Divide")
             || (RightExpression.Name.LocalName == "Remainder"))
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightExpression);

            return Result;
        }
    }
}
