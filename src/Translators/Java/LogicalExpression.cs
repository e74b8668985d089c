/*
 * Turns a condition element of the XML program model into the text of a Java boolean expression,
 * choosing the translation by the element's local name. Comparison operands go to
 * ValueExpression.Translate, which sends names it does not handle back here, so the two classes
 * recurse into each other down the tree. And and Or operands recurse into Translate directly. The
 * element-type and variable dictionaries and the scope and function contexts pass unchanged down
 * every call. Results carry no outer brackets; brackets are added only around children whose kind
 * Java precedence would otherwise regroup.
 */
using NorsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Translators.Java
{
    static class LogicalExpression
    {
        /// <summary>
        /// Dispatches on Condition's local name only. Each case returns finished Java text, and the
        /// caller decides whether to bracket it. FromValueExpression changes only which error
        /// message an unknown name raises: ValueExpression passes true, while the And and Or
        /// translators pass false.
        /// </summary>
        public static string Translate(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition, bool FromValueExpression)
        {
            switch (Condition.Name.LocalName)
            {
                // True and False read nothing from the element, so any attributes or children it
                // carries are ignored.
                case "True": return TranslateTrue();
                case "False": return TranslateFalse();
                case "Equal": return TranslateEqual(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                case "Different": return TranslateDifferent(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                case "Less": return TranslateLess(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                case "LessOrEqual": return TranslateLessOrEqual(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                case "Greater": return TranslateGreater(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                case "GreaterOrEqual": return TranslateGreaterOrEqual(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                case "And": return TranslateAnd(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                case "Or": return TranslateOr(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition);
                // An unknown name coming from ValueExpression is reported as a bad value
                // expression. Otherwise control leaves the switch and reaches the throw below, so
                // an unknown name never returns text.
                default: if (FromValueExpression) throw new ArgumentException("Atributo inválido para ValueExpression/Tipo!"); else break;
            }
            throw new ArgumentException("Atributo inválido para LogicalExpression/Tipo!");
        }

        private static string TranslateTrue()
        {
            return "true";
        }

        private static string TranslateFalse()
        {
            return "false";
        }

        /// <summary>
        /// Every comparison reads the first child of LeftExpression and of RightExpression and
        /// joins them with one Java operator. A missing wrapper gives a NullReferenceException, and
        /// an empty one gives an InvalidOperationException from First.
        /// </summary>
        private static string TranslateEqual(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            // Comparison operands go through ValueExpression, so they can be any value, including
            // a nested condition, which TranslateOperand brackets.
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("LeftExpression").Elements().First()) +
                   " == " +
                   TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("RightExpression").Elements().First());
        }

        private static string TranslateDifferent(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("LeftExpression").Elements().First()) +
                   " != " +
                   TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("RightExpression").Elements().First());
        }

        /// <summary>
        /// For example, Less with a GetVariable of i in the empty scope and an Integer32 constant
        /// 10 gives i &lt; 10; neither side is bracketed, since neither is a comparison or And/Or.
        /// </summary>
        private static string TranslateLess(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("LeftExpression").Elements().First()) +
                   " < " +
                   TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("RightExpression").Elements().First());
        }

        private static string TranslateLessOrEqual(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("LeftExpression").Elements().First()) +
                   " <= " +
                   TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("RightExpression").Elements().First());
        }

        private static string TranslateGreater(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("LeftExpression").Elements().First()) +
                   " > " +
                   TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("RightExpression").Elements().First());
        }

        private static string TranslateGreaterOrEqual(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            return TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("LeftExpression").Elements().First()) +
                   " >= " +
                   TranslateOperand(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Condition.Element("RightExpression").Elements().First());
        }

        /// <summary>
        /// A comparison or And/Or operand of a comparison is bracketed, since == and the others
        /// bind tighter than &amp;&amp; and || and group from the left: a == (b &amp;&amp; c).
        /// </summary>
        private static string TranslateOperand(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Operand)
        {
            // Decides by the operand's own name only, so a condition wrapped in a Cast is not
            // bracketed here; Cast output already carries its own brackets.
            switch (Operand.Name.LocalName)
            {
                // For example, Equal(a, Less(b, c)) gives a == (b < c); without the brackets Java
                // would read a == b < c as (a == b) < c.
                case "Equal": case "Different": case "Less": case "LessOrEqual": case "Greater": case "GreaterOrEqual": case "And": case "Or":
                    return "(" + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Operand) + ")";
                // Constants, variables, calls, casts, Null and arithmetic bind tighter than any
                // comparison, so they are left bare, as in a + 1 == b.
                default: return ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Operand);
            }
        }

        /// <summary>
        /// Joins two conditions with &amp;&amp;. An Or operand is bracketed because &amp;&amp;
        /// binds tighter than ||, so And(Or(a, b), c) gives (a || b) &amp;&amp; c. Other operands
        /// stay bare, since comparisons bind tighter than &amp;&amp; and &amp;&amp; is associative.
        /// Operands go to Translate with false, so each must itself be a condition; a bare
        /// GetVariable or CallFunction operand raises the LogicalExpression error.
        /// </summary>
        private static string TranslateAnd(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            string Result;
            // And and Or take their operands from LeftCondition and RightCondition, unlike the
            // LeftExpression and RightExpression of comparisons.
            XElement Aux = Condition.Element("LeftCondition").Elements().First();
            if (Aux.Name.LocalName == "Or")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false);
            Result += " && ";
            Aux = Condition.Element("RightCondition").Elements().First();
            if (Aux.Name.LocalName == "Or")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false);
            return Result;
        }

        /// <summary>
        /// Joins two conditions with ||. An And operand is bracketed even though &amp;&amp; already
        /// binds tighter, which leaves the meaning unchanged: a || (b &amp;&amp; c). Nested Or
        /// operands stay bare, since || is associative, so Or(Or(a, b), c) gives a || b || c.
        /// </summary>
        private static string TranslateOr(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Condition)
        {
            string Result;
            XElement Aux = Condition.Element("LeftCondition").Elements().First();
            if (Aux.Name.LocalName == "And")
                Result = "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false) + ")";
            else
                Result = Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false);
            // Java evaluates || and && left to right with short-circuiting, so LeftCondition's
            // code runs first and RightCondition's may not run at all.
            Result += " || ";
            Aux = Condition.Element("RightCondition").Elements().First();
            if (Aux.Name.LocalName == "And")
                Result += "(" + Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false) + ")";
            else
                Result += Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Aux, false);
            return Result;
        }
    }
}
