using NorsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NorsaVia.Parsers
    {
    /// <summary>
    /// The code view in the words of the graphical blocks, e.g. "Set Variable count ( Local ) To
    /// Sum ( Get Variable count ( Local ), 1 )". Scopes are written as Normalize.Scope shows them
    /// with no file of its own, so a file's globals carry the file's name. Blocks close with "End
    /// If", "End Loop" and "End Try"; line breaks and indentation are not read.
    /// </summary>
    public static class TextualNorsaVia
        {
        /// <summary>
        /// The index in the text of the error that made the last Unparse return null.
        /// </summary>
        public static int PositionOfError { get; private set; }

        static Tokens Source;

        /// <summary>
        /// Operator expressions are written as their element name split into words, e.g. "Less Or
        /// Equal ( a, b )".
        /// </summary>
        static readonly string[] Operators = { "Sum", "Subtract", "Multiply", "Divide", "Remainder", "Equal", "Different", "Less", "LessOrEqual", "Greater", "GreaterOrEqual", "And", "Or" };

        /// <summary>
        /// Integer32 constants are bare numbers; the other numeric types are written before the
        /// value, e.g. "Real64 1.5".
        /// </summary>
        static readonly string[] NumericTypes = { "Integer32", "Integer64", "Real32", "Real64" };

        /// <summary>
        /// The expressions a condition takes, as the graphical logical list offers them.
        /// </summary>
        static readonly string[] Logical = { "True", "False", "Equal", "Different", "Less", "LessOrEqual", "Greater", "GreaterOrEqual", "And", "Or" };

        #region Parse
        /// <summary>
        /// Appends one instruction, starting with its indentation and ending with no line break.
        /// A Description comes first, on a line "Description "…"".
        /// </summary>
        public static void ParseInstruction(StringBuilder Builder, int Indent, XElement Instruction)
            {
            string Pad = new string(' ', Indent * 4);
            string Description = Instruction.Attribute("Description").Value;
            if (Description != "")
                Builder.Append(Pad + "Description " + Quote(Description, '"') + "\r\n");
            Builder.Append(Pad);
            switch (Instruction.Name.LocalName)
                {
                case "SetVariable":
                    Builder.Append("Set Variable " + Instruction.Attribute("Variable").Value + " " + Normalize.Scope(null, Instruction.Attribute("Scope").Value) + " To " + ParseExpression(Instruction.Elements().First()));
                    break;
                case "CallFunction":
                    Builder.Append(ParseExpression(Instruction));
                    break;
                case "Return":
                    Builder.Append(Instruction.HasElements ? "Exit Function With Value " + ParseExpression(Instruction.Elements().First()) : "Exit Function");
                    break;
                case "Continue":
                    Builder.Append("Next Step Loop");
                    break;
                case "Break":
                    Builder.Append("Exit Loop");
                    break;
                case "If":
                    Builder.Append("If " + ParseExpression(Instruction.Element("Condition").Elements().First()));
                    ParseBlock(Builder, Indent, Instruction.Element("TruePath"));
                    if (Instruction.Elements("FalsePath").Elements().Any())
                        {
                        Builder.Append("\r\n" + Pad + "Else");
                        ParseBlock(Builder, Indent, Instruction.Element("FalsePath"));
                        }
                    Builder.Append("\r\n" + Pad + "End If");
                    break;
                case "Loop":
                    Builder.Append("Loop While " + ParseExpression(Instruction.Element("Condition").Elements().First()));
                    ParseBlock(Builder, Indent, Instruction.Element("Code"));
                    Builder.Append("\r\n" + Pad + "End Loop");
                    break;
                case "TryCatch":
                    Builder.Append("Try");
                    ParseBlock(Builder, Indent, Instruction.Element("Try"));
                    Builder.Append("\r\n" + Pad + "Catch");
                    ParseBlock(Builder, Indent, Instruction.Element("Catch") ?? new XElement("Catch"));
                    Builder.Append("\r\n" + Pad + "End Try");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("'" + Instruction.Name.LocalName + "' is not a recognized instruction.");
                }
            }

        static void ParseBlock(StringBuilder Builder, int Indent, XElement Block)
            {
            foreach (XElement Instruction in Block.Elements())
                {
                Builder.Append("\r\n");
                ParseInstruction(Builder, Indent + 1, Instruction);
                }
            }

        static string ParseExpression(XElement Expression)
            {
            string Name = Expression.Name.LocalName;
            switch (Name)
                {
                case "Null":
                case "True":
                case "False":
                    return Name;
                case "GetVariable":
                    return "Get Variable " + Expression.Attribute("Variable").Value + " " + Normalize.Scope(null, Expression.Attribute("Scope").Value);
                case "CallFunction":
                    {
                    string Text = "Call Function " + Expression.Attribute("Function").Value + " " + Normalize.Scope(null, Expression.Attribute("Scope").Value);
                    if (Expression.HasElements)
                        Text += " With ( " + string.Join(", ", Expression.Elements().Select(ParseExpression)) + " )";
                    return Text;
                    }
                case "Cast":
                    return "Cast As " + Expression.Attribute("Type").Value + " ( " + ParseExpression(Expression.Elements().First()) + " )";
                case "Constant":
                    {
                    string Type = Expression.Attribute("Type").Value, Value = Expression.Attribute("Value").Value;
                    if (Type == "Text")
                        return Quote(Value, '"');
                    if (Type == "Character")
                        return Quote(Value, '\'');
                    return Type == "Integer32" ? Value : Type + " " + Value;
                    }
                default:
                    if (!Operators.Contains(Name))
                        throw new ArgumentOutOfRangeException("'" + Name + "' is not a recognized expression.");
                    // "LessOrEqual" gives "Less Or Equal".
                    return string.Concat(Name.Select((C, I) => I > 0 && char.IsUpper(C) ? " " + C : C.ToString()))
                        + " ( " + ParseExpression(Expression.Elements().First().Elements().First()) + ", " + ParseExpression(Expression.Elements().Last().Elements().First()) + " )";
                }
            }

        /// <summary>
        /// Puts a Text or Character value between Mark quotes, with a backslash before each
        /// backslash and Mark inside it.
        /// </summary>
        internal static string Quote(string Value, char Mark)
            {
            return Mark + Value.Replace("\\", "\\\\").Replace(Mark.ToString(), "\\" + Mark) + Mark;
            }
        #endregion

        #region Unparse
        /// <summary>
        /// Reads the whole text into a Code element, or returns null and sets PositionOfError at
        /// the first token that does not fit.
        /// </summary>
        public static XElement Unparse(string Text)
            {
            Source = new Tokens(Text);
            try
                {
                XElement Code = new XElement("Code");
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
            XAttribute Description = new XAttribute("Description", Source.Take("Description") ? Source.Expect('"') : "");
            Token T = Source.Next();
            switch (T.Kind == 'w' ? T.Text : null)
                {
                case "Set":
                    {
                    Source.Expect("Variable");
                    string Variable = Source.Expect('w');
                    XAttribute Scope = new XAttribute("Scope", UnparseScope());
                    Source.Expect("To");
                    return new XElement("SetVariable", Description, Scope, new XAttribute("Variable", Variable), UnparseExpression());
                    }
                case "Call":
                    Source.Expect("Function");
                    return UnparseCall(new XElement("CallFunction", Description));
                case "Exit":
                    if (Source.Take("Loop"))
                        return new XElement("Break", Description);
                    Source.Expect("Function");
                    XElement Return = new XElement("Return", Description);
                    if (Source.Take("With"))
                        {
                        Source.Expect("Value");
                        Return.Add(UnparseExpression());
                        }
                    return Return;
                case "Next":
                    Source.Expect("Step");
                    Source.Expect("Loop");
                    return new XElement("Continue", Description);
                case "If":
                    {
                    XElement If = new XElement("If", Description, new XElement("Condition", Source.Condition(Source.Peek().Position, UnparseExpression())), UnparseBlock("TruePath", "Else"), new XElement("FalsePath"));
                    if (Source.Take("Else"))
                        If.Element("FalsePath").ReplaceWith(UnparseBlock("FalsePath", "End"));
                    Source.Expect("End");
                    Source.Expect("If");
                    return If;
                    }
                case "Loop":
                    {
                    Source.Expect("While");
                    XElement Loop = new XElement("Loop", Description, new XElement("Condition", Source.Condition(Source.Peek().Position, UnparseExpression())), UnparseBlock("Code", "End"));
                    Source.Expect("End");
                    Source.Expect("Loop");
                    return Loop;
                    }
                case "Try":
                    {
                    XElement TryCatch = new XElement("TryCatch", Description, UnparseBlock("Try", "Catch"));
                    Source.Expect("Catch");
                    TryCatch.Add(UnparseBlock("Catch", "End"));
                    Source.Expect("End");
                    Source.Expect("Try");
                    return TryCatch;
                    }
                default:
                    throw Source.Error(T.Position);
                }
            }

        /// <summary>
        /// Reads instructions up to the word Last or "End".
        /// </summary>
        static XElement UnparseBlock(string Name, string Last)
            {
            XElement Block = new XElement(Name);
            while (!Source.Is(Last) && !Source.Is("End"))
                Block.Add(UnparseInstruction());
            return Block;
            }

        /// <summary>
        /// "( Local )", "( View )", "{ X Functions }" or a file's name. "( Global )" is refused:
        /// the text does not know which file it belongs to.
        /// </summary>
        static string UnparseScope()
            {
            Token T = Source.Next();
            string Shown = T.Text;
            if (T.Kind == 'p' && (T.Text == "(" || T.Text == "{"))
                {
                string Close = T.Text == "(" ? ")" : "}";
                Shown = T.Text + " " + Source.Expect('w');
                while (Source.Peek().Kind == 'w')
                    Shown += " " + Source.Next().Text;
                Source.Expect(Close);
                Shown += " " + Close;
                }
            else if (T.Kind != 'w')
                throw Source.Error(T.Position);
            string Scope = Denormalize.Scope(null, Shown);
            if (Scope == null || (Scope == Shown && T.Kind == 'p'))
                throw Source.Error(T.Position);
            return Scope;
            }

        /// <summary>
        /// Reads "Name Scope" and the optional "With ( arguments )" into Call.
        /// </summary>
        static XElement UnparseCall(XElement Call)
            {
            string Function = Source.Expect('w');
            Call.Add(new XAttribute("Scope", UnparseScope()), new XAttribute("Function", Function));
            if (Source.Take("With"))
                Source.Arguments(Call, UnparseExpression);
            return Call;
            }

        static XElement UnparseExpression()
            {
            Token T = Source.Next();
            switch (T.Kind)
                {
                case '"':
                    return Constant("Text", T.Text);
                case '\'':
                    return Constant("Character", T.Text);
                case 'n':
                    return Constant("Integer32", T.Text);
                case 'p':
                    if (T.Text != "-")
                        throw Source.Error(T.Position);
                    return Constant("Integer32", "-" + Source.Expect('n'));
                case 'w':
                    break;
                default:
                    throw Source.Error(T.Position);
                }
            switch (T.Text)
                {
                case "Null":
                case "True":
                case "False":
                    return new XElement(T.Text);
                case "Get":
                    {
                    Source.Expect("Variable");
                    string Variable = Source.Expect('w');
                    return new XElement("GetVariable", new XAttribute("Scope", UnparseScope()), new XAttribute("Variable", Variable));
                    }
                case "Call":
                    Source.Expect("Function");
                    return UnparseCall(new XElement("CallFunction"));
                case "Cast":
                    {
                    Source.Expect("As");
                    XElement Cast = new XElement("Cast", new XAttribute("Type", Source.Expect('w')));
                    Source.Expect("(");
                    Cast.Add(UnparseExpression());
                    Source.Expect(")");
                    return Cast;
                    }
                }
            if (NumericTypes.Contains(T.Text))
                return Constant(T.Text, (Source.Take("-") ? "-" : "") + Source.Expect('n'));
            // The words before "(" make the operator's name.
            string Name = T.Text;
            while (Source.Peek().Kind == 'w')
                Name += Source.Next().Text;
            if (!Operators.Contains(Name))
                throw Source.Error(T.Position);
            string Side = Name == "And" || Name == "Or" ? "Condition" : "Expression";
            Source.Expect("(");
            XElement Left = Side == "Condition" ? Source.Condition(Source.Peek().Position, UnparseExpression()) : UnparseExpression();
            Source.Expect(",");
            XElement Right = Side == "Condition" ? Source.Condition(Source.Peek().Position, UnparseExpression()) : UnparseExpression();
            Source.Expect(")");
            return new XElement(Name, new XElement("Left" + Side, Left), new XElement("Right" + Side, Right));
            }

        static XElement Constant(string Type, string Value)
            {
            return new XElement("Constant", new XAttribute("Type", Type), new XAttribute("Value", Value));
            }
        #endregion

        #region Tokens
        /// <summary>
        /// Kind is 'w' word, 'n' number, '"' text, '\'' character (Text holds the value without
        /// quotes and escapes), '/' a "//" comment (Text holds the rest of its line, less one
        /// leading space), 'p' a sign, '?' a character that starts no token or an unclosed quote,
        /// 'e' the end of the text.
        /// </summary>
        internal struct Token
            {
            internal char Kind;
            internal string Text;
            internal int Position;
            }

        /// <summary>
        /// The tokens of a text, shared by both textual views, and the position in them. Every
        /// failed expectation throws FormatException after setting ErrorPosition.
        /// </summary>
        internal class Tokens
            {
            readonly List<Token> List = new List<Token>();
            int Index;
            internal int ErrorPosition;

            internal Tokens(string Text)
                {
                int I = 0;
                while (true)
                    {
                    while (I < Text.Length && char.IsWhiteSpace(Text[I]))
                        I++;
                    int Start = I;
                    char Kind = 'p';
                    string Value = null;
                    if (I == Text.Length)
                        Kind = 'e';
                    else if (char.IsLetter(Text[I]) || Text[I] == '_')
                        {
                        Kind = 'w';
                        while (I < Text.Length && (char.IsLetterOrDigit(Text[I]) || Text[I] == '_'))
                            I++;
                        }
                    else if (char.IsDigit(Text[I]) || (Text[I] == '.' && I + 1 < Text.Length && char.IsDigit(Text[I + 1])))
                        {
                        // Runs over letters, dots and an exponent's sign too, so ".5", "1e-3" and
                        // "5L" are one token each.
                        Kind = 'n';
                        while (I < Text.Length && (char.IsLetterOrDigit(Text[I]) || Text[I] == '_' || Text[I] == '.' || ((Text[I] == '-' || Text[I] == '+') && char.ToUpperInvariant(Text[I - 1]) == 'E')))
                            I++;
                        }
                    else if (Text[I] == '"' || Text[I] == '\'')
                        {
                        Kind = Text[I++];
                        StringBuilder Builder = new StringBuilder();
                        while (I < Text.Length && Text[I] != Kind)
                            {
                            if (Text[I] == '\\' && I + 1 < Text.Length)
                                I++;
                            Builder.Append(Text[I++]);
                            }
                        if (I == Text.Length)
                            Kind = '?';
                        I++;
                        Value = Builder.ToString();
                        }
                    else if (string.CompareOrdinal(Text, I, "//", 0, 2) == 0)
                        {
                        Kind = '/';
                        I += Text.Length > I + 2 && Text[I + 2] == ' ' ? 3 : 2;
                        int End = Text.IndexOfAny(new[] { '\r', '\n' }, I);
                        Value = Text.Substring(I, (End < 0 ? Text.Length : End) - I);
                        I += Value.Length;
                        }
                    else if (I + 1 < Text.Length && new[] { "==", "!=", "<=", ">=", "&&", "||" }.Contains(Text.Substring(I, 2)))
                        I += 2;
                    else if ("(){},;.=<>+-*/%".IndexOf(Text[I]) >= 0)
                        I++;
                    else
                        {
                        Kind = '?';
                        I++;
                        }
                    List.Add(new Token { Kind = Kind, Text = Value ?? Text.Substring(Start, Math.Min(I, Text.Length) - Start), Position = Start });
                    if (Kind == 'e' || Kind == '?')
                        {
                        // Nothing after an unreadable token is read, so it stays the first error.
                        if (Kind == '?')
                            List.Add(new Token { Kind = 'e', Text = "", Position = Text.Length });
                        return;
                        }
                    }
                }

            /// <summary>
            /// The token Ahead places after the next one; the end token repeats past the end.
            /// </summary>
            internal Token Peek(int Ahead = 0)
                {
                return List[Math.Min(Index + Ahead, List.Count - 1)];
                }

            internal Token Next()
                {
                Token T = Peek();
                if (Index < List.Count - 1)
                    Index++;
                return T;
                }

            /// <summary>
            /// True when the token Ahead places after the next one is the word or sign Text.
            /// </summary>
            internal bool Is(string Text, int Ahead = 0)
                {
                return (Peek(Ahead).Kind == 'w' || Peek(Ahead).Kind == 'p') && Peek(Ahead).Text == Text;
                }

            internal bool Take(string Text)
                {
                if (!Is(Text))
                    return false;
                Index++;
                return true;
                }

            internal void Expect(string Text)
                {
                if (!Take(Text))
                    throw Error(Peek().Position);
                }

            /// <summary>
            /// Reads a token of the given kind and answers its text.
            /// </summary>
            internal string Expect(char Kind)
                {
                if (Peek().Kind != Kind)
                    throw Error(Peek().Position);
                return Next().Text;
                }

            /// <summary>
            /// Reads "( a, b, … )", possibly empty, adding each item to Owner.
            /// </summary>
            internal void Arguments(XElement Owner, Func<XElement> Item)
                {
                Expect("(");
                if (Take(")"))
                    return;
                do
                    Owner.Add(Item());
                while (Take(","));
                Expect(")");
                }

            /// <summary>
            /// Answers Expression when it is a logical one, as a condition and the operands of And
            /// and Or must be; else fails at Start, where Expression began. Callers pass
            /// Peek().Position before the read, as arguments are evaluated from left to right.
            /// </summary>
            internal XElement Condition(int Start, XElement Expression)
                {
                if (!Logical.Contains(Expression.Name.LocalName))
                    throw Error(Start);
                return Expression;
                }

            internal FormatException Error(int Position)
                {
                ErrorPosition = Position;
                return new FormatException();
                }
            }
        #endregion
        }
    }
