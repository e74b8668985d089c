/*
 * Turns a value element of the XML program model into Java expression text, dispatching on its
 * local name. Constants, variables and Null are leaves; Cast, CallFunction and the five arithmetic
 * kinds translate their child elements by recursing into Translate. Any name not handled here is
 * passed to LogicalExpression.Translate with true, so conditions can stand as values and an
 * unknown name raises the ValueExpression error. Scope names are resolved through Scope.Translate
 * and cast types through Type.Translate, and calls on scopes ending in " Functions" are handed
 * whole to CallKnownScope. Arithmetic output carries no outer brackets; each parent brackets its
 * children according to their kind.
 */
using NorsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Translators.Java
{
    static class ValueExpression
    {
        /// <summary>
        /// Each case returns text that a parent may embed. Arithmetic results and comparisons come
        /// back without outer brackets of their own, which is why the arithmetic translators and
        /// LogicalExpression.TranslateOperand inspect the child's name.
        /// </summary>
        public static string Translate(Dictionary<string,ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Name.LocalName)
            {
                case "Constant": return TranslateConstant(Expression);
                case "GetVariable": return TranslateGetVariable(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case "Cast": return TranslateCast(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case "CallFunction": return TranslateCallFunction(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case "Null": return TranslateNull();
                case "Sum": return TranslateSum(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case "Subtract": return TranslateSubtract(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case "Multiply": return TranslateMultiply(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case "Divide": return TranslateDivide(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case "Remainder": return TranslateRemainder(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                // Everything else, including True, False, comparisons and And/Or, is treated as a
                // condition, and its boolean text is returned unbracketed.
                default: return LogicalExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression, true);
            }
        }

        /// <summary>
        /// Text and Character values are wrapped in quotes, their backslashes, quotes and line
        /// breaks escaped.
        /// </summary>
        private static string TranslateConstant(XElement Expression)
        {
            // Reads the Type and Value attributes. A missing attribute throws
            // NullReferenceException, and an unlisted Type throws ArgumentException.
            switch (Expression.Attribute("Type").Value)
            {
                case "Text": return "\"" + Escape(Expression.Attribute("Value").Value) + "\"";
                case "Character": return "'" + Escape(Expression.Attribute("Value").Value) + "'";
                // Numbers are parsed and printed again with the invariant culture, which
                // normalises the text: Value "007" becomes 7 and "+5" becomes 5. Text that does
                // not parse throws FormatException, and an out-of-range integer throws
                // OverflowException.
                case "Integer32": return int.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // Suffixes mark the Java literal type: Integer64 5 gives 5L, Real32 1.5 gives 1.5F
                // and Real64 1.5 gives 1.5D, while Integer32 stays unsuffixed as Java's default
                // int.
                case "Integer64": return long.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "L";
                case "Real32": return float.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "F";
                case "Real64": return double.Parse(Expression.Attribute("Value").Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "D";
                default: throw new ArgumentException("Atributo inválido para ValueExpressionConstant.Type!");
            }
        }

        /// <summary>
        /// Escapes a Text or Character value for a Java literal: backslashes, quotes and line breaks.
        /// </summary>
        internal static string Escape(string Value)
        {
            // The backslash is doubled first. If that ran last it would also double the backslash
            // added before a quote, turning " into \\" and ending the Java literal early. Both
            // quote kinds are escaped for either literal kind, which Java accepts, so it's becomes
            // it\'s.
            return Value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string TranslateGetVariable(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            // Scope.Translate gives the receiver: Scope View with Variable x gives this.View.x, a
            // Behavior scope gives this.x, and the empty scope gives the bare name x.
            string Result = Scope.Translate(ElementsType, Expression.Attribute("Scope").Value);
            if (Result != "")
                Result += "." + Expression.Attribute("Variable").Value;
            else
                Result = Expression.Attribute("Variable").Value;
            return Result;
        }

        /// <summary>
        /// Only the first child element is cast; any further children are ignored. The operand is
        /// bracketed, so the cast takes all of a + b or -1.
        /// </summary>
        private static string TranslateCast(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            var Type = Expression.Attribute("Type").Value;
            switch (Type)
            {
                // Primitive targets are reached by casting to the wrapper class and unboxing, e.g.
                // Integer32 gives (((Integer)(v)).intValue()); the outer brackets let the result sit
                // safely inside a larger expression.
                case "Character": return "(((Character)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).charValue())";
                case "TrueFalse": return "(((Boolean)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).booleanValue())";
                case "Integer8": return "(((Byte)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).byteValue())";
                case "Integer16": return "(((Short)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).shortValue())";
                case "Integer32": return "(((Integer)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).intValue())";
                case "Integer64": return "(((Long)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).longValue())";
                case "Real32": return "(((Float)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).floatValue())";
                case "Real64": return "(((Double)(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")).doubleValue())";
                // Any other type is cast straight to its Java name as mapped by Type.Translate,
                // e.g. an unknown name N becomes ((IN)(v)).
                default: return "((" + Translators.Java.Type.Translate(Expression.Attribute("Type").Value) + ")(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + "))";
            }
        }

        private static string TranslateCallFunction(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            // Calls split on the scope name: one ending in " Functions" goes whole to
            // CallKnownScope, and any other builds scope.Function(args) here.
            string Scope = Expression.Attribute("Scope").Value;

            if (Scope.EndsWith(" Functions"))
                return CallKnownScope.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
            else
            {
                // An empty scope yields a bare call f(...), since no dot is added.
                string Result = Translators.Java.Scope.Translate(ElementsType, Scope);
                if (Result != "")
                    Result += ".";
                Result += Expression.Attribute("Function").Value + "(";
                // First starts false and records whether an argument has been written yet, so a
                // comma goes before every argument except the first.
                bool First = false;
                // Every child element is an argument, taken in document order. For example,
                // Function f with children Integer32 1 and Text a gives f(1, "a"), and no children
                // give f(). Arguments are not bracketed, since commas separate them at the lowest
                // precedence.
                foreach (XElement Parameter in Expression.Elements())
                {
                    if (First)
                        Result += ", ";
                    else
                        First = true;
                    // Each argument is a full value expression, so nested calls, casts and
                    // conditions may appear, as in g(a + 1, x == 0).
                    Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Parameter);
                }
                Result += ")";
                return Result;
            }
        }

        private static string TranslateNull()
        {
            return "null";
        }

        /// <summary>
        /// Each arithmetic translator brackets an operand whenever it is any other arithmetic
        /// operation, even where Java precedence would not need it; this keeps Subtract and Divide
        /// right operands correct, e.g. a - (b + c) and a / (b * c). A right operand of Subtract,
        /// Divide or Remainder is bracketed when it is of the same kind too: a - (b - c).
        /// </summary>
        private static string TranslateSum(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            string Result;
            XElement Aux = Expression.Element("LeftExpression").Elements().First();
            // A Sum on either side stays bare, so Sum(Sum(a, b), c) and Sum(a, Sum(b, c)) both
            // give a + b + c, which Java groups from the left.
            if (Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            Result += " + ";
            Aux = Expression.Element("RightExpression").Elements().First();
            if (Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            return Result;
        }

        private static string TranslateSubtract(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            string Result;
            XElement Aux = Expression.Element("LeftExpression").Elements().First();
            // On the left only a nested Subtract stays bare, since Java groups - from the left:
            // Subtract(Subtract(a, b), c) gives a - b - c.
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            Result += " - ";
            Aux = Expression.Element("RightExpression").Elements().First();
            // A Subtract right operand that is itself a Subtract is bracketed too: a - (b - c).
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            return Result;
        }

        private static string TranslateMultiply(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            string Result;
            XElement Aux = Expression.Element("LeftExpression").Elements().First();
            // A Multiply operand on either side stays bare, so Multiply(a, Multiply(b, c)) gives a
            // * b * c. Divide and Remainder are bracketed even on the left, so Multiply(Divide(a,
            // b), c) gives (a / b) * c.
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            Result += " * ";
            Aux = Expression.Element("RightExpression").Elements().First();
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            return Result;
        }

        private static string TranslateDivide(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            string Result;
            XElement Aux = Expression.Element("LeftExpression").Elements().First();
            // A Divide on the left stays bare: Divide(Divide(a, b), c) gives a / b / c.
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Remainder")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            Result += " / ";
            Aux = Expression.Element("RightExpression").Elements().First();
            // A Divide right operand that is itself a Divide is bracketed too: a / (b / c).
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            return Result;
        }

        private static string TranslateRemainder(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            string Result;
            XElement Aux = Expression.Element("LeftExpression").Elements().First();
            // A Remainder on the left stays bare, giving a % b % c. On the right every arithmetic
            // kind is bracketed, so Remainder(a, Sum(b, c)) gives a % (b + c).
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Divide")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            Result += " % ";
            Aux = Expression.Element("RightExpression").Elements().First();
            if (Aux.Name.LocalName == "Sum" || Aux.Name.LocalName == "Subtract" || Aux.Name.LocalName == "Multiply" || Aux.Name.LocalName == "Divide" || Aux.Name.LocalName == "Remainder")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux);
            return Result;
        }
    }
}
