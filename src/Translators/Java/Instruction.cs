/*
 * Writes one instruction element as Java statements to a TextWriter, in tab-indented
 * brace-on-own-line layout. Conditions go through LogicalExpression, values and calls through
 * ValueExpression, and assignment scopes through Scope. The type and variable tables and the scope
 * and function context pass to each unchanged. Nested bodies go through TranslateBlock, which
 * calls Translate again one tab deeper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVia.Utils;
using System.Xml.Linq;
using System.IO;

namespace NorsaVia.Translators.Java
{
    /// <summary>
    /// Writes one instruction element as Java statements indented with Depth tabs, calling itself
    /// for nested bodies.
    /// </summary>
    static class Instruction
    {
        public static void Translate(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, byte Depth, TextWriter O, XElement Instruction)
        {
            // One tab per depth level, shared by the description, the statement header and,
            // through TranslateBlock, its braces.
            string Indent = new string('\t', Depth);

            // A description is written as comment lines, breaking after each ". ".
            string Description = Instruction.Attribute("Description").Value;
            // E.g. "Adds one. Saves." at depth 1 gives "\t// Adds one." and "\t// Saves."
            if (Description != "")
                O.WriteLine(Indent + "// " + Description.Replace(". ", ".\r\n" + Indent + "// "));

            switch (Instruction.Name.LocalName)
            {
                case "If":
                    // WriteLine ends the header, so the block's opening brace lands on the next
                    // line at the same depth.
                    O.WriteLine(Indent + "if (" + LogicalExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Element("Condition").Elements().First(), false) + ")");
                    TranslateBlock(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, O, Instruction.Element("TruePath"));
                    // An absent or empty FalsePath emits no else branch.
                    if (Instruction.Element("FalsePath") != null && Instruction.Element("FalsePath").HasElements)
                    {
                        O.WriteLine(Indent + "else");
                        TranslateBlock(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, O, Instruction.Element("FalsePath"));
                    }
                    break;
                case "Loop":
                    O.WriteLine(Indent + "while (" + LogicalExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Element("Condition").Elements().First(), false) + ")");
                    TranslateBlock(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, O, Instruction.Element("Code"));
                    break;
                case "SetVariable":
                    {
                        // When Scope.Translate yields "" the variable is written bare; otherwise
                        // it is written after the translated scope and a dot.
                        string Target = Scope.Translate(ElementsType, Instruction.Attribute("Scope").Value);
                        if (Target != "")
                            Target += "." + Instruction.Attribute("Variable").Value;
                        else
                            Target = Instruction.Attribute("Variable").Value;
                        // The assigned value is the first child element of SetVariable.
                        O.WriteLine(Indent + Target + " = " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Elements().First()) + ";");
                    }
                    break;
                case "CallFunction":
                    // The call is written as its expression form, which hands scopes ending in
                    // " Functions" to CallKnownScope and qualifies any other through Scope.
                    O.WriteLine(Indent + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction) + ";");
                    break;
                case "Return":
                    // A Return with no child gives a bare "return;" for void functions.
                    if (Instruction.HasElements)
                        O.WriteLine(Indent + "return " + ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Elements().First()) + ";");
                    else
                        O.WriteLine(Indent + "return;");
                    break;
                case "Break":
                    O.WriteLine(Indent + "break;");
                    break;
                case "Continue":
                    O.WriteLine(Indent + "continue;");
                    break;
                case "TryCatch":
                    O.WriteLine(Indent + "try");
                    TranslateBlock(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, O, Instruction.Element("Try"));
                    // The catch always declares Exception Ex whatever its body holds, and a
                    // missing Catch element gives an empty catch block.
                    O.WriteLine(Indent + "catch (Exception Ex)");
                    TranslateBlock(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, O, Instruction.Element("Catch") ?? new XElement("Catch"));
                    break;
                default:
                    // Unknown element names throw; by then any description lines are already
                    // written to O.
                    throw new ArgumentException("Atributo inválido para Instruction/Nome!");
            }
        }

        /// <summary>
        /// Writes the children of Body between braces at Depth, the statements one tab deeper.
        /// </summary>
        private static void TranslateBlock(Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, byte Depth, TextWriter O, XElement Body)
        {
            O.WriteLine(new string('\t', Depth) + "{");
            foreach (XElement Item in Body.Elements())
                Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, (byte)(Depth + 1), O, Item);
            O.WriteLine(new string('\t', Depth) + "}");
        }
    }
}
