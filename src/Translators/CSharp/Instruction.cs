/*
 * Turns one instruction element of an XML program description into indented C# statements written
 * to a TextWriter. Translate dispatches on the element's local name to one private method per
 * statement kind. The block-forming kinds (If, Loop, TryCatch) call Translate back on each child
 * with Depth raised by one, so nesting in the XML becomes nested braces and four-space indents.
 * Conditions, values and call text come from LogicalExpression, ValueExpression, Scope and
 * CallKnownScope, and the tables and context strings are only passed through to them.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using NorsaVia.Utils;

namespace NorsaVia.Translators.CSharp
{
	static class Instruction
	{
		/// <summary>
		/// Only the eight names below are handled; any other element name throws ArgumentException,
		/// which propagates out through every recursive caller.
		/// </summary>
		public static void Translate(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, 
																	String ScopeContext, String FunctionContext, Byte Depth, 
																	TextWriter TR, XElement Instruction)
		{
			switch (Instruction.Name.LocalName)
			{
				case "If": TranslateIf(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, TR, Instruction); break;
				case "Loop": TranslateLoop(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, TR, Instruction); break;
				case "SetVariable": TranslateSetVariable(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, TR, Instruction); break;
				case "CallFunction": TranslateCallFunction(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, TR, Instruction); break;
				case "Return": TranslateReturn(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, TR, Instruction); break;
				case "Break": TranslateBreak(Depth, TR, Instruction); break;
				case "Continue": TranslateContinue(Depth, TR, Instruction); break;
				case "TryCatch": TranslateTryCatch(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Depth, TR, Instruction); break;
				default: throw new ArgumentException("Atributo inválido para Instruction/Nome!");
			}
		}

		/// <summary>
		/// Expects a Condition element whose first child is the expression, and a TruePath element;
		/// Attribute and Element return null when absent, so a missing Description, Condition or
		/// TruePath ends in NullReferenceException.
		/// </summary>
		private static void TranslateIf(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, 
																	String ScopeContext, String FunctionContext, Byte Depth,
																	TextWriter TR, XElement Instruction)
		{
			String S;

			S = Instruction.Attribute("Description").Value;
			// Each ". " in the description starts a new comment line at the same indent, e.g.
			// "Read it. Check it" at Depth 1 gives "    // Read it." then "    // Check it"; every
			// method here opens with this step. The break is a literal "\r\n" whatever the
			// writer's NewLine is.
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			TR.WriteLine(new String(' ', Depth * 4) + "if (" +
					LogicalExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Element("Condition").Elements().First(), false) + ")");

			TR.WriteLine(new String(' ', Depth * 4) + "{");
			// Children use Depth + 1 so their text sits one indent inside the braces.
			foreach (XElement Item in Instruction.Element("TruePath").Elements())
				Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, (Byte)(Depth + 1), TR, Item);
			TR.WriteLine(new String(' ', Depth * 4) + "}");

			// FalsePath is optional; an else block is written only when it exists and holds at
			// least one instruction, so an empty FalsePath yields no else.
			if (Instruction.Element("FalsePath") != null)
				if (Instruction.Element("FalsePath").HasElements)
				{
					TR.WriteLine(new String(' ', Depth * 4) + "else");
					TR.WriteLine(new String(' ', Depth * 4) + "{");
					foreach (XElement Item in Instruction.Element("FalsePath").Elements())
						Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, (Byte)(Depth + 1), TR, Item);
					TR.WriteLine(new String(' ', Depth * 4) + "}");
				}
		}

		private static void TranslateLoop(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, 
																			String ScopeContext, String FunctionContext, Byte Depth,
																			TextWriter TR, XElement Instruction)
		{
			String S;

			S = Instruction.Attribute("Description").Value;
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			TR.WriteLine(new String(' ', Depth * 4) + "while (" +
					LogicalExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Element("Condition").Elements().First(), false) + ")");

			TR.WriteLine(new String(' ', Depth * 4) + "{");
			foreach (XElement Item in Instruction.Element("Code").Elements())
				Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, (Byte)(Depth + 1), TR, Item);
			TR.WriteLine(new String(' ', Depth * 4) + "}");
		}

		private static void TranslateSetVariable(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, 
																							String ScopeContext, String FunctionContext, Byte Depth,
																							TextWriter TR, XElement Instruction)
		{
			String S, Target;

			S = Instruction.Attribute("Description").Value;
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			// Scope.Translate maps the Scope attribute to a qualifier; an empty result means the
			// variable is written unqualified, e.g. qualifier "Obj" with Variable "Count" gives
			// "Obj.Count = ...;" while "" gives "Count = ...;".
			Target = Translators.CSharp.Scope.Translate(ElementsType, Instruction.Attribute("Scope").Value);
			if (Target != "") Target = Target + "." + Instruction.Attribute("Variable").Value;
			else Target = Instruction.Attribute("Variable").Value;

			// The assigned value is the instruction's first child element, whatever its name.
			TR.WriteLine(new String(' ', Depth * 4) + Target + " = " + 
					ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Elements().First()) + ";");
		}

		private static void TranslateCallFunction(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, 
																							String ScopeContext, String FunctionContext, Byte Depth,
																							TextWriter TR, XElement Instruction)
		{
			String S, Scope;

			S = Instruction.Attribute("Description").Value;
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			Scope = Instruction.Attribute("Scope").Value;
			// Scopes whose name ends in " Functions" are handed whole to CallKnownScope, which
			// returns the call text without the semicolon; other scopes are assembled here piece
			// by piece.
			if (Scope.EndsWith(" Functions"))
			{
				TR.WriteLine(new String(' ', Depth * 4) + 
						CallKnownScope.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction) + ";");
			}
			else
			{
				TR.Write(new String(' ', Depth * 4));
				Scope = Translators.CSharp.Scope.Translate(ElementsType, Instruction.Attribute("Scope").Value);
				if (Scope != "") TR.Write(Scope + ".");
				TR.Write(Instruction.Attribute("Function").Value + "(");
				// First starts false and turns true after the first parameter, so a comma goes
				// before every parameter but the first; Function "F" with children a and b gives
				// "F(a, b);", and no children give "F();".
				Boolean First = false;
				foreach (XElement Parameter in Instruction.Elements())
				{
					if (First) TR.Write(", "); else First = true;
					TR.Write(ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Parameter));
				}
				TR.WriteLine(");");
			}
		}

		private static void TranslateReturn(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, 
																	String ScopeContext, String FunctionContext, Byte Depth,
																	TextWriter TR, XElement Instruction)
		{
			String S;

			S = Instruction.Attribute("Description").Value;
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			// A child element supplies the returned value; without one a bare return is written.
			if (Instruction.HasElements)
			{
				TR.WriteLine(new String(' ', Depth * 4) + "return " +
						ValueExpression.Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, Instruction.Elements().First()) + ";");
			}
			else TR.WriteLine(new String(' ', Depth * 4) + "return;");
		}

		/// <summary>
		/// Break and Continue carry no expressions, so they need only the indent, the writer and
		/// the element for its Description.
		/// </summary>
		private static void TranslateBreak(Byte Depth, TextWriter TR, XElement Instruction)
		{
			String S;

			S = Instruction.Attribute("Description").Value;
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			TR.WriteLine(new String(' ', Depth * 4) + "break;");
		}

		private static void TranslateContinue(Byte Depth, TextWriter TR, XElement Instruction)
		{
			String S;

			S = Instruction.Attribute("Description").Value;
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			TR.WriteLine(new String(' ', Depth * 4) + "continue;");
		}

		private static void TranslateTryCatch(Dictionary<String, ElementType> ElementsType, Dictionary<String, VariableInfo> VariablesInfo, 
																	String ScopeContext, String FunctionContext, Byte Depth,
																	TextWriter TR, XElement Instruction)
		{
			String S;

			S = Instruction.Attribute("Description").Value;
			if (S != "") TR.WriteLine(new String(' ', Depth * 4) + "// " + S.Replace(". ", ".\r\n" + new String(' ', Depth * 4) + "// "));

			TR.WriteLine(new String(' ', Depth * 4) + "try");
			TR.WriteLine(new String(' ', Depth * 4) + "{");
			// The Try element is required; its children form the protected block.
			foreach (XElement Item in Instruction.Element("Try").Elements())
				Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, (Byte)(Depth + 1), TR, Item);
			TR.WriteLine(new String(' ', Depth * 4) + "}");

			TR.WriteLine("#pragma warning disable 168");
			TR.WriteLine(new String(' ', Depth * 4) + "catch (Exception Ex)");
			TR.WriteLine("#pragma warning restore 168");
			TR.WriteLine(new String(' ', Depth * 4) + "{");
			// Catch is optional; without it an empty block is written, so any exception from the
			// try block is caught and discarded.
			if (Instruction.Element("Catch") != null)
				foreach (XElement Item in Instruction.Element("Catch").Elements())
					Translate(ElementsType, VariablesInfo, ScopeContext, FunctionContext, (Byte)(Depth + 1), TR, Item);
			TR.WriteLine(new String(' ', Depth * 4) + "}");
		}

	}
}
