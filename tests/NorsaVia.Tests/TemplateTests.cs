/*
 * Builds one try block from the instruction and expression templates in Resources, nested the way
 * the graphical editors do it, and checks the exact C# the instruction translator writes. Filled
 * sets a template's attributes, Binary fills the two slots of an operator, and Variable reads a
 * local. Together they use every arithmetic, comparison and logical operator, a cast, constants,
 * both call forms and every instruction kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using NorsaVia.Utils;
using Xunit;

namespace NorsaVia.Tests
{
    /// <summary>
    /// The graphical editors build every new instruction and expression from a template in
    /// Resources, setting its attributes and filling its slots in place (FunctionCodeInstruction,
    /// Expression); the result must be what the translators read.
    /// </summary>
    public class TemplateTests
    {
        static XElement Load(string Name) => XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", Name));

        /// <summary>Loads a template and sets its attributes, as Confirm does with SetValue.</summary>
        static XElement Filled(string Name, params string[] AttributeValues)
        {
            XElement X = Load(Name);
            for (int I = 0; I < AttributeValues.Length; I += 2)
                X.Attribute(AttributeValues[I]).SetValue(AttributeValues[I + 1]);
            return X;
        }

        /// <summary>Loads a two-slot template and fills its slots, as the joins of its block do.</summary>
        static XElement Binary(string Name, XElement Left, XElement Right)
        {
            XElement X = Load(Name);
            // And and Or hold conditions, while every other two-slot template holds expressions; a
            // wrong slot name makes Element return null.
            bool Logical = Name == "And.xml" || Name == "Or.xml";
            X.Element(Logical ? "LeftCondition" : "LeftExpression").Add(Left);
            X.Element(Logical ? "RightCondition" : "RightExpression").Add(Right);
            return X;
        }

        /// <summary>
        /// The empty scope makes a local, which is written as the bare name.
        /// </summary>
        static XElement Variable(string Name) => Filled("GetVariable.xml", "Scope", "", "Variable", Name);

        [Fact]
        public void FilledTemplatesTranslate()
        {
            XElement Cast = Filled("Cast.xml", "Type", "Integer32");
            Cast.Add(Filled("CallFunctionExpression.xml", "Scope", "Lib", "Function", "Get"));
            // Each operator is written fully bracketed around its operands, giving A = (A - (B *
            // (C / (D % 2)))) + ((Int32)(Lib.Get()));
            XElement Value = Binary("Sum.xml", Binary("Subtract.xml", Variable("A"), Binary("Multiply.xml", Variable("B"), Binary("Divide.xml", Variable("C"), Binary("Remainder.xml", Variable("D"), Filled("Constant.xml", "Type", "Integer32", "Value", "2"))))), Cast);
            // An Or nested as the right operand of an Or is written without its own brackets,
            // while an And or Or under the other operator keeps them, giving ... || (A > B && (A
            // >= B || (true && false))).
            XElement Condition = Binary("Or.xml", Binary("And.xml", Binary("Equal.xml", Variable("A"), Load("Null.xml")), Binary("Different.xml", Variable("A"), Variable("B"))),
                Binary("Or.xml", Binary("And.xml", Binary("Less.xml", Variable("A"), Variable("B")), Binary("LessOrEqual.xml", Variable("A"), Variable("B"))),
                Binary("And.xml", Binary("Greater.xml", Variable("A"), Variable("B")), Binary("Or.xml", Binary("GreaterOrEqual.xml", Variable("A"), Variable("B")), Binary("And.xml", Load("True.xml"), Load("False.xml"))))));

            XElement Set = Filled("SetVariable.xml", "Description", "", "Scope", "", "Variable", "A");
            Set.Add(Value);
            XElement Call = Filled("CallFunctionInstruction.xml", "Description", "", "Scope", "Lib", "Function", "Log");
            Call.Add(Variable("A"));
            XElement If = Filled("If.xml", "Description", "");
            If.Element("Condition").Add(Condition);
            If.Element("TruePath").Add(Filled("Break.xml", "Description", ""));
            If.Element("FalsePath").Add(Filled("Continue.xml", "Description", ""));
            XElement Loop = Filled("Loop.xml", "Description", "");
            Loop.Element("Condition").Add(Load("True.xml"));
            Loop.Element("Code").Add(Set, Call, If);
            XElement Return = Filled("Return.xml", "Description", "");
            Return.Add(Variable("A"));
            // Guard is written as a // Guard line above try, while the empty descriptions write
            // nothing.
            XElement TryCatch = Filled("TryCatch.xml", "Description", "Guard");
            TryCatch.Element("Try").Add(Loop);
            TryCatch.Element("Catch").Add(Return);

            StringWriter W = new StringWriter();
            // The try starts at level 0, unindented, and each block level adds four spaces.
            Translators.CSharp.Instruction.Translate(new Dictionary<string, ElementType> { { "Lib", ElementType.Library } }, new Dictionary<string, VariableInfo>(), "Lib", "F", 0, W, TryCatch);
            Assert.Equal("// Guard\ntry\n{\n    while (true)\n    {\n        A = (A - (B * (C / (D % 2)))) + ((Int32)(Lib.Get()));\n        Lib.Log(A);\n"
                + "        if ((A == null && A != B) || (A < B && A <= B) || (A > B && (A >= B || (true && false))))\n        {\n            break;\n        }\n"
                + "        else\n        {\n            continue;\n        }\n    }\n}\n#pragma warning disable 168\ncatch (Exception Ex)\n#pragma warning restore 168\n"
                + "{\n    return A;\n}\n", W.ToString().Replace("\r", ""));
        }
    }
}
