/*
 * Checks the two textual views of function code, the NorsaVia wording and a C#/Java-like syntax,
 * against the XML the graphical editor stores. Show writes each top-level instruction with
 * ParseInstruction, and Read turns text back into XML with Unparse. Unparse returns null on an
 * error and leaves the place of the error in the static PositionOfError. The tests cover a round
 * trip of a sample holding every construct, how typed text is shown again, how missing branches
 * are shown and where errors are reported.
 */
using NorsaVia.Parsers;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace NorsaVia.Tests
{
    public class TextualTests
    {
        // Every instruction and expression kind, each constant type and each scope form.
        const string Sample = @"<Code>
  <SetVariable Description='Start. Say ""hi"" \ go' Scope='' Variable='count'><Constant Type='Integer32' Value='-5'/></SetVariable>
  <SetVariable Description='' Scope='Lib' Variable='total'>
    <Subtract>
      <LeftExpression><Sum><LeftExpression><GetVariable Scope='' Variable='a'/></LeftExpression><RightExpression><Constant Type='Integer64' Value='2'/></RightExpression></Sum></LeftExpression>
      <RightExpression><Multiply>
        <LeftExpression><Divide><LeftExpression><GetVariable Scope='Lib' Variable='b'/></LeftExpression><RightExpression><Remainder><LeftExpression><GetVariable Scope='' Variable='c'/></LeftExpression><RightExpression><Constant Type='Real32' Value='1.5'/></RightExpression></Remainder></RightExpression></Divide></LeftExpression>
        <RightExpression><Cast Type='Real64'><Constant Type='Real64' Value='-2.5'/></Cast></RightExpression>
      </Multiply></RightExpression>
    </Subtract>
  </SetVariable>
  <CallFunction Description='Line one&#13;&#10;Line two' Scope='View' Function='Save'><Constant Type='Text' Value='He said ""no"" \ ok'/><Constant Type='Character' Value=""'""/><Null/></CallFunction>
  <If Description=''>
    <Condition><Or>
      <LeftCondition><And>
        <LeftCondition><Or><LeftCondition><Less><LeftExpression><GetVariable Scope='' Variable='a'/></LeftExpression><RightExpression><Constant Type='Integer32' Value='1'/></RightExpression></Less></LeftCondition><RightCondition><LessOrEqual><LeftExpression><GetVariable Scope='' Variable='a'/></LeftExpression><RightExpression><Constant Type='Integer32' Value='2'/></RightExpression></LessOrEqual></RightCondition></Or></LeftCondition>
        <RightCondition><Or><LeftCondition><Greater><LeftExpression><GetVariable Scope='' Variable='b'/></LeftExpression><RightExpression><Constant Type='Integer32' Value='3'/></RightExpression></Greater></LeftCondition><RightCondition><GreaterOrEqual><LeftExpression><GetVariable Scope='' Variable='b'/></LeftExpression><RightExpression><Constant Type='Integer32' Value='4'/></RightExpression></GreaterOrEqual></RightCondition></Or></RightCondition>
      </And></LeftCondition>
      <RightCondition><And><LeftCondition><Equal><LeftExpression><GetVariable Scope='Lib' Variable='flag'/></LeftExpression><RightExpression><True/></RightExpression></Equal></LeftCondition><RightCondition><Different><LeftExpression><GetVariable Scope='Lib' Variable='name'/></LeftExpression><RightExpression><Null/></RightExpression></Different></RightCondition></And></RightCondition>
    </Or></Condition>
    <TruePath>
      <Loop Description='Each one'>
        <Condition><Equal><LeftExpression><Equal><LeftExpression><GetVariable Scope='' Variable='a'/></LeftExpression><RightExpression><GetVariable Scope='' Variable='b'/></RightExpression></Equal></LeftExpression><RightExpression><False/></RightExpression></Equal></Condition>
        <Code>
          <Continue Description=''/>
          <If Description=''><Condition><True/></Condition><TruePath><Break Description='Done'/></TruePath><FalsePath/></If>
          <SetVariable Description='' Scope='' Variable='s'><CallFunction Scope='Text Functions' Function='Trim'><GetVariable Scope='' Variable='s'/></CallFunction></SetVariable>
        </Code>
      </Loop>
    </TruePath>
    <FalsePath>
      <TryCatch Description=''><Try><CallFunction Description='' Scope='Lib2' Function='Clear'/></Try><Catch><Return Description=''/></Catch></TryCatch>
    </FalsePath>
  </If>
  <Return Description=''><CallFunction Scope='Math Functions' Function='Power'><Cast Type='Integer32'><GetVariable Scope='' Variable='x'/></Cast><Constant Type='Real32' Value='1.5'/></CallFunction></Return>
</Code>";

        /// <summary>
        /// Joins the top-level instructions with a blank line, as FunctionCode does.
        /// </summary>
        static string Show(XElement Code, bool CSharp)
        {
            StringBuilder Builder = new StringBuilder();
            foreach (XElement Instruction in Code.Elements())
            {
                // The blank line goes only between instructions, never before the first or after
                // the last, and uses \r\n as the expected strings do.
                if (Builder.Length > 0)
                    Builder.Append("\r\n\r\n");
                if (CSharp)
                    TextualCSharpJava.ParseInstruction(Builder, 0, Instruction);
                else
                    TextualNorsaVia.ParseInstruction(Builder, 0, Instruction);
            }
            return Builder.ToString();
        }

        static XElement Read(string Text, bool CSharp)
        {
            return CSharp ? TextualCSharpJava.Unparse(Text) : TextualNorsaVia.Unparse(Text);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FunctionCodeSurvivesTextAndBack(bool CSharp)
        {
            XElement Code = XElement.Parse(Sample);
            XElement Back = Read(Show(Code, CSharp), CSharp);
            // DeepEquals compares element names, attributes and their order, so every detail of
            // the sample must come back. That includes quotes and backslashes in descriptions and
            // texts, a two-line description, an apostrophe as a Character, Null as an argument, a
            // Description present on instruction calls but absent on expression calls, and an
            // empty FalsePath. On failure the message shows what was read, or nothing if Read gave
            // null.
            Assert.True(XNode.DeepEquals(Code, Back), Back?.ToString());
        }

        /// <summary>
        /// Typed text is read and shown again in the standard form. In the NorsaVia wording a whole
        /// nesting can be typed on one line and comes out with four spaces per level; C# gets
        /// braces around single statements and // b for //b. Brackets are dropped where precedence
        /// makes them redundant, as in (a - b) - c, and kept where needed, as in c * (d * e) or
        /// (Real32)(-2). Integer32 constants lose their type word, C# suffixes are shown in
        /// capitals, and an empty With ( ) is dropped.
        /// </summary>
        [Theory]
        // Nesting and indentation
        [InlineData(false, "Loop While True If False Exit Loop Else Next Step Loop End If End Loop",
            "Loop While True\r\n    If False\r\n        Exit Loop\r\n    Else\r\n        Next Step Loop\r\n    End If\r\nEnd Loop")]
        [InlineData(false, "Try Catch End Try\nExit Function", "Try\r\nCatch\r\nEnd Try\r\n\r\nExit Function")]
        [InlineData(true, "while (true) { if (false) break; else { continue; } }",
            "while (true)\r\n{\r\n    if (false)\r\n    {\r\n        break;\r\n    }\r\n    else\r\n    {\r\n        continue;\r\n    }\r\n}")]
        [InlineData(true, "// a\n//b\ntry {} catch {}", "// a\r\n// b\r\ntry\r\n{\r\n}\r\ncatch\r\n{\r\n}")]
        // Operator precedence and brackets
        [InlineData(true, "x = (a - b) - c * (d * e);", "x = a - b - c * (d * e);")]
        [InlineData(true, "x = a - (b - c) / (Real64)(y + 1);", "x = a - (b - c) / (Real64)(y + 1);")]
        [InlineData(true, "if ((a < b || true) && (c == d) == (e < f) || false) return;", "if ((a < b || true) && (c == d) == (e < f) || false)\r\n{\r\n    return;\r\n}")]
        [InlineData(true, "x = ((Integer32)y) + (Real32)(-2) - -1;", "x = (Integer32)y + (Real32)(-2) - -1;")]
        // Literals of each constant type
        [InlineData(false, "Exit Function With Value Sum ( Integer32 -5, Integer64 5 )", "Exit Function With Value Sum ( -5, Integer64 5 )")]
        [InlineData(false, "Description \"a\\\\\" Set Variable x ( Local ) To Less Or Equal ( Real32 1.5, Real64 -2 )", "Description \"a\\\\\"\r\nSet Variable x ( Local ) To Less Or Equal ( Real32 1.5, Real64 -2 )")]
        [InlineData(false, "Exit Function With Value Equal ( \"a\\\"b\", '\\'' )", "Exit Function With Value Equal ( \"a\\\"b\", '\\'' )")]
        [InlineData(true, "f(-5, 5l, 1.5f, -2D, .5, 1e-3D, \"a\\\"\\\\\", '\\'', null, true, false);", "f(-5, 5L, 1.5F, -2D, .5, 1e-3D, \"a\\\"\\\\\", '\\'', null, true, false);")]
        // Scope forms
        [InlineData(false, "Call Function f ( View ) With ( Get Variable g Lib, Call Function Power { Math Functions } With ( ) )", "Call Function f ( View ) With ( Get Variable g Lib, Call Function Power { Math Functions } )")]
        [InlineData(true, "Lib.x = View.f(Math Functions.Power(a, 2), Text Functions.Trim(Lib.s));", "Lib.x = View.f(Math Functions.Power(a, 2), Text Functions.Trim(Lib.s));")]
        public void TypedTextIsReadAndShownAgain(bool CSharp, string Typed, string Shown)
        {
            Assert.Equal(Shown, Show(Read(Typed, CSharp), CSharp));
        }

        /// <summary>
        /// An If without a FalsePath shows no else part, while a TryCatch without a Catch still
        /// shows an empty catch.
        /// </summary>
        [Theory]
        [InlineData(false, "If True\r\nEnd If\r\n\r\nTry\r\nCatch\r\nEnd Try")]
        [InlineData(true, "if (true)\r\n{\r\n}\r\n\r\ntry\r\n{\r\n}\r\ncatch\r\n{\r\n}")]
        public void IfWithoutFalsePathAndTryWithoutCatchAreShown(bool CSharp, string Shown)
        {
            Assert.Equal(Shown, Show(XElement.Parse("<Code><If Description=''><Condition><True/></Condition><TruePath/></If><TryCatch Description=''><Try/></TryCatch></Code>"), CSharp));
        }

        /// <summary>
        /// PositionOfError is a zero-based character index. For example, 15 points at the ( of (
        /// Global ), 33 at the ) where Sum's second operand is missing, and 22 at the quote of an
        /// unclosed text. 9 and 4 point at a variable where a condition is needed, 10 at the second
        /// &lt; of a chained comparison, and 14 and 31 at the end of the text after a trailing
        /// comment or a missing End If.
        /// </summary>
        [Theory]
        [InlineData(false, "Set Variable x ( Global ) To 1", 15)]
        [InlineData(false, "Exit Loop\r\nIf True\r\n  Exit Loop", 31)]
        [InlineData(false, "Exit Function With Value Sum ( 1 )", 33)]
        [InlineData(false, "Set Variable x Lib To \"abc", 22)]
        // A value where a condition is required
        [InlineData(false, "If And ( Get Variable Flag ( Local ), True ) End If", 9)]
        [InlineData(true, "if (Flag && true) { }", 4)]
        [InlineData(true, "x = (a + b;", 10)]
        [InlineData(true, "if (a < b < c) x = 1;", 10)]
        [InlineData(true, "x y = 1;", 4)]
        [InlineData(true, "x = 1;\n// note", 14)]
        [InlineData(true, "x = 1 # 2;", 6)]
        public void ErrorGivesNullAndItsPosition(bool CSharp, string Text, int Position)
        {
            Assert.Null(Read(Text, CSharp));
            // PositionOfError is static, so it is read straight after the Unparse that failed.
            Assert.Equal(Position, CSharp ? TextualCSharpJava.PositionOfError : TextualNorsaVia.PositionOfError);
        }
    }
}
