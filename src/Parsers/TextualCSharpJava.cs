/*
 * Converts between the XML instruction tree and its C#/Java-like text in both directions. The
 * Parse half walks an instruction element recursively. It writes a Description as comment lines,
 * puts braces on their own lines, and brackets an expression only when its precedence is below the
 * level its parent asks for. The Unparse half is a recursive-descent reader over one shared token
 * stream, Source, which each Unparse call replaces. Instructions read blocks, blocks read
 * instructions, and expressions drop one precedence level per call down to operands. A
 * FormatException raised anywhere in the read ends it with null and an error position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NorsaVia.Parsers
    {
    /// <summary>
    /// The code view in the form of the generated code: "count = count + 1;", "Lib.Save(x);",
    /// "Math Functions.Power(2, 3)", "(Integer32)x", "if (…) { … } else { … }", "while (…) { … }",
    /// "try { … } catch { … }", "return …;", "break;", "continue;". A Description is written as
    /// "//" lines before its instruction. Operators take as few brackets as their precedence
    /// needs; the scope of a variable or function is written before a dot, and "" means none.
    /// </summary>
    public static class TextualCSharpJava
        {
        /// <summary>
        /// The index in the text of the error that made the last Unparse return null.
        /// </summary>
        public static int PositionOfError { get; private set; }

        /// <summary>
        /// Set at the start of every Unparse and read by every Unparse helper, so the readers only
        /// work inside an Unparse call, and only one such call at a time.
        /// </summary>
        static TextualNorsaVia.Tokens Source;

        /// <summary>
        /// Operators by rising precedence: Or 1, And 2, comparisons 3 (not chained), + and - 4, *,
        /// / and % 5. A Cast or a negative number is 6 and anything else 7.
        /// </summary>
        static readonly string[] Operators = { "Or", "And", "Equal", "Different", "Less", "LessOrEqual", "Greater", "GreaterOrEqual", "Sum", "Subtract", "Multiply", "Divide", "Remainder" };
        /// <summary>
        /// Signs, Operators and Levels are parallel arrays: index i gives an element name, its
        /// written sign and its precedence, e.g. index 9 is Subtract, "-", level 4.
        /// </summary>
        static readonly string[] Signs = { "||", "&&", "==", "!=", "<", "<=", ">", ">=", "+", "-", "*", "/", "%" };
        static readonly int[] Levels = { 1, 2, 3, 3, 3, 3, 3, 3, 4, 4, 5, 5, 5 };

        /// <summary>
        /// Parallel to Suffixes: a constant of NumericTypes[i] is written with Suffixes[i], and
        /// when reading, the suffix index picks the type back; index 0 pairs Integer32 with no
        /// suffix.
        /// </summary>
        static readonly string[] NumericTypes = { "Integer32", "Integer64", "Real32", "Real64" };
        static readonly string[] Suffixes = { "", "L", "F", "D" };

        #region Parse
        /// <summary>
        /// Appends one instruction, starting with its indentation and ending with no line break.
        /// </summary>
        public static void ParseInstruction(StringBuilder Builder, int Indent, XElement Instruction)
            {
            // Four spaces per indent level; the description lines and the instruction itself share
            // this pad.
            string Pad = new string(' ', Indent * 4);
            // Every instruction needs a Description attribute, empty when there is none; each
            // "\r\n"-separated line of a non-empty one becomes its own "//" line.
            string Description = Instruction.Attribute("Description").Value;
            if (Description != "")
                foreach (string Line in Description.Split("\r\n"))
                    Builder.Append(Pad + "// " + Line + "\r\n");
            // Only the pad goes before the instruction; blocks add their own leading line breaks,
            // so nothing written here ends with one.
            Builder.Append(Pad);
            switch (Instruction.Name.LocalName)
                {
                case "SetVariable":
                    Builder.Append(Target(Instruction, "Variable") + " = " + ParseExpression(Instruction.Elements().First(), 0) + ";");
                    break;
                case "CallFunction":
                    // A call statement reuses the expression form, and level 0 keeps the outermost
                    // expression unbracketed.
                    Builder.Append(ParseExpression(Instruction, 0) + ";");
                    break;
                case "Return":
                    Builder.Append(Instruction.HasElements ? "return " + ParseExpression(Instruction.Elements().First(), 0) + ";" : "return;");
                    break;
                case "Continue":
                    Builder.Append("continue;");
                    break;
                case "Break":
                    Builder.Append("break;");
                    break;
                case "If":
                    Builder.Append("if (" + ParseExpression(Instruction.Element("Condition").Elements().First(), 0) + ")");
                    ParseBlock(Builder, Indent, Instruction.Element("TruePath"));
                    // Only a FalsePath with at least one child writes else, so an If read back
                    // from text with no else, which gets an empty FalsePath, gives the same text
                    // again.
                    if (Instruction.Elements("FalsePath").Elements().Any())
                        {
                        // else goes on its own line at the if's pad, matching the brace layout of
                        // ParseBlock.
                        Builder.Append("\r\n" + Pad + "else");
                        ParseBlock(Builder, Indent, Instruction.Element("FalsePath"));
                        }
                    break;
                case "Loop":
                    Builder.Append("while (" + ParseExpression(Instruction.Element("Condition").Elements().First(), 0) + ")");
                    ParseBlock(Builder, Indent, Instruction.Element("Code"));
                    break;
                case "TryCatch":
                    Builder.Append("try");
                    ParseBlock(Builder, Indent, Instruction.Element("Try"));
                    Builder.Append("\r\n" + Pad + "catch");
                    // An absent Catch element is written as an empty catch block, because the
                    // reader always requires catch after try.
                    ParseBlock(Builder, Indent, Instruction.Element("Catch") ?? new XElement("Catch"));
                    break;
                default:
                    // Unknown element names throw; by then the description lines and pad are
                    // already in Builder.
                    throw new ArgumentOutOfRangeException("'" + Instruction.Name.LocalName + "' is not a recognized instruction.");
                }
            }

        /// <summary>
        /// Puts the braces on their own lines at the parent's indent and each child one level
        /// deeper, each child after a line break; at Indent 1 an empty block adds "\r\n    {\r\n
        /// }".
        /// </summary>
        static void ParseBlock(StringBuilder Builder, int Indent, XElement Block)
            {
            string Pad = "\r\n" + new string(' ', Indent * 4);
            Builder.Append(Pad + "{");
            foreach (XElement Instruction in Block.Elements())
                {
                Builder.Append("\r\n");
                ParseInstruction(Builder, Indent + 1, Instruction);
                }
            Builder.Append(Pad + "}");
            }

        /// <summary>
        /// "Scope.Name", or the bare name for the local scope "".
        /// </summary>
        static string Target(XElement Element, string Name)
            {
            // A Scope of "" gives the bare name, so "count" stays "count" and scope "Lib" gives
            // "Lib.Save".
            string Scope = Element.Attribute("Scope").Value;
            return (Scope == "" ? "" : Scope + ".") + Element.Attribute(Name).Value;
            }

        /// <summary>
        /// Writes Expression, in brackets when its precedence is below Level.
        /// </summary>
        static string ParseExpression(XElement Expression, int Level)
            {
            string Text;
            // Own is this expression's precedence: 7 for literals, variables and calls, which
            // never need brackets.
            int Own = 7;
            int Operator = Array.IndexOf(Operators, Expression.Name.LocalName);
            if (Operator >= 0)
                {
                // Operators group from the left, so a right operand of the same precedence keeps
                // its brackets; a comparison takes no comparison as either operand.
                Own = Levels[Operator];
                // For Subtract(a, Sum(b, c)) the right side is asked for level 5 and Sum is 4,
                // giving "a - (b + c)"; a Sum on the left is asked for level 4, giving "a + b -
                // c". Each operand sits inside a wrapper child such as LeftExpression, hence the
                // two Elements().First() steps.
                Text = ParseExpression(Expression.Elements().First().Elements().First(), Own == 3 ? 4 : Own) + " " + Signs[Operator] + " " + ParseExpression(Expression.Elements().Last().Elements().First(), Own + 1);
                }
            else
                switch (Expression.Name.LocalName)
                    {
                    case "Null":
                    case "True":
                    case "False":
                        // Null, True and False are written as their element names in lower case.
                        Text = Expression.Name.LocalName.ToLowerInvariant();
                        break;
                    case "GetVariable":
                        Text = Target(Expression, "Variable");
                        break;
                    case "CallFunction":
                        // Each argument is asked for level 0, since commas already separate them.
                        Text = Target(Expression, "Function") + "(" + string.Join(", ", Expression.Elements().Select(E => ParseExpression(E, 0))) + ")";
                        break;
                    case "Cast":
                        Own = 6;
                        // The operand is asked for level 7, so an operator, cast or negative
                        // number under a cast is bracketed, e.g. "(Integer32)(a + b)" or
                        // "(Integer32)(-1)"; the reader takes "(Word)" as a cast only when a word,
                        // number, quoted literal or "(" follows.
                        Text = "(" + Expression.Attribute("Type").Value + ")" + ParseExpression(Expression.Elements().First(), 7);
                        break;
                    case "Constant":
                        {
                        string Type = Expression.Attribute("Type").Value, Value = Expression.Attribute("Value").Value;
                        if (Type == "Text")
                            Text = TextualNorsaVia.Quote(Value, '"');
                        else if (Type == "Character")
                            Text = TextualNorsaVia.Quote(Value, '\'');
                        else
                            {
                            // The suffix of the type is appended, e.g. Real32 "2.5" gives "2.5F";
                            // a Type outside the four numeric ones makes the index -1, and the
                            // lookup throws.
                            Text = Value + Suffixes[Array.IndexOf(NumericTypes, Type)];
                            // A negative literal gets precedence 6, so it is bracketed under a
                            // cast but stays bare after a minus: "a - -1".
                            if (Value.StartsWith("-"))
                                Own = 6;
                            }
                        break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException("'" + Expression.Name.LocalName + "' is not a recognized expression.");
                    }
            // Brackets appear only when strictly below Level, so an equal precedence on the left
            // stays bare.
            return Own < Level ? "(" + Text + ")" : Text;
            }
        #endregion

        #region Unparse
        /// <summary>
        /// Reads the whole text into a Code element, or returns null and sets PositionOfError at
        /// the first token that does not fit.
        /// </summary>
        public static XElement Unparse(string Text)
            {
            // PositionOfError is only written on failure and keeps its earlier value after a
            // successful read.
            Source = new TextualNorsaVia.Tokens(Text);
            try
                {
                XElement Code = new XElement("Code");
                // Reads instructions until a token of kind 'e'; a text with no instructions gives
                // an empty Code element.
                while (Source.Peek().Kind != 'e')
                    Code.Add(UnparseInstruction());
                return Code;
                }
            catch (FormatException)
                {
                PositionOfError = Source.ErrorPosition;
                return null;
                }
            }

        static XElement UnparseInstruction()
            {
            List<string> Lines = new List<string>();
            // Consecutive tokens of kind '/' before an instruction are joined with "\r\n" into its
            // Description, which ParseInstruction splits back into lines.
            while (Source.Peek().Kind == '/')
                Lines.Add(Source.Next().Text);
            XAttribute Description = new XAttribute("Description", string.Join("\r\n", Lines));
            TextualNorsaVia.Token T = Source.Next();
            // An instruction must begin with a word token; anything else fails at that token.
            if (T.Kind != 'w')
                throw Source.Error(T.Position);
            XElement Instruction;
            switch (T.Text)
                {
                case "if":
                    // The If starts with an empty FalsePath, so the element always has one; it is
                    // replaced only when else follows.
                    Instruction = new XElement("If", Description, new XElement("Condition", UnparseCondition()), UnparseBlock("TruePath"), new XElement("FalsePath"));
                    if (Source.Take("else"))
                        Instruction.Element("FalsePath").ReplaceWith(UnparseBlock("FalsePath"));
                    return Instruction;
                case "while":
                    // if, while and try end with a block and return here, before the semicolon
                    // check below.
                    return new XElement("Loop", Description, new XElement("Condition", UnparseCondition()), UnparseBlock("Code"));
                case "try":
                    Instruction = new XElement("TryCatch", Description, UnparseBlock("Try"));
                    // catch is required after the try block.
                    Source.Expect("catch");
                    Instruction.Add(UnparseBlock("Catch"));
                    return Instruction;
                case "return":
                    Instruction = new XElement("Return", Description);
                    // A return followed directly by ";" gives a Return with no child, which is
                    // written back as "return;".
                    if (!Source.Is(";"))
                        Instruction.Add(UnparseExpression(1));
                    break;
                case "break":
                    Instruction = new XElement("Break", Description);
                    break;
                case "continue":
                    Instruction = new XElement("Continue", Description);
                    break;
                default:
                    {
                    // Any other word starts a target: "x = …" becomes SetVariable, and anything
                    // else is read as a call whose arguments Source.Arguments adds to the element.
                    string[] Target = UnparseTarget(T.Text);
                    if (Source.Take("="))
                        Instruction = new XElement("SetVariable", Description, new XAttribute("Scope", Target[0]), new XAttribute("Variable", Target[1]), UnparseExpression(1));
                    else
                        {
                        Instruction = new XElement("CallFunction", Description, new XAttribute("Scope", Target[0]), new XAttribute("Function", Target[1]));
                        Source.Arguments(Instruction, () => UnparseExpression(1));
                        }
                    break;
                    }
                }
            // Return, break, continue, assignments and calls all must end with this semicolon.
            Source.Expect(";");
            return Instruction;
            }

        static XElement UnparseCondition()
            {
            Source.Expect("(");
            // The position is read before the expression is parsed, because C# evaluates arguments
            // left to right, so Source.Condition gets where the condition starts.
            XElement Condition = Source.Condition(Source.Peek().Position, UnparseExpression(1));
            Source.Expect(")");
            return Condition;
            }

        /// <summary>
        /// A block in braces, or a single instruction.
        /// </summary>
        static XElement UnparseBlock(string Name)
            {
            XElement Block = new XElement(Name);
            // Without "{" exactly one instruction is read, so "if (x) return;" gets a TruePath
            // holding a single Return.
            if (!Source.Take("{"))
                Block.Add(UnparseInstruction());
            else
                while (!Source.Take("}"))
                    Block.Add(UnparseInstruction());
            return Block;
            }

        /// <summary>
        /// Reads "Name" or "Scope.Name" after the word First, where Scope is one or more words, e.g.
        /// "Math Functions.Power"; answers the scope ("" for none) and the name.
        /// </summary>
        static string[] UnparseTarget(string First)
            {
            string Words = First;
            // Consecutive words are joined with single spaces, so "Math Functions.Power" gives the
            // scope "Math Functions" and the name "Power".
            while (Source.Peek().Kind == 'w')
                Words += " " + Source.Next().Text;
            if (Source.Take("."))
                return new[] { Words, Source.Expect('w') };
            // Without a dot only one word is allowed; "a b = 1" fails at the "=" token.
            if (Words.Contains(' '))
                throw Source.Error(Source.Peek().Position);
            return new[] { "", Words };
            }

        static XElement UnparseExpression(int Level)
            {
            // Levels 1 to 5 read operators, as in Levels, and level 6 reads a single operand.
            if (Level == 6)
                return UnparseOperand();
            // Start marks where the left operand begins, for the Source.Condition check on the
            // left side of Or and And.
            int Start = Source.Peek().Position;
            XElement Left = UnparseExpression(Level + 1);
            while (true)
                {
                // A sign of another level ends this level and is left to the caller, e.g. at level
                // 5 a "+" returns to level 4.
                int Operator = Array.FindIndex(Signs, S => Source.Is(S));
                if (Operator < 0 || Levels[Operator] != Level)
                    return Left;
                Source.Next();
                string Side = Level < 3 ? "Condition" : "Expression";
                // For Or and And, both sides go through Source.Condition and are wrapped in
                // LeftCondition and RightCondition; other operators use LeftExpression and
                // RightExpression, the wrappers ParseExpression reads through.
                if (Level < 3)
                    Source.Condition(Start, Left);
                XElement Right = Level < 3 ? Source.Condition(Source.Peek().Position, UnparseExpression(Level + 1)) : UnparseExpression(Level + 1);
                // Looping builds left-grouped trees: "a - b - c" becomes Subtract(Subtract(a, b),
                // c), which ParseExpression writes back without brackets.
                Left = new XElement(Operators[Operator], new XElement("Left" + Side, Left), new XElement("Right" + Side, Right));
                // A comparison returns after one operator, so in "a < b < c" the second "<" is
                // left unread for the caller, which expects another token there.
                if (Level == 3)
                    return Left;
                }
            }

        /// <summary>
        /// A literal, a negative number, a cast, a variable, a call or an expression in brackets.
        /// "(Word)" is a cast only when an operand follows it directly.
        /// </summary>
        static XElement UnparseOperand()
            {
            TextualNorsaVia.Token T = Source.Next();
            switch (T.Kind)
                {
                case '"':
                    return Constant("Text", T.Text);
                case '\'':
                    return Constant("Character", T.Text);
                case 'n':
                    return Number(T.Text);
                case 'p':
                    // A minus here must be followed directly by a number token, so "-x" is not an
                    // operand.
                    if (T.Text == "-")
                        return Number("-" + Source.Expect('n'));
                    if (T.Text != "(")
                        break;
                    // A cast needs a word, then ")" one token ahead, then a word, number, quoted
                    // literal or "(" two ahead. "(x) + 1" is therefore a bracketed variable, and
                    // "(Integer32)-1" is not a cast.
                    if (Source.Peek().Kind == 'w' && Source.Is(")", 1) && ("wn\"'".IndexOf(Source.Peek(2).Kind) >= 0 || Source.Is("(", 2)))
                        {
                        XElement Cast = new XElement("Cast", new XAttribute("Type", Source.Next().Text));
                        // Skips the ")" that closes the type name.
                        Source.Next();
                        // The cast takes one operand, so "(Real32)a + b" casts only a.
                        Cast.Add(UnparseOperand());
                        return Cast;
                        }
                    // Brackets around an expression leave no element of their own.
                    XElement Inner = UnparseExpression(1);
                    Source.Expect(")");
                    return Inner;
                case 'w':
                    {
                    if (T.Text == "null" || T.Text == "true" || T.Text == "false")
                        return new XElement(char.ToUpperInvariant(T.Text[0]) + T.Text.Substring(1));
                    string[] Target = UnparseTarget(T.Text);
                    // A target that is not followed by "(" is read as a variable.
                    if (!Source.Is("("))
                        return new XElement("GetVariable", new XAttribute("Scope", Target[0]), new XAttribute("Variable", Target[1]));
                    XElement Call = new XElement("CallFunction", new XAttribute("Scope", Target[0]), new XAttribute("Function", Target[1]));
                    Source.Arguments(Call, () => UnparseExpression(1));
                    return Call;
                    }
                }
            // Any other punctuation or token kind fails at this token.
            throw Source.Error(T.Position);
            }

        /// <summary>
        /// The suffix L, F or D gives Integer64, Real32 or Real64; none gives Integer32.
        /// </summary>
        static XElement Number(string Text)
            {
            // The last character is upper-cased and looked up in Suffixes. "3L" gives Integer64
            // "3" and "2.5f" gives Real32 "2.5"; "42" finds no match (-1) and stays Integer32
            // "42".
            int Type = Array.IndexOf(Suffixes, Text.Substring(Text.Length - 1).ToUpperInvariant());
            return Type > 0 ? Constant(NumericTypes[Type], Text.Substring(0, Text.Length - 1)) : Constant("Integer32", Text);
            }

        static XElement Constant(string Type, string Value)
            {
            return new XElement("Constant", new XAttribute("Type", Type), new XAttribute("Value", Value));
            }
        #endregion
        }
    }
