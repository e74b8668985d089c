/*
 * Turns a call expression, given as an XML element whose Scope and Function attributes name the
 * call and whose child elements are its operands, into Java source text. Translate reads Scope and
 * hands the element to one helper per known group; each helper switches on Function and builds the
 * Java call by joining strings. Any other scope is written as a plain method call on the first
 * child. Every operand becomes text through ValueExpression.Translate, with the same four context
 * arguments passed on unchanged, so nested expressions recurse through that translator. The Text
 * helpers add one step: their receiver goes through TranslateText so that arithmetic is bracketed
 * before a method is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using NorsaVia.Utils;

namespace NorsaVia.Translators.Java
{
    /// <summary>
    /// Static class with no fields, whose only public entry point is Translate; every helper takes
    /// the same five parameters so that operands can be passed on to ValueExpression.Translate as
    /// they are.
    /// </summary>
    internal static class CallKnownScope
    {
        /// <summary>
        /// Picks the translator by an exact, case-sensitive match on the Scope attribute. If
        /// Expression has no Scope attribute, Attribute returns null and reading Value throws
        /// NullReferenceException before any text is built.
        /// </summary>
        public static string Translate(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Attribute(@"Scope").Value)
            {
                case @"Parser Functions":
                    return TranslateParserFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case @"Math Functions":
                    return TranslateMathFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case @"Create Functions":
                    return TranslateCreateFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case @"Platform Functions":
                    return TranslatePlatformFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case @"Text Functions":
                    return TranslateTextFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                case @"TextArray Functions":
                    return TranslateTextArrayFunctions(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression);
                // Unknown scopes become an ordinary instance call: child 0 is the receiver, the
                // Function attribute is the method name and the remaining children are the
                // arguments in document order. For example, children x, 1 and 2 with Function Foo
                // give x.Foo(1, 2), and a lone receiver child gives x.Foo().
                default:
                    {
                        // First records whether a separator is needed, so a comma goes only
                        // between arguments and never before the first one.
                        var First = true;
                        // First() throws InvalidOperationException when the element has no
                        // children, so this path needs at least the receiver. Unlike in the Text
                        // group, the receiver text is not bracketed here.
                        string Text = ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + "." + Expression.Attribute(@"Function").Value + "(";

                        foreach (XElement Parameter in Expression.Elements().Skip(1))
                        {
                            if (First == true)
                            {
                                Text = Text + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Parameter);
                                First = false;
                            }
                            else
                            {
                                Text = Text + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Parameter);
                            }
                        }


                        // The closing parenthesis is added after the loop, so an empty argument
                        // list still yields balanced text.
                        return Text + ")";
                    }
            }
        }

        /// <summary>
        /// Each Parser function maps to a static call with the same method name on a Java class
        /// named Parser. The ones that take operands read exactly the first two children and ignore
        /// any further ones.
        /// </summary>
        private static string TranslateParserFunctions(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Attribute(@"Function").Value)
            {
                // Takes no operands, so no children of the element are read.
                case @"CheckIfSucceeded":
                    return "Parser.CheckIfSucceeded()";

            // Child 0 and child 1 become the two arguments in that order, and the cases below
            // follow the same pattern. Skip(1).First() throws InvalidOperationException if the
            // element has fewer than two children.
            case @"ParseTextToInteger8":
                    return "Parser.ParseTextToInteger8(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"ParseTextToInteger16":
                    return "Parser.ParseTextToInteger16(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"ParseTextToInteger32":
                    return "Parser.ParseTextToInteger32(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"ParseTextToInteger64":
                    return "Parser.ParseTextToInteger64(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"ParseTextToReal32":
                    return "Parser.ParseTextToReal32(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"ParseTextToReal64":
                    return "Parser.ParseTextToReal64(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                // An unlisted Function name stops translation with an ArgumentException that names
                // the group and the function, for example "Parser Function: Foo".
                default:
                    throw new ArgumentException(@"Parser Function: " + Expression.Attribute(@"Function").Value);
            }
        }

        /// <summary>
        /// Maps each Math function to its java.lang.Math counterpart. Only Power reads two
        /// children, base then exponent; the rest read child 0 alone.
        /// </summary>
        private static string TranslateMathFunctions(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Attribute(@"Function").Value)
            {
                case @"Power":
                    return "Math.pow(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"Absolute":
                    return "Math.abs(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")";

                // For a double operand, Java's Math.signum gives -1.0, 0.0 or 1.0, so signum(-7.5)
                // is -1.0.
                case @"Signal":
                    return "Math.signum(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")";

                // floor rounds toward negative infinity and ceil (next case) toward positive
                // infinity, so -2.5 gives -3.0 and -2.0 respectively. Both return a floating-point
                // value in Java.
                case @"RoundToPreviousInteger":
                    return "Math.floor(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")";

                case @"RoundToNextInteger":
                    return "Math.ceil(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")";

                // Java's Math.round rounds halves upward, so 2.5 gives 3 and -2.5 gives -2. It
                // returns long for a double argument and int for a float one.
                case @"RoundToNearestInteger":
                    return "Math.round(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")";

                default:
                    throw new ArgumentException(@"Math Function: " + Expression.Attribute(@"Function").Value);
            }
        }

        /// <summary>
        /// Both Create functions read only child 0 and ignore any further children.
        /// </summary>
        private static string TranslateCreateFunctions(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Attribute(@"Function").Value)
            {
                // Child 0 is the element count. Java fills a new String array with nulls, so new
                // String[3] holds three null entries until they are set.
                case @"CreateTextArray":
                    return "new String[" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + "]";

                // Child 0 is passed through as the single constructor argument of a Java type
                // named List.
                case @"CreateList":
                    return "new List(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ")";

                default:
                    throw new ArgumentException(@"Create Function: " + Expression.Attribute(@"Function").Value);
            }
        }

        /// <summary>
        /// Platform functions become static calls on a Java class named Platform. GetOSType and
        /// GetPathSeparator take no operands, and CombinePath passes child 0 and child 1 in that
        /// order.
        /// </summary>
        private static string TranslatePlatformFunctions(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Attribute(@"Function").Value)
            {
                case @"GetOSType":
                    return "Platform.GetOSType()";

                case @"GetPathSeparator":
                    return "Platform.GetPathSeparator()";

                case @"CombinePath":
                    return "Platform.CombinePath(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                default:
                    throw new ArgumentException(@"Platform Function: " + Expression.Attribute(@"Function").Value);
            }
        }

        /// <summary>
        /// The text a Text function works on, child 0 of Expression, bracketed when it is an
        /// arithmetic operation, so Sum(a, b) gives (a + b).length() and not a + b.length().
        /// </summary>
        private static string TranslateText(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            XElement Text = Expression.Elements().First();
            // The match is on the exact local name, so a namespace does not affect it but spelling
            // and case do. Only the kind of child 0 decides the bracketing, and its own children
            // are left to ValueExpression.Translate.
            switch (Text.Name.LocalName)
            {
                case "Sum": case "Subtract": case "Multiply": case "Divide": case "Remainder":
                    return "(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Text) + ")";
                default:
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Text);
            }
        }

        /// <summary>
        /// Each Text function becomes a Java String method called on the text from TranslateText.
        /// Arguments come from later children, which need no brackets because they sit inside the
        /// call's own parentheses.
        /// </summary>
        private static string TranslateTextFunctions(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Attribute(@"Function").Value)
            {
                // compareTo gives a negative, zero or positive int by lexicographic order, so
                // "a".compareTo("b") is negative.
                case @"CompareTo":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".compareTo(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"Split":
                    // Passing -1 as the limit makes Java's split keep trailing empty strings. For
                    // example, "a,b,," split on "," gives four elements instead of two. The
                    // separator is quoted, since split reads it as a regular expression.
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".split(java.util.regex.Pattern.quote(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + "), -1)";

                // Without an argument, Java's toUpperCase and toLowerCase follow the default
                // locale.
                case @"ConvertToUpperCase":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".toUpperCase()";

                case @"ConvertToLowerCase":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".toLowerCase()";

                // Java's trim removes leading and trailing characters up to U+0020, not every
                // Unicode white space character.
                case @"Trim":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".trim()";

                case @"GetLength":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".length()";

                case @"CheckIfContains":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".contains(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"CheckIfEndsWith":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".endsWith(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                case @"CheckIfStartsWith":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".startsWith(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                // Child 1 is the text searched for and child 2 the index where the search starts.
                // Java returns -1 when nothing is found; for example, "abcabc".indexOf("c", 3) is
                // 5.
                case @"GetIndexOf":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".indexOf(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(2).First()) + ")";

                // lastIndexOf searches backward from the index in child 2, so
                // "abcabc".lastIndexOf("c", 4) is 2.
                case @"GetLastIndexOf":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".lastIndexOf(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(2).First()) + ")";

                // With string arguments, Java's replace swaps every literal occurrence of child 1
                // for child 2 and reads neither one as a regular expression, unlike split above.
                case @"Replace":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".replace(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(2).First()) + ")";

                // Child 1 is the start index and child 2 a count of characters. Java's substring
                // takes an end index, so the count is added to the start: start 2 and count 3 on
                // "abcdefg" give substring(2, 3 + 2), which is "cde".
                case @"GetPortion":
                    return TranslateText(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression) + ".substring(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ", " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(2).First()) + " + " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + ")";

                // ArgumentOutOfRangeException derives from ArgumentException, so a handler for
                // ArgumentException also catches unknown Text and TextArray functions.
                default:
                    throw new ArgumentOutOfRangeException(@"Text Function: " + Expression.Attribute(@"Function").Value);
            }
        }

        /// <summary>
        /// TextArray functions act on a Java array given by child 0. That child goes straight
        /// through ValueExpression.Translate and is not bracketed as in the Text group.
        /// </summary>
        private static string TranslateTextArrayFunctions(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression)
        {
            switch (Expression.Attribute(@"Function").Value)
            {
                // Java arrays expose length as a field, so no parentheses follow it, unlike
                // String.length() for GetLength.
                case @"GetCount":
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + ".length";

                // Child 1 is the index. At run time Java throws ArrayIndexOutOfBoundsException for
                // any index outside 0 to length - 1.
                case @"GetElement":
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + "[" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + "]";

                // The result is an assignment that stores child 2 at the index in child 1. For
                // example, children a, 0 and s give a[0] = s, with no trailing semicolon.
                case @"SetElement":
                    return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().First()) + "[" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(1).First()) + "] = " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression.Elements().Skip(2).First());

                default:
                    throw new ArgumentOutOfRangeException(@"TextArray Function: " + Expression.Attribute(@"Function").Value);
            }
        }
    }
}
