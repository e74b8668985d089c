/*
 * Turns a condition element of an XML tree into a C# boolean expression string. Translate switches
 * on the element name. True and False become literals. The six comparisons join two operands read
 * from LeftExpression and RightExpression children. And and Or join two conditions read from
 * LeftCondition and RightCondition children. Comparison operands go through
 * ValueExpression.Translate, which sends any name it does not handle back here, so the two classes
 * recurse into each other down the tree. Brackets are added only where C# precedence would
 * otherwise regroup the output, and the dictionaries and context strings are passed down to every
 * recursive call unchanged.
 */
using NorsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Translators.CSharp
{
    internal static class LogicalExpression
    {
        /// <summary>
        /// Dispatches on the element's local name, so any XML namespace is ignored. An unknown name
        /// always throws ArgumentException, and FromValueExpression only picks the message. It is
        /// true when ValueExpression.Translate found no value case and fell through to here. It is
        /// false for a direct call or an And/Or child.
        /// </summary>
        public static String Translate(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition, Boolean FromValueExpression)
        {
            switch (Condition.Name.LocalName)
            {
                case "True":
                    return TranslateTrue();

                case "False":
                    return TranslateFalse();

                case "Equal":
                    return TranslateEqual(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                case "Different":
                    return TranslateDifferent(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                case "Less":
                    return TranslateLess(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                case "LessOrEqual":
                    return TranslateLessOrEqual(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                case "Greater":
                    return TranslateGreater(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                case "GreaterOrEqual":
                    return TranslateGreaterOrEqual(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                case "And":
                    return TranslateAnd(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                case "Or":
                    return TranslateOr(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);

                default:
                    if (FromValueExpression)
                        throw new ArgumentException("Atributo inválido para ValueExpression/Tipo!");
                    break;
            }
            throw new ArgumentException("Atributo inválido para LogicalExpression/Tipo!");
        }

        private static String TranslateTrue()
        {
            return "true";
        }

        private static String TranslateFalse()
        {
            return "false";
        }

        /// <summary>
        /// Reads only the first child element under LeftExpression and under RightExpression, and
        /// extra children are ignored. A missing wrapper throws NullReferenceException, and an
        /// empty one makes First throw InvalidOperationException. The other five comparisons below
        /// have the same shape and differ only in the operator.
        /// </summary>
        private static String TranslateEqual(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            // Arithmetic operands need no brackets, since arithmetic binds tighter than comparison
            // in C# and casts carry their own; TranslateOperand brackets a nested condition.
            XElement LeftEpression = Condition.Element("LeftExpression").Elements().First();
            XElement RightEpression = Condition.Element("RightExpression").Elements().First();
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftEpression) + " == " + TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightEpression);
        }

        private static String TranslateDifferent(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            XElement LeftEpression = Condition.Element("LeftExpression").Elements().First();
            XElement RightEpression = Condition.Element("RightExpression").Elements().First();
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftEpression) + " != " + TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightEpression);
        }

        /// <summary>
        /// Each operand's C# text is joined as it comes back. No type of either side is checked
        /// here.
        /// </summary>
        private static String TranslateLess(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            XElement LeftEpression = Condition.Element("LeftExpression").Elements().First();
            XElement RightEpression = Condition.Element("RightExpression").Elements().First();
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftEpression) + " < " + TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightEpression);
        }

        private static String TranslateLessOrEqual(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            XElement LeftEpression = Condition.Element("LeftExpression").Elements().First();
            XElement RightEpression = Condition.Element("RightExpression").Elements().First();
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftEpression) + " <= " + TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightEpression);
        }

        private static String TranslateGreater(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            XElement LeftEpression = Condition.Element("LeftExpression").Elements().First();
            XElement RightEpression = Condition.Element("RightExpression").Elements().First();
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftEpression) + " > " + TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightEpression);
        }

        private static String TranslateGreaterOrEqual(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            XElement LeftEpression = Condition.Element("LeftExpression").Elements().First();
            XElement RightEpression = Condition.Element("RightExpression").Elements().First();
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftEpression) + " >= " + TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightEpression);
        }

        /// <summary>
        /// A comparison or And/Or operand of a comparison is bracketed, since == and the others
        /// bind tighter than &amp;&amp; and || and group from the left: a == (b &amp;&amp; c).
        /// </summary>
        private static String TranslateOperand(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Operand)
        {
            switch (Operand.Name.LocalName)
            {
                // Brackets only when the operand is itself a condition. The call still goes
                // through ValueExpression.Translate, whose default case hands these names on to
                // LogicalExpression.Translate.
                case "Equal": case "Different": case "Less": case "LessOrEqual": case "Greater": case "GreaterOrEqual": case "And": case "Or":
                    return "(" + Translators.CSharp.ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Operand) + ")";
                default:
                    return Translators.CSharp.ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Operand);
            }
        }

        /// <summary>
        /// Only an Or child is bracketed, because &amp;&amp; binds tighter than ||. And(Or(a,b), c)
        /// gives "(a || b) &amp;&amp; c", whereas a bare "a || b &amp;&amp; c" would mean a || (b
        /// &amp;&amp; c). A nested And stays bare, as "a &amp;&amp; b &amp;&amp; c". Both children
        /// are translated with FromValueExpression false, so each must itself be a condition such
        /// as True, False, a comparison, And or Or.
        /// </summary>
        private static String TranslateAnd(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            String Result;
            XElement LeftCondition = Condition.Element("LeftCondition").Elements().First();
            if (LeftCondition.Name.LocalName == "Or")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftCondition, false) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftCondition, false);
            // C# evaluates && left to right and skips the right side when the left is false, so
            // the output keeps the XML order of the two conditions.
            Result += " && ";

            XElement RightCondition = Condition.Element("RightCondition").Elements().First();
            if (RightCondition.Name.LocalName == "Or")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightCondition, false) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightCondition, false);

            return Result;
        }

        /// <summary>
        /// Brackets an And child, so Or(And(a,b), c) gives "(a &amp;&amp; b) || c", which C# would
        /// read the same way without the brackets. A nested Or stays bare, as "a || b || c". As in
        /// TranslateAnd, both sides must be conditions.
        /// </summary>
        private static String TranslateOr(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, String ScopeContext, String FunctionContext, XElement Condition)
        {
            String Result;
            XElement LeftCondition = Condition.Element("LeftCondition").Elements().First();
            if (LeftCondition.Name.LocalName == "And")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftCondition, false) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, LeftCondition, false);
            // || also runs left to right and skips the right side when the left is true.
            Result += " || ";

            XElement RightCondition = Condition.Element("RightCondition").Elements().First();
            if (RightCondition.Name.LocalName == "And")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightCondition, false) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, RightCondition, false);

            return Result;
        }
    }
}
