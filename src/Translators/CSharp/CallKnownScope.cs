/*
 * Turns an XML call element whose Scope attribute names a built-in function group into a fragment
 * of C# source text. Translate reads Scope and hands the element to one of six group translators.
 * Each group translator switches on the Function attribute and splices translated child elements
 * into a fixed call template. Any other scope is emitted as an ordinary member call on the first
 * child. Every child is turned into text by ValueExpression.Translate, with the four context
 * arguments passed down unchanged, and an unknown function inside a known group throws
 * ArgumentException naming the group and the function.
 */
using NorsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Translators.CSharp
{
    /// <summary>
    /// Declares no fields, so each method's result depends only on its arguments and on what
    /// ValueExpression.Translate returns for the children.
    /// </summary>
    static class CallKnownScope
    {
        /// <summary>
        /// Expression must carry a Scope attribute: XElement.Attribute returns null when it is
        /// absent, so reading .Value then throws NullReferenceException. The dictionaries and the
        /// two context strings are never read here, only forwarded to the chosen translator.
        /// </summary>
        public static string Translate( 
            Dictionary<String,ElementType> ElementsType,
            Dictionary<String,VariableInfo> VariablesInfo,
            String ScopeContext,
            String FunctionContext,
            XElement Expression)
        {
            // Scope is compared by exact, case-sensitive string equality, so "math functions" does
            // not match the "Math Functions" case and falls through to the default member-call
            // form.
            string KnownScope = Expression.Attribute("Scope").Value;
            switch (KnownScope)
            {
                case "Parser Functions":
                    return TranslateParserFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Math Functions":
                    return TranslateMathFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Create Functions":
                    return TranslateCreateFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Platform Functions":
                    return TranslatePlatformFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "Text Functions":
                    return TranslateTextFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                case "TextArray Functions":
                    return TranslateTextArrayFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);

                // For an unlisted scope the first child is the receiver, the Function attribute is
                // the method name, and the remaining children are the arguments in document order.
                // For example, if the children translate to x, 1 and 2 and Function is "Add", the
                // result is "x.Add(1, 2)". With no children at all, First throws
                // InvalidOperationException.
                default:
                    {
                        // Stays false until one argument has been written and is then set true, so
                        // every later argument is preceded by ", " and the list never starts with
                        // a separator.
                        bool First = false;

                        String Result = ValueExpression.Translate( ElementsType,
                            VariablesInfo, ScopeContext, FunctionContext,
                            Expression.Elements().First()) + "." + Expression.Attribute("Function").Value + "(";

                        // Skip(1) drops the receiver. With only one child the loop body never runs
                        // and the result is "x.Name()".
                        foreach (XElement ArgumentExpression in Expression.Elements().Skip(1))
                        {
                            if (First)
                            {
                                Result = Result + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, ArgumentExpression);
                            }
                            else
                            {
                                Result = Result + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, ArgumentExpression);
                                First = true;
                            }
                        }

                        return Result + ")";
                    }

            }
        }

        /// <summary>
        /// Each ParseTextTo variant reads exactly children 0 and 1 and emits them in that order as
        /// the two arguments of the matching Parser method. Children beyond the second are ignored,
        /// and fewer than two makes First throw InvalidOperationException.
        /// </summary>
        private static string TranslateParserFunctions(
            Dictionary<String, ElementType> ElementsType,
            Dictionary<String, VariableInfo> VariablesInfo,
            String ScopeContext,
            String FunctionContext,
            XElement Expression)
        {
            string ParserFunction = Expression.Attribute("Function").Value;

            switch (ParserFunction)
            {
                case "CheckIfSucceeded":
                    // Takes no arguments, so any children of the element are ignored and the
                    // output is always this fixed text.
                    return "Parser.CheckIfSucceeded()";

                case "ParseTextToInteger8":
                    return "Parser.ParseTextToInteger8(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case "ParseTextToInteger16":
                    return "Parser.ParseTextToInteger16(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case "ParseTextToInteger32":
                    return "Parser.ParseTextToInteger32(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case "ParseTextToInteger64":
                    return "Parser.ParseTextToInteger64(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case "ParseTextToReal32":
                    return "Parser.ParseTextToReal32(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case "ParseTextToReal64":
                    return "Parser.ParseTextToReal64(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                // Raised for any Function value not listed above; the message carries the group
                // name followed by the function name.
                default:
                    throw new ArgumentException("Parser Function: " + Expression.Attribute("Function").Value);
            }
        }

        /// <summary>
        /// Maps the function names onto System.Math methods: Power to Pow, Absolute to Abs, Signal
        /// to Sign, RoundToPreviousInteger to Floor, RoundToNextInteger to Ceiling and
        /// RoundToNearestInteger to Round. Only Power reads a second child; the others read child 0
        /// alone.
        /// </summary>
        private static string TranslateMathFunctions(
            Dictionary<String, ElementType> ElementsType,
            Dictionary<String, VariableInfo> VariablesInfo,
            String ScopeContext,
            String FunctionContext,
            XElement Expression)
        {
            string MathFunction = Expression.Attribute("Function").Value;

            switch (MathFunction)
            {
                // Child 0 becomes the base and child 1 the exponent, so children translating to 2
                // and 10 give "Math.Pow(2, 10)".
                case "Power":
                    return "Math.Pow(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ", " +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ")";

                case "Absolute":
                    return "Math.Abs(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ")";

                case "Signal":
                    return "Math.Sign(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ")";

                case "RoundToPreviousInteger":
                    return "Math.Floor(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ")";

                case "RoundToNextInteger":
                    return "Math.Ceiling(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ")";

                // Emits an explicit 0 digits argument. Math.Round with no MidpointRounding
                // argument rounds halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
                case "RoundToNearestInteger":
                    return "Math.Round(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ", 0)";

                default:
                    throw new ArgumentException("Math Function: " + Expression.Attribute("Function").Value);
            }
        }

        /// <summary>
        /// Each create function reads only child 0, which becomes the size or constructor argument
        /// of the emitted creation expression.
        /// </summary>
        private static string TranslateCreateFunctions(
            Dictionary<String, ElementType> ElementsType,
            Dictionary<String, VariableInfo> VariablesInfo,
            String ScopeContext,
            String FunctionContext,
            XElement Expression)
        {
            string CreateFunction = Expression.Attribute("Function").Value;

            switch (CreateFunction)
            {
                // Child 0 becomes the array length, so a child translating to 3 gives "new
                // String[3]", whose elements start as null.
                case "CreateTextArray":
                    return "new String[" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + "]";

                // Child 0 is passed as the sole constructor argument of a type written as List,
                // with no type arguments in the emitted text.
                case "CreateList":
                    return "new List(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ")";

                default:
                    throw new ArgumentException("Create Function: " + Expression.Attribute("Function").Value);
            }
        }

        /// <summary>
        /// GetOSType and GetPathSeparator take no arguments and ignore any children. CombinePath
        /// reads children 0 and 1 in that order.
        /// </summary>
        private static string TranslatePlatformFunctions(
            Dictionary<String, ElementType> ElementsType,
            Dictionary<String, VariableInfo> VariablesInfo,
            String ScopeContext,
            String FunctionContext,
            XElement Expression)
        {
            string PlatformFunction = Expression.Attribute("Function").Value;

            switch (PlatformFunction)
            {
                case "GetOSType":
                    return "Platform.GetOSType()";

                case "GetPathSeparator":
                    return "Platform.GetPathSeparator()";

                case "CombinePath":
                    return "Platform.CombinePath(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ")";

                default:
                    throw new ArgumentException("Platform Function: " + Expression.Attribute("Function").Value);
            }
        }

        /// <summary>
        /// The text a Text function works on, child 0 of Expression, bracketed when it is an
        /// arithmetic operation, so Sum(a, b) gives (a + b).Length and not a + b.Length.
        /// </summary>
        private static string TranslateText(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Expression)
        {
            // Expression must have at least one child, or First throws InvalidOperationException.
            XElement Text = Expression.Elements().First();
            switch (Text.Name.LocalName)
            {
                // Only these five element names are bracketed. Any other element, including a
                // nested call, is emitted bare, so the member access that follows binds to it
                // directly.
                case "Sum": case "Subtract": case "Multiply": case "Divide": case "Remainder":
                    return "(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Text) + ")";
                default:
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Text);
            }
        }

        /// <summary>
        /// Child 0 is always the text being operated on and goes through TranslateText so
        /// arithmetic is bracketed. Children 1 and 2, when read, are passed through unbracketed
        /// because they sit inside the argument list. CompareTo, Split and the three CheckIf forms
        /// read child 1. GetIndexOf, GetLastIndexOf, Replace and GetPortion read children 1 and 2.
        /// </summary>
        private static string TranslateTextFunctions(
            Dictionary<String, ElementType> ElementsType,
            Dictionary<String, VariableInfo> VariablesInfo,
            String ScopeContext,
            String FunctionContext,
            XElement Expression)
        {
            string TextFunction = Expression.Attribute("Function").Value;

            switch (TextFunction)
            {
                case "CompareTo":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".CompareTo(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ")";

                // The separator text in child 1 is converted with ToCharArray, so each of its
                // characters acts as a separate delimiter. For example, a separator of ",;" splits
                // on both commas and semicolons, and does not split on the two-character sequence.
                case "Split":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".Split(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ".ToCharArray())";

                case "ConvertToUpperCase":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".ToUpper()";

                case "ConvertToLowerCase":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".ToLower()";

                case "Trim":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".Trim()";

                // Length is a property, so no parentheses follow it, unlike the method-based cases
                // around it.
                case "GetLength":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".Length";

                case "CheckIfContains":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".Contains(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ")";

                case "CheckIfEndsWith":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".EndsWith(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ")";

                case "CheckIfStartsWith":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".StartsWith(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ")";

                // Child 2 is passed as the start index of the search, so the search begins at that
                // position and the returned position is still counted from the start of the text.
                case "GetIndexOf":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".IndexOf(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ", " +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(2).First()) + ")";

                // Child 2 is the start index for a backward search, so only characters at or
                // before that position are considered.
                case "GetLastIndexOf":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".LastIndexOf(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ", " +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(2).First()) + ")";

                case "Replace":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".Replace(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ", " +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(2).First()) + ")";

                // Maps to Substring, whose second argument is a length and not an end index. For
                // example, GetPortion over "abcdef" with 1 and 3 yields "bcd", and a start plus
                // length past the end throws ArgumentOutOfRangeException at run time of the
                // generated code.
                case "GetPortion":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression) + ".Substring(" +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(1).First()) + ", " +
                        ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext,
                        Expression.Elements().Skip(2).First()) + ")";

                default:
                    throw new ArgumentException("Text Function: " + Expression.Attribute("Function").Value);
            }
        }

        /// <summary>
        /// Child 0 is the array expression in every case. It is translated bare, without the
        /// bracketing TranslateText applies, and is followed directly by Length or an indexer.
        /// </summary>
        private static string TranslateTextArrayFunctions(
            Dictionary<String, ElementType> ElementsType,
            Dictionary<String, VariableInfo> VariablesInfo,
            String ScopeContext,
            String FunctionContext,
            XElement Expression)
        {
            string TextArrayFunction = Expression.Attribute("Function").Value;

            switch (TextArrayFunction)
            {
                // Uses the array Length property, so the generated code expects child 0 to be an
                // array and not a collection with Count.
                case "GetCount":
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ".Length";

                case "GetElement":
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        "[" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + "]";

                // Emits an assignment of child 2 to the element at index child 1, with no trailing
                // semicolon. A child 0 translating to names, a child 1 translating to 0 and a
                // child 2 translating to "a" give names[0] = "a".
                case "SetElement":
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) +
                        "[" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + "]" +
                        " = " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(2).First());

                // Raised for any Function value not listed above; the message names the TextArray
                // group and the function.
                default:
                    throw new ArgumentException("TextArray Function: " + Expression.Attribute("Function").Value);
            }
        }
    }
}
