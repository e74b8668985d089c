/*
 * Builds a library file and a behavior file from the templates in the Resources folder beside the
 * test binary, as the panes do. It checks both that the result passes Schema.xsd and what the C#
 * translators write from it. Filled loads one template and sets its attributes, and Function
 * assembles a function with one parameter and one variable. ListedAndTranslated validates the
 * file, translates it into a new temporary folder and returns the chosen output files joined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using NorsaVia.Utils;
using Xunit;

namespace NorsaVia.Tests
{
    /// <summary>
    /// The Library and Behavior panes and their sub-panes build each new entry from a template in
    /// Resources and add it to the document; the file they save must be listed and translated.
    /// </summary>
    public class ElementTemplateTests
    {
        /// <summary>Loads a template and sets its attributes, as Confirm does with SetValue.</summary>
        static XElement Filled(string Name, params string[] AttributeValues)
        {
            XElement X = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", Name));
            // AttributeValues alternate name and value, so their count must be even, and each name
            // must already be on the template, since Attribute returns null for a missing one.
            for (int I = 0; I < AttributeValues.Length; I += 2)
                X.Attribute(AttributeValues[I]).SetValue(AttributeValues[I + 1]);
            return X;
        }

        /// <summary>A new function as NewFunctionCode adds it, with one parameter and one variable.</summary>
        static XElement Function(string ID)
        {
            // Function("Run") comes out as public static void Run(String P) with the local Int32
            // V, as the library test expects: Nothing becomes void, Text becomes String and
            // Integer32 becomes Int32.
            XElement F = Filled("FunctionCode.xml", "ID", ID, "ReturnType", "Nothing", "Public", "True");
            F.Element("Parameters").Add(Filled("FunctionParameter.xml", "ID", "P", "Type", "Text"));
            F.Element("Variables").Add(Filled("FunctionVariable.xml", "ID", "V", "Type", "Integer32"));
            return F;
        }

        static string ListedAndTranslated(XElement File, Action<XElement, string> Translate, params string[] Outputs)
        {
            XmlDocument Document = new XmlDocument();
            Document.LoadXml(File.ToString());
            // System.IO.File is spelled out because the parameter File hides the class; any
            // validation message fails the test at once.
            Document.Schemas.Add(XmlSchema.Read(System.IO.File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Resources", "Schema.xsd")), null));
            Document.Validate((object o, ValidationEventArgs e) => Assert.Fail(e.Message));
            // The folder ends in a separator so that Folder + O below forms a path.
            string Folder = Directory.CreateTempSubdirectory("NorsaVia").FullName + Path.DirectorySeparatorChar;
            // The translator gets a fresh parse of the text, so nothing it does to its argument
            // reaches File.
            Translate(XElement.Parse(File.ToString()), Folder);
            string S = "";
            // Carriage returns are dropped so the expected strings can use plain \n line ends.
            foreach (string O in Outputs) S += System.IO.File.ReadAllText(Folder + O).Replace("\r", "");
            return S;
        }

        static readonly Dictionary<string, ElementType> Types = new Dictionary<string, ElementType> { { "Lib", ElementType.Library }, { "Main", ElementType.Behavior } };

        [Fact]
        public void LibraryBuiltByTheEditorsTranslates()
        {
            XElement L = Filled("Library.xml");
            L.Element("Variables").Add(Filled("LibraryVariable.xml", "ID", "Count", "Type", "Integer32", "Public", "True"),
                Filled("LibraryConstant.xml", "ID", "Limit", "Type", "Integer16", "Public", "False", "Value", "300"));
            // Initialization variables become locals of the static constructor, as String Start
            // inside static Lib() shows.
            L.Element("Initialization").Element("Variables").Add(Filled("FunctionVariable.xml", "ID", "Start", "Type", "Text"));
            L.Element("Functions").Add(Function("Run"));

            string S = ListedAndTranslated(L, (X, F) => Translators.CSharp.Library.Translate(Types, new Dictionary<string, VariableInfo>(), "App", "Lib", X, F), "Lib.cs");
            Assert.Contains("        public static Int32 Count;\n        private const Int16 Limit = 300;\n\n        static Lib()\n        {\n            String Start;\n        }\n\n"
                + "        public static void Run(String P)\n        {\n            Int32 V;\n\n        }\n", S);
        }

        [Fact]
        public void BehaviorBuiltByTheEditorsTranslates()
        {
            XElement B = Filled("Behavior.xml");
            XElement Binding = Filled("FunctionPrototype.xml", "ID", "Show", "ReturnType", "Nothing");
            Binding.Add(Filled("FunctionParameter.xml", "ID", "Value", "Type", "Text"));
            B.Element("Bindings").Add(Binding);
            B.Element("Variables").Add(Filled("FunctionVariable.xml", "ID", "Clicks", "Type", "Integer32"));
            B.Element("Functions").Add(Function("Click"));

            string S = ListedAndTranslated(B, (X, F) => Translators.CSharp.Behavior.Translate(Types, new Dictionary<string, VariableInfo>(), "App", "Main", X, F), "IMain.cs", "Main.cs");
            Assert.Contains("    public interface IMain\n    {\n        void Show(String Value);\n    }\n", S);
            Assert.Contains("        private IMain View;\n        private Int32 Clicks;\n", S);
            Assert.Contains("        public void Click(String P)\n        {\n            Int32 V;\n\n        }\n", S);
        }
    }
}
