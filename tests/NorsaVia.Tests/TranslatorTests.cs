/*
 * Tests that the C# and Java translators turn XML descriptions of a library, a behavior and a
 * native element into source text. Generate runs a whole-element translator into a fresh temporary
 * folder and reads back the named files, while Statement runs the single-instruction translator
 * into a StringWriter at a given indent depth. Both remove "\r", so every expected string uses
 * "\n" line ends on any platform. Every call gets the same static Types map and the same empty
 * Infos dictionary, and the tests compare exact text, so any whitespace change in a translator
 * breaks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NorsaVia.Utils;
using Xunit;

namespace NorsaVia.Tests
{
    public class TranslatorTests
    {
        /// <summary>
        /// Shared library input: a public variable, a private variable and a 300-valued Integer16
        /// constant, initialization code with a local, and two functions. The two-sentence
        /// Description comes out as one comment line per sentence. Grow uses a Math Functions call,
        /// a Text Functions call, an If with an empty FalsePath, and a call into its own library's
        /// scope.
        /// </summary>
        const string LibraryXml = @"<Library>
  <Variables>
    <Variable ID='Count' Type='Integer32' Public='True'/>
    <Variable ID='Name' Type='Text' Public='False'/>
    <Constant ID='Limit' Type='Integer16' Public='True' Value='300'/>
  </Variables>
  <Initialization>
    <Variables><Variable ID='Start' Type='Integer32'/></Variables>
    <Code>
      <SetVariable Description='' Scope='' Variable='Start'><Constant Type='Integer32' Value='1'/></SetVariable>
      <SetVariable Description='Set up. Then count.' Scope='Lib' Variable='Count'><GetVariable Scope='' Variable='Start'/></SetVariable>
    </Code>
  </Initialization>
  <Functions>
    <Function ID='Grow' ReturnType='Real64' Public='True'>
      <Parameters><Parameter ID='Base' Type='Real64'/><Parameter ID='Word' Type='Text'/></Parameters>
      <Variables><Variable ID='Result' Type='Real64'/></Variables>
      <Code>
        <SetVariable Description='' Scope='' Variable='Result'><CallFunction Scope='Math Functions' Function='Power'><GetVariable Scope='' Variable='Base'/><Constant Type='Real64' Value='2'/></CallFunction></SetVariable>
        <If Description=''>
          <Condition><Greater><LeftExpression><CallFunction Scope='Text Functions' Function='GetLength'><GetVariable Scope='' Variable='Word'/></CallFunction></LeftExpression><RightExpression><GetVariable Scope='Lib' Variable='Limit'/></RightExpression></Greater></Condition>
          <TruePath><Return Description=''><Sum><LeftExpression><GetVariable Scope='' Variable='Result'/></LeftExpression><RightExpression><Multiply><LeftExpression><GetVariable Scope='' Variable='Base'/></LeftExpression><RightExpression><Constant Type='Real64' Value='1.5'/></RightExpression></Multiply></RightExpression></Sum></Return></TruePath>
          <FalsePath/>
        </If>
        <CallFunction Description='' Scope='Lib' Function='Log'><GetVariable Scope='Lib' Variable='Name'/></CallFunction>
        <Return Description=''><GetVariable Scope='' Variable='Result'/></Return>
      </Code>
    </Function>
    <Function ID='Log' ReturnType='Nothing' Public='False'>
      <Parameters><Parameter ID='Message' Type='Text'/></Parameters>
      <Variables/>
      <Code><Return Description=''/></Code>
    </Function>
  </Functions>
</Library>";

        /// <summary>
        /// Shared behavior input: the Bindings become the methods of the generated IMain interface,
        /// the Main scope refers to the behavior's own fields, and calls in the View scope go
        /// through the View object. The Loop has a constant true condition and leaves only through
        /// Break, after Clicks has been counted up to 3.
        /// </summary>
        const string BehaviorXml = @"<Behavior>
  <Bindings>
    <Binding ID='ShowText' ReturnType='Nothing'><Parameter ID='Value' Type='Text'/></Binding>
    <Binding ID='ReadText' ReturnType='Text'/>
  </Bindings>
  <Variables><Variable ID='Clicks' Type='Integer32'/></Variables>
  <Initialization>
    <Variables/>
    <Code><SetVariable Description='' Scope='Main' Variable='Clicks'><Constant Type='Integer32' Value='0'/></SetVariable></Code>
  </Initialization>
  <Functions>
    <Function ID='Click' ReturnType='Nothing' Public='True'>
      <Parameters/>
      <Variables><Variable ID='Input' Type='Text'/></Variables>
      <Code>
        <SetVariable Description='' Scope='' Variable='Input'><CallFunction Scope='View' Function='ReadText'/></SetVariable>
        <CallFunction Description='' Scope='View' Function='ShowText'><CallFunction Scope='Text Functions' Function='ConvertToUpperCase'><GetVariable Scope='' Variable='Input'/></CallFunction></CallFunction>
        <Loop Description=''>
          <Condition><True/></Condition>
          <Code>
            <If Description=''>
              <Condition><Equal><LeftExpression><GetVariable Scope='Main' Variable='Clicks'/></LeftExpression><RightExpression><Constant Type='Integer32' Value='3'/></RightExpression></Equal></Condition>
              <TruePath><Break Description=''/></TruePath>
              <FalsePath><SetVariable Description='' Scope='Main' Variable='Clicks'><Sum><LeftExpression><GetVariable Scope='Main' Variable='Clicks'/></LeftExpression><RightExpression><Constant Type='Integer32' Value='1'/></RightExpression></Sum></SetVariable><Continue Description=''/></FalsePath>
            </If>
          </Code>
        </Loop>
      </Code>
    </Function>
  </Functions>
</Behavior>";

        /// <summary>
        /// Native functions carry only a signature, no body, so they become interface methods;
        /// Integer64, TextArray and Real32 check the type mapping of parameters and return values.
        /// </summary>
        const string NativeXml = @"<Native>
  <Function ID='Vibrate' ReturnType='Nothing'><Parameter ID='Milliseconds' Type='Integer64'/><Parameter ID='Pattern' Type='TextArray'/></Function>
  <Function ID='GetBattery' ReturnType='Real32'/>
</Native>";

        /// <summary>
        /// As the expected output shows, scope "Lib" (Library) is written as a "Lib." prefix and
        /// scope "Main" (Behavior) as "this.".
        /// </summary>
        static readonly Dictionary<string, ElementType> Types = new Dictionary<string, ElementType> { { "Lib", ElementType.Library }, { "Main", ElementType.Behavior }, { "Device", ElementType.UserType } };
        static readonly Dictionary<string, VariableInfo> Infos = new Dictionary<string, VariableInfo>();

        /// <summary>Runs a translator into a new temp folder and returns its output files joined, with "\n" line ends.</summary>
        static string Generate(Action<string> Translate, params string[] OutputFiles)
        {
            // A new unique folder for each call keeps tests from reading each other's output, and
            // the trailing separator lets output file names be appended directly.
            string Folder = Directory.CreateTempSubdirectory("NorsaVia").FullName + Path.DirectorySeparatorChar;
            Translate(Folder);
            // Files are joined in the order given; with no names the result is the empty string,
            // which suits tests that only expect the translator to throw.
            return string.Concat(OutputFiles.Select(O => File.ReadAllText(Folder + O))).Replace("\r", "");
        }

        /// <summary>
        /// Depth sets the indentation of the emitted lines: at 2 a Java line starts with two tabs,
        /// and a C# line with eight spaces.
        /// </summary>
        static string Statement(string Language, byte Depth, string Xml)
        {
            StringWriter W = new StringWriter();
            // Every language name other than "Java" goes to the C# translator.
            if (Language == "Java") Translators.Java.Instruction.Translate(Types, Infos, "Lib", "F", Depth, W, XElement.Parse(Xml));
            else Translators.CSharp.Instruction.Translate(Types, Infos, "Lib", "F", Depth, W, XElement.Parse(Xml));
            return W.ToString().Replace("\r", "");
        }

        /// <summary>
        /// C# output: a static class in the given namespace, the constant written as const,
        /// initialization as a static constructor, Real64 constants suffixed with D, Power mapped
        /// to Math.Pow and GetLength to the Length property.
        /// </summary>
        [Fact]
        public void CSharpLibraryIsAStaticClass()
        {
            string S = Generate(F => Translators.CSharp.Library.Translate(Types, Infos, "App", "Lib", XElement.Parse(LibraryXml), F), "Lib.cs");
            // Only slices are checked; the brace lines between the if and its return are outside
            // both slices.
            Assert.Contains("namespace App\n{\n    public static class Lib\n    {\n        public static Int32 Count;\n        private static String Name;\n        public const Int16 Limit = 300;\n\n"
                + "        static Lib()\n        {\n            Int32 Start;\n\n            Start = 1;\n            // Set up.\n            // Then count.\n            Lib.Count = Start;\n        }\n\n"
                + "        public static Double Grow(Double Base, String Word)\n        {\n            Double Result;\n\n            Result = Math.Pow(Base, 2D);\n            if (Word.Length > Lib.Limit)\n", S);
            // The Multiply nested inside the Sum stays in its own parentheses, giving "Result +
            // (Base * 1.5D)".
            Assert.Contains("                return Result + (Base * 1.5D);\n            }\n            Lib.Log(Lib.Name);\n            return Result;\n        }\n        private static void Log(String Message)\n", S);
        }

        /// <summary>
        /// Java output: the package line and import come first, and the class is final.
        /// Initialization becomes a static block, Integer16 maps to short and the constant to
        /// static final.
        /// </summary>
        [Fact]
        public void JavaLibraryIsAFinalClassWithAStaticInitializer()
        {
            string S = Generate(F => Translators.Java.Library.Translate(Types, Infos, "app", "Lib", XElement.Parse(LibraryXml), F), "Lib.java");
            Assert.StartsWith("package app;\n\nimport java.lang.*;\n", S);
            Assert.Contains("public final class Lib\n{\n\tpublic static int Count;\n\tprivate static String Name;\n\tpublic static final short Limit = 300;\n\n"
                + "\tstatic\n\t{\n\t\tint Start;\n\n\t\tStart = 1;\n\t\t// Set up.\n\t\t// Then count.\n\t\tLib.Count = Start;\n\t}\n\n"
                + "\tpublic static double Grow(double Base, String Word)\n\t{\n\t\tdouble Result;\n\n\t\tResult = Math.pow(Base, 2D);\n\t\tif (Word.length() > Lib.Limit)\n", S);
            // A Return with no child in a Nothing function is emitted as a bare "return;", and
            // with no namespace the file ends at the class's closing brace.
            Assert.Contains("\t\t\treturn Result + (Base * 1.5D);\n\t\t}\n\t\tLib.Log(Lib.Name);\n\t\treturn Result;\n\t}\n\tprivate static void Log(String Message)\n\t{\n\t\treturn;\n\t}\n}\n", S);
        }

        /// <summary>
        /// A behavior produces two files, IMain.cs for the bindings and Main.cs for the class,
        /// checked here joined in that order.
        /// </summary>
        [Fact]
        public void CSharpBehaviorCallsTheViewAndItsOwnMembers()
        {
            string S = Generate(F => Translators.CSharp.Behavior.Translate(Types, Infos, "App", "Main", XElement.Parse(BehaviorXml), F), "IMain.cs", "Main.cs");
            Assert.Contains("    public interface IMain\n    {\n        void ShowText(String Value);\n        String ReadText();\n    }\n", S);
            // The constructor stores View first and only then runs the initialization code, after
            // a blank line.
            Assert.Contains("            this.View = View;\n\n            this.Clicks = 0;\n        }\n", S);
            Assert.Contains("            Input = this.View.ReadText();\n            this.View.ShowText(Input.ToUpper());\n            while (true)\n            {\n"
                + "                if (this.Clicks == 3)\n", S);
            // Nothing follows Click: the loop, method, class and namespace braces close the file.
            Assert.EndsWith("            }\n        }\n    }\n}\n", S);
        }

        [Fact]
        public void JavaBehaviorCallsTheViewAndItsOwnMembers()
        {
            // Same input as the C# behavior test; here the calls map to toUpperCase and tab
            // indentation.
            string S = Generate(F => Translators.Java.Behavior.Translate(Types, Infos, "app", "Main", XElement.Parse(BehaviorXml), F), "IMain.java", "Main.java");
            Assert.Contains("public interface IMain\n{\n\tvoid ShowText(String Value);\n\tString ReadText();\n}\n", S);
            Assert.Contains("\t\tthis.View = View;\n\n\t\tthis.Clicks = 0;\n\t}\n", S);
            Assert.Contains("\t\tInput = this.View.ReadText();\n\t\tthis.View.ShowText(Input.toUpperCase());\n\t\twhile (true)\n\t\t{\n"
                + "\t\t\tif (this.Clicks == 3)\n", S);
            // Java has no namespace block, so only three closing braces end the file.
            Assert.EndsWith("\t\t}\n\t}\n}\n", S);
        }

        [Fact]
        public void CSharpNativeIsAnInterface()
        {
            // Int64, String[] and Single are the C# names for Integer64, TextArray and Real32.
            string S = Generate(F => Translators.CSharp.Native.Translate(Types, Infos, "App", "Device", XElement.Parse(NativeXml), F), "IDevice.cs");
            Assert.Contains("namespace App\n{\n    public interface IDevice\n    {\n        void Vibrate(Int64 Milliseconds, String[] Pattern);\n        Single GetBattery();\n    }\n}\n", S);
        }

        [Fact]
        public void JavaNativeIsAnInterface()
        {
            // The Java mapping is long, String[] and float, and the file starts with the package
            // line.
            string S = Generate(F => Translators.Java.Native.Translate(Types, Infos, "app", "Device", XElement.Parse(NativeXml), F), "IDevice.java");
            Assert.StartsWith("package app;\n", S);
            Assert.EndsWith("public interface IDevice\n{\n\tvoid Vibrate(long Milliseconds, String[] Pattern);\n\tfloat GetBattery();\n}\n", S);
        }

        /// <summary>
        /// Each pair is expected to be out of range for its type: 200 for Integer8, and 40000 for
        /// Integer16, above Java's short maximum of 32767. The 300 in LibraryXml fits Integer16 and
        /// translates without error.
        /// </summary>
        [Theory]
        [InlineData("CSharp", "Integer8", "200")]
        [InlineData("Java", "Integer16", "40000")]
        public void ConstantOutOfItsTypeRangeThrows(string Language, string Type, string Value)
        {
            // Minimal library: the constant is its only content, with empty initialization and no
            // functions.
            XElement L = XElement.Parse("<Library><Variables><Constant ID='K' Type='" + Type + "' Public='True' Value='" + Value + "'/></Variables><Initialization><Variables/><Code/></Initialization><Functions/></Library>");
            Action<string> Translate = Language == "Java" ? F => Translators.Java.Library.Translate(Types, Infos, "app", "Lib", L, F) : F => Translators.CSharp.Library.Translate(Types, Infos, "App", "Lib", L, F);
            // No output files are named, because the translator is expected to throw before
            // anything is read.
            Assert.Throws<OverflowException>(() => Generate(Translate));
        }

        [Theory]
        [InlineData("CSharp")]
        [InlineData("Java")]
        public void UnknownInstructionThrows(string Language)
        {
            // Goto is not an instruction the translators know, so both reject it with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Statement(Language, 0, "<Goto Description=''/>"));
        }

        /// <summary>
        /// For a Text Functions call, child 0 is the object the method is called on and the
        /// remaining children become its arguments.
        /// </summary>
        [Theory]
        [InlineData("CSharp", "\t\tLib.Name.Replace(\"a\", \"b\");\n")]
        [InlineData("Java", "\t\tLib.Name.replace(\"a\", \"b\");\n")]
        public void KnownTypeCallTakesChildZeroAsTheObject(string Language, string Expected)
        {
            string S = Statement(Language, 2, "<CallFunction Description='' Scope='Text Functions' Function='Replace'><GetVariable Scope='Lib' Variable='Name'/><Constant Type='Text' Value='a'/><Constant Type='Text' Value='b'/></CallFunction>");
            // The C# expectation is the Java one with each tab replaced by four spaces.
            Assert.Equal(Language == "Java" ? Expected : Expected.Replace("\t", "    "), S);
        }

        /// <summary>
        /// Expected constants: the quote, the backslash and the newline in the value each come out
        /// escaped. A single-quote Character becomes '\'', and the empty scope leaves the bare name
        /// C.
        /// </summary>
        [Theory]
        [InlineData("CSharp", "public const String Q = \"say \\\"hi\\\"\\\\\\n\";", "C = '\\'';")]
        [InlineData("Java", "public static final String Q = \"say \\\"hi\\\"\\\\\\n\";", "C = '\\'';")]
        public void TextAndCharacterLiteralsAreEscaped(string Language, string Constant, string Character)
        {
            // &#10; is the XML character reference for a newline, so the parsed value ends in a
            // backslash followed by a newline.
            XElement L = XElement.Parse("<Library><Variables><Constant ID='Q' Type='Text' Public='True' Value='say \"hi\"\\&#10;'/></Variables><Initialization><Variables/><Code/></Initialization><Functions/></Library>");
            Action<string> Translate = Language == "Java" ? F => Translators.Java.Library.Translate(Types, Infos, "app", "Lib", L, F) : F => Translators.CSharp.Library.Translate(Types, Infos, "App", "Lib", L, F);
            Assert.Contains(Constant, Generate(Translate, Language == "Java" ? "Lib.java" : "Lib.cs"));
            Assert.Equal(Character + "\n", Statement(Language, 0, "<SetVariable Description='' Scope='' Variable='C'><Constant Type='Character' Value=\"'\"/></SetVariable>"));
        }

        /// <summary>
        /// Right-nested operands keep their parentheses even when the operator repeats. A cast to
        /// Integer32 is written (Int32)(...) in C# and ((Integer)(...)).intValue() in Java, and a
        /// GetLength on a Sum wraps the Sum before .Length or .length().
        /// </summary>
        [Theory]
        [InlineData("CSharp", "X = A - (B - (C / (D / (E % (F % ((Int32)(G + H)))))));\nif ((true && false) == (A != B))\n{\n}\nX = (A + B).Length;\n")]
        [InlineData("Java", "X = A - (B - (C / (D / (E % (F % (((Integer)(G + H)).intValue()))))));\nif ((true && false) == (A != B))\n{\n}\nX = (A + B).length();\n")]
        public void NestedOperandsKeepTheirGrouping(string Language, string Expected)
        {
            // Innermost operand: the cast of G + H.
            string Value = "<Cast Type='Integer32'><Sum><LeftExpression>" + Variable("G") + "</LeftExpression><RightExpression>" + Variable("H") + "</RightExpression></Sum></Cast>";
            // Each pass wraps the current Value as the right operand under a new left variable, so
            // the last pair becomes the outermost: F % cast first, then E % (...), and finally A -
            // (...).
            foreach (string[] Operation in new[] { new[] { "Remainder", "F" }, new[] { "Remainder", "E" }, new[] { "Divide", "D" }, new[] { "Divide", "C" }, new[] { "Subtract", "B" }, new[] { "Subtract", "A" } })
                Value = "<" + Operation[0] + "><LeftExpression>" + Variable(Operation[1]) + "</LeftExpression><RightExpression>" + Value + "</RightExpression></" + Operation[0] + ">";
            // Equal with an And on one side and a Different on the other checks that both compound
            // operands get their own parentheses.
            string Condition = "<Equal><LeftExpression><And><LeftCondition><True/></LeftCondition><RightCondition><False/></RightCondition></And></LeftExpression>"
                + "<RightExpression><Different><LeftExpression>" + Variable("A") + "</LeftExpression><RightExpression>" + Variable("B") + "</RightExpression></Different></RightExpression></Equal>";
            // Three separate statements at depth 0 are joined, so the expected text has no
            // indentation.
            string S = Statement(Language, 0, "<SetVariable Description='' Scope='' Variable='X'>" + Value + "</SetVariable>")
                + Statement(Language, 0, "<If Description=''><Condition>" + Condition + "</Condition><TruePath/><FalsePath/></If>")
                + Statement(Language, 0, "<SetVariable Description='' Scope='' Variable='X'><CallFunction Scope='Text Functions' Function='GetLength'><Sum><LeftExpression>" + Variable("A")
                + "</LeftExpression><RightExpression>" + Variable("B") + "</RightExpression></Sum></CallFunction></SetVariable>");
            Assert.Equal(Expected, S);
        }

        /// <summary>
        /// Builds a GetVariable in the empty scope, which the translators emit as the bare name.
        /// </summary>
        static string Variable(string Name) => "<GetVariable Scope='' Variable='" + Name + "'/>";

        [Fact]
        public void JavaSplitTakesTheSeparatorLiterally()
        {
            // Pattern.quote makes "|" a literal separator instead of regex alternation, and the -1
            // limit keeps trailing empty strings in Java's String.split.
            Assert.Equal("Parts = Line.split(java.util.regex.Pattern.quote(\"|\"), -1);\n", Statement("Java", 0,
                "<SetVariable Description='' Scope='' Variable='Parts'><CallFunction Scope='Text Functions' Function='Split'>" + Variable("Line") + "<Constant Type='Text' Value='|'/></CallFunction></SetVariable>"));
        }

        [Fact]
        public void JavaTryWithoutCatchHasAnEmptyHandler()
        {
            // A TryCatch with no Catch child still produces a catch with an empty body, since Java
            // needs a catch or finally after try.
            Assert.Equal("try\n{\n}\ncatch (Exception Ex)\n{\n}\n", Statement("Java", 0, "<TryCatch Description=''><Try/></TryCatch>"));
        }

        [Fact]
        public void NestedBlocksAreIndentedAndAnEmptyFalsePathHasNoElse()
        {
            // FalsePath containing an If becomes an else block, while the inner If with an empty
            // FalsePath gets no else; the two-sentence Description comes out as two comment lines
            // above try.
            const string Xml = @"<TryCatch Description='Guard. Then retry.'>
  <Try><If Description=''><Condition><False/></Condition><TruePath><Break Description=''/></TruePath>
    <FalsePath><If Description=''><Condition><True/></Condition><TruePath><Continue Description=''/></TruePath><FalsePath/></If></FalsePath></If></Try>
  <Catch><Return Description=''/></Catch>
</TryCatch>";
            // At depth 1 each top-level line starts with one tab, and each nested block adds
            // another.
            string Java = "\t// Guard.\n\t// Then retry.\n\ttry\n\t{\n\t\tif (false)\n\t\t{\n\t\t\tbreak;\n\t\t}\n\t\telse\n\t\t{\n"
                + "\t\t\tif (true)\n\t\t\t{\n\t\t\t\tcontinue;\n\t\t\t}\n\t\t}\n\t}\n\tcatch (Exception Ex)\n\t{\n\t\treturn;\n\t}\n";
            Assert.Equal(Java, Statement("Java", 1, Xml));
            // C# indents by four spaces and wraps the catch line in pragmas for the unused Ex.
            Assert.Equal(Java.Replace("\t", "    ").Replace("    catch (Exception Ex)\n", "#pragma warning disable 168\n    catch (Exception Ex)\n#pragma warning restore 168\n"), Statement("CSharp", 1, Xml));
        }
    }
}
