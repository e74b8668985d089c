/*
 * Turns XML descriptions of instructions and expressions into editor blocks on a code canvas or an
 * expression canvas, builds the text labels those blocks show, and writes edited blocks back into
 * XML. Parsing is recursive: container instructions parse their child elements into themselves,
 * value expressions hand unknown names to the logical parser, and comparisons hand their operands
 * back to the value parser. A nested failure is caught and reported with a message box, so one bad
 * child is skipped while its siblings still load, but an unknown name at the top of a call throws
 * to the caller. Unparsing rewrites the blocks' own XElements in place, clearing each child
 * container before refilling it.
 */
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using NorsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Parsers
    {
    /// <summary>
    /// Classe estática para leitura de descrições em XML de códigos e expressões e posicionamento na área de edição. Armazena também um metodo que lê o código e expressão visual e os devolve em XML.
    /// </summary>
    public static class Graphical
        {
        #region Code Methods
        //----------------------------------------
        /// <summary>
        /// Instrumenta o interpretador de descrições XML de código indicando qual instrução ele vai ter que ler.
        /// </summary>
        /// <param name="ScopeContext"></param>
        ///<param name="FunctionContext"></param>
        /// <param name="CEC"></param>
        /// <param name="Container"></param>
        /// <param name="Instruction"></param>
        /// <returns></returns>
        /// 
        public static CodeEditorElement ParseInstruction(string ScopeContext, string FunctionContext, CodeEditorCanvas CEC, ContainerCodeEditorElement Container, XElement Instruction)
            {  //Recebe uma instrução de algum código e interpreta
            // Dispatch uses the local name, so a namespace on the element does not change which
            // case runs. Every case reads the Description attribute first, so each instruction
            // element must carry one, even if it is empty. If it is absent, Attribute returns null
            // and the .Value access throws a NullReferenceException, which a nested call catches
            // and reports like any other parse failure.
            switch (Instruction.Name.LocalName)
                {
                #region SetVariable
                //--------------------------------------------------
                case "SetVariable":
                    {
                    // An empty Description means the label is generated from other attributes. A
                    // non-empty one is shown as written, only broken into lines after each
                    // sentence.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        {
                        // Scope is reused as the second label line. For example, Variable="Count"
                        // with Scope="" gives "Set Variable Count\r\n( Local )". A Scope equal to
                        // ScopeContext gives "( Global )", and any other scope is shown by its own
                        // name.
                        Description = Instruction.Attribute("Scope").Value;
                        if (Description == "")
                            Description = "( Local )";
                        else
                            {
                            // ScopeContext is compared by exact string equality, so a scope that
                            // differs only in letter case is shown by name instead of as Global.
                            if (Description == ScopeContext)
                                Description = "( Global )";
                            }
                        // The variable name goes on the first line and the scope marker on the
                        // second. CR LF is the separator used by every generated label in this
                        // class.
                        Description = "Set Variable " + Instruction.Attribute("Variable").Value + "\r\n" + Description;
                        }
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // The element itself is passed to the block constructor. For SetVariable,
                    // UnparseInstruction returns the block's Instruction element unchanged, so any
                    // edit to this instruction's attributes has to land on that element.
                    return new CodeEditorInstruction(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    }
                //--------------------------------------------------
                #endregion

                #region Loop
                //-------------------------------------------
                case "Loop":
                    {
                    // Only a period followed by a space is replaced. "Read line. Count it."
                    // therefore becomes "Read line.\r\nCount it.", and the final period, which has
                    // no trailing space, stays on the same line.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        Description = "Loop";
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // The loop block is created before its children are parsed so it can be passed
                    // to each of them as their container.
                    CodeEditorIterator Loop = new CodeEditorIterator(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    // Element("Code") is read outside any try. A Loop without a Code child
                    // therefore fails as a whole, while each child inside Code is parsed
                    // separately.
                    foreach (XElement UndefinedInstruction in Instruction.Element("Code").Elements())
                        {
                        // The try covers one child at a time. A child that throws, including an
                        // unknown instruction name from the default case, is reported and left
                        // out, and the remaining children are still added in document order.
                        try
                            {
                            // The recursion passes the same contexts and canvas down, with this
                            // loop as the new container, so nesting in the XML maps directly to
                            // nesting of blocks.
                            Loop.Add(Parsers.Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, Loop, UndefinedInstruction));
                            }
                        catch (Exception)
                            {
                            // The error is shown once for each failing child, and parsing then
                            // moves on to the next sibling.
                            NorsaViaMessageBox.ShowInstructionParseError();
                            }
                        }
                    // The loop is returned with every child that parsed. An empty Code element
                    // yields a loop with no children.
                    return Loop;
                    }
                //-------------------------------------------
                #endregion

                #region If
                //--------------------------------------------
                case "If":
                    {
                    // The description rules are the same as for Loop, with "If" as the generated
                    // label.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        Description = "If";
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // The If block is built first so both branches can name it as their container.
                    CodeEditorIf If = new CodeEditorIf(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    // TruePath is required. It is read without a null check and outside any try,
                    // unlike FalsePath below, so an If with no TruePath fails as a whole.
                    foreach (XElement UndefinedInstruction in Instruction.Element("TruePath").Elements())
                        {
                        try
                            {
                            // True-branch children are added in document order. A child that fails
                            // is skipped, and the loop continues.
                            If.AddTrue(Parsers.Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, If, UndefinedInstruction));
                            }
                        catch (Exception)
                            {
                            NorsaViaMessageBox.ShowInstructionParseError();
                            }
                        }
                    // FalsePath is optional. When it is absent, the block simply gets no
                    // false-branch children.
                    var FalsePathInstructions = Instruction.Element("FalsePath");
                    if (FalsePathInstructions != null)
                        {
                        foreach (XElement UndefinedInstruction in FalsePathInstructions.Elements())
                            {
                            try
                                {
                                // False-branch children use the same If block as container, and
                                // only AddFalse keeps them apart from the true branch.
                                If.AddFalse(Parsers.Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, If, UndefinedInstruction));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowInstructionParseError();
                                }
                            }
                        }
                    // The If is returned even if some branch children failed, holding whatever
                    // parsed.
                    return If;
                    }
                //--------------------------------------------
                #endregion

                #region Try Catch
                //--------------------------------------------------
                case "TryCatch":
                    {
                    // The description rules are the same as for Loop, with "Try/Catch" as the
                    // generated label.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        Description = "Try/Catch";
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // The TryCatch block is created before either part so it can be the container
                    // of both.
                    CodeEditorTryCatch TryCatch = new CodeEditorTryCatch(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    // Try is required in the same way TruePath is. A missing Try element throws
                    // here, outside the per-child try.
                    foreach (XElement UndefinedInstruction in Instruction.Element("Try").Elements())
                        {
                        try
                            {
                            // Children of Try are added with AddTry in document order, and a
                            // failing child is reported and skipped.
                            TryCatch.AddTry(Parsers.Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, TryCatch, UndefinedInstruction));
                            }
                        catch (Exception)
                            {
                            NorsaViaMessageBox.ShowInstructionParseError();
                            }
                        }
                    // Catch is optional, so a TryCatch may be read with only a Try part.
                    var CatchInstructions = Instruction.Element("Catch");
                    if (CatchInstructions != null)
                        {
                        // Element("Catch") is looked up again here and returns the same element
                        // held in CatchInstructions.
                        foreach (XElement UndefinedInstruction in Instruction.Element("Catch").Elements())
                            {
                            try
                                {
                                // Catch children are parsed with the TryCatch as container and
                                // added with AddCatch, which keeps them separate from the Try
                                // part.
                                TryCatch.AddCatch(Parsers.Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, TryCatch, UndefinedInstruction));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowInstructionParseError();
                                }
                            }
                        }
                    // The block is returned holding both parts as far as they parsed.
                    return TryCatch;
                    }
                //--------------------------------------------------
                #endregion

                #region Return
                //--------------------------------------------------
                case "Return":
                    {
                    // Return is the one leaf instruction whose generated label depends on its
                    // content.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        {
                        Description = "Exit Function";
                        // Any child element counts here. A Return with a child gets "Exit
                        // Function\r\nWith Value", one without gets "Exit Function". The child
                        // itself is not parsed by this method.
                        if (Instruction.HasElements)
                            Description += "\r\nWith Value";
                        }
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // Return becomes a plain instruction block with no child blocks, and
                    // UnparseInstruction also treats it as a leaf.
                    return new CodeEditorInstruction(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    }
                //--------------------------------------------------
                #endregion

                #region Continue
                //--------------------------------------------------
                case "Continue":
                    {
                    // Continue gets "Next Step Loop" when no Description is given.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        Description = "Next Step Loop";
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // This is a leaf block. Nothing checks here that it sits inside a Loop.
                    return new CodeEditorInstruction(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    }
                //--------------------------------------------------
                #endregion

                #region Break
                //--------------------------------------------------
                case "Break":
                    {
                    // Break gets "Exit Loop" when no Description is given.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        Description = "Exit Loop";
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // Like Continue, Break is a leaf block and is not checked against an enclosing
                    // Loop here.
                    return new CodeEditorInstruction(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    }
                //--------------------------------------------------
                #endregion

                #region Call Function
                //--------------------------------------------------
                case "CallFunction":
                    {
                    // The scope label for a call has more cases than for a variable. The checks
                    // run in order, and the first match wins.
                    var Description = Instruction.Attribute("Description").Value;
                    if (Description == "")
                        {
                        // Unlike SetVariable, an empty Scope is not turned into "( Local )". It
                        // stays empty and leaves a blank second line.
                        Description = Instruction.Attribute("Scope").Value;
                        // The exact value "View" is shown as "( View )", and this is tested before
                        // the suffix test.
                        if (Description == "View")
                            Description = "( View )";
                        else
                            {
                            // A scope ending in " Functions" is wrapped in braces. For example,
                            // "Text Functions" becomes "{ Text Functions }". A scope that happens
                            // to equal ScopeContext and also ends this way is still shown in
                            // braces, because this test comes first.
                            if (Description.EndsWith(" Functions"))
                                Description = "{ " + Description + " }";
                            else
                                {
                                // Only a scope that matched neither earlier test can become "(
                                // Global )". Any other value is shown unchanged.
                                if (Description == ScopeContext)
                                    Description = "( Global )";
                                }
                            }
                        // Example: Function="Print" with Scope="View" gives "Call Function
                        // Print\r\n( View )".
                        Description = "Call Function " + Instruction.Attribute("Function").Value + "\r\n" + Description;
                        }
                    else
                        Description = Description.Replace(". ", ".\r\n");
                    // An instruction call is a leaf block here. Argument elements, if any, are not
                    // parsed into child blocks by this method.
                    return new CodeEditorInstruction(CEC, Container, Instruction)
                        {
                        Description = Description
                        };
                    }
                #endregion

                #region Default
                default:
                    // This is reached for any other local name. Inside the loops above, the
                    // exception is caught and reported as a skipped child. At the top level, it
                    // reaches the caller.
                    throw new ArgumentOutOfRangeException("'" + Instruction.Name.LocalName + "' is not a recognized instruction.");
                    #endregion
                }
            }
            //------------------------------------------

            /// <summary>
            /// Instrumenta o completador de descrições XML de código dizendo para ele se transformar em XML
            /// </summary>
            /// <param name="CEE"></param>
            /// <returns></returns>
            public static XElement UnparseInstruction(CodeEditorElement CEE)
                {
                // Returns the same XElement the block exposes as Instruction, after its child
                // containers are rebuilt. Nothing new is created except a missing FalsePath or
                // Catch wrapper.
                switch (CEE.Instruction.Name.LocalName)
                    {
                    #region If
                    //--------------------------------------------
                    case "If":
                        {
                        // The block's own XElement is changed in place. Both branch containers are
                        // cleared, then refilled from the blocks in their current editor order.
                        // Each branch container is emptied before it is refilled. If it were not
                        // cleared, children from the original XML would stay next to the rewritten
                        // ones and be duplicated.
                        var Container = CEE.Instruction.Element("TruePath");
                        // Elements().Remove() detaches only child elements. Attributes of the
                        // wrapper and any text or comment nodes inside it are left in place.
                        Container.Elements().Remove();
                        // Each child is unparsed recursively before it is added, so nested
                        // containers are rebuilt depth first and the whole subtree reflects the
                        // editor.
                        foreach (CodeEditorElement UndefinedInstruction in CEE.EnumerateTruePathInstructions())
                            Container.Add(UnparseInstruction(UndefinedInstruction));
                        // Unparsing an If looks up a FalsePath element in its stored XElement and
                        // uses it in the same way as TruePath; one that reading did without is added.
                        Container = CEE.Instruction.Element("FalsePath");
                        if (Container == null) CEE.Instruction.Add(Container = new XElement("FalsePath"));
                        Container.Elements().Remove();
                        foreach (CodeEditorElement UndefinedInstruction in CEE.EnumerateFalsePathInstructions())
                            Container.Add(UnparseInstruction(UndefinedInstruction));
                        // The If element keeps its own attributes, such as Description, as they
                        // already are on the stored element.
                        return CEE.Instruction;
                        }
                    //--------------------------------------------
                    #endregion

                    #region Try Catch
                    //--------------------------------------------------
                    case "TryCatch":
                        {
                        // Try is required here as it is in parsing. If it is absent, Element
                        // returns null and the Elements call on it throws.
                        var Container = CEE.Instruction.Element("Try");
                        Container.Elements().Remove();
                        // Try children are rebuilt before Catch, so the Try part is always written
                        // first.
                        foreach (CodeEditorElement UndefinedInstruction in CEE.EnumerateTryInstructions())
                            Container.Add(UnparseInstruction(UndefinedInstruction));
                        // Unparsing a TryCatch looks up a Catch element in its stored XElement and
                        // uses it in the same way as Try; one that reading did without is added.
                        Container = CEE.Instruction.Element("Catch");
                        if (Container == null) CEE.Instruction.Add(Container = new XElement("Catch"));
                        Container.Elements().Remove();
                        foreach (CodeEditorElement UndefinedInstruction in CEE.EnumerateCatchInstructions())
                            Container.Add(UnparseInstruction(UndefinedInstruction));
                        // After this, the TryCatch element always has a Catch child, even if it
                        // was read without one.
                        return CEE.Instruction;
                        }
                    //--------------------------------------------------
                    #endregion

                    #region Loop
                    //-------------------------------------------
                    case "Loop":
                        {
                        // Only the Code child is rebuilt. The Loop element's attributes are taken
                        // over from the stored element as they are.
                        var Container = CEE.Instruction.Element("Code");
                        // Clearing before refilling means a block deleted from the loop in the
                        // editor disappears from the XML, because only enumerated blocks are added
                        // back.
                        Container.Elements().Remove();
                        // EnumerateInstructions is used through the base CodeEditorElement type,
                        // which is all this parameter is declared as.
                        foreach (CodeEditorElement UndefinedInstruction in CEE.EnumerateInstructions())
                            Container.Add(UnparseInstruction(UndefinedInstruction));
                        return CEE.Instruction;
                        }
                    //-------------------------------------------
                    #endregion

                    #region Call Function / SetVariable / Return / Break / Continue
                    //----------- ---  ----  -- -  --- -- -- - -
                    case "CallFunction":
                    case "SetVariable":
                    case "Return":
                    case "Break":
                    case "Continue":
                        // Leaf instructions have no child blocks to rebuild, so their element is
                        // returned as it is. A change to their attributes must already have been
                        // made on that element.
                        return CEE.Instruction;
                    //----------- ---  ----  -- -  --- -- -- - -
                    #endregion

                    #region Default
                    default:
                        // This matches the default case of ParseInstruction, so a kind added there
                        // also needs a case here before it can be saved.
                        throw new ArgumentOutOfRangeException("'" + CEE.Instruction.Name.LocalName + "' is not a recognized instruction.");
                        #endregion
                    }
                }
            //------------------------------------------
            #endregion
            #region Expression Methods
            //----------------------------------------
            /// <summary>
            /// Instrumenta o interpretador de expressões do XML indicando qual epressão ele vai ter que ler.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseValueExpression(string ScopeContext, string FunctionContext, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // Expressions do not use a Description attribute. Every label is built from the
                // element's other attributes, and names not listed here fall through to
                // ParseLogicalExpression.
                switch (Expression.Name.LocalName)
                    {
                    #region Null
                    //--------------------------------------------------
                    case "Null":
                        // Null needs no attributes and always shows the fixed label "Null".
                        return new ExpressionEditorNoParameters(EEC, Container, Expression)
                            {
                            Description = "Null"
                            };
                    //--------------------------------------------------
                    #endregion

                    #region Get Variable
                    //--------------------------------------------------
                    case "GetVariable":
                        {
                        // The scope label follows the SetVariable rule: empty means "( Local )",
                        // ScopeContext means "( Global )", and any other scope is shown by name.
                        string Description = Expression.Attribute("Scope").Value;
                        if (Description == "")
                            Description = "( Local )";
                        else
                            {
                            if (Description == ScopeContext)
                                Description = "( Global )";
                            }
                        // Example: Variable="Total" with Scope="" gives "Get Variable Total\r\n(
                        // Local )".
                        return new ExpressionEditorNoParameters(EEC, Container, Expression)
                            {
                            Description = "Get Variable " + Expression.Attribute("Variable").Value + "\r\n" + Description
                            };
                        }
                    //--------------------------------------------------
                    #endregion

                    #region Constant
                    //--------------------------------------------------
                    case "Constant":
                        // The Type attribute picks how Value is framed. Value is shown verbatim
                        // with no escaping, so "abc" as Text shows with double quotes around it,
                        // and "x" as Character shows with single quotes.
                        switch (Expression.Attribute("Type").Value)
                            {
                            #region Text
                            case "Text":
                                return new ExpressionEditorNoParameters(EEC, Container, Expression)
                                    {
                                    Description = "\"" + Expression.Attribute("Value").Value + "\""
                                    };
                            #endregion

                            #region Character
                            case "Character":
                                return new ExpressionEditorNoParameters(EEC, Container, Expression)
                                    {
                                    Description = "'" + Expression.Attribute("Value").Value + "'"
                                    };
                            #endregion

                            #region Data
                            // The four numeric types share one label form, the Value text
                            // unchanged; for example, "3.5" for a Real64 constant. The value is
                            // not checked against the type here.
                            case "Integer32":
                            case "Integer64":
                            case "Real32":
                            case "Real64":
                                return new ExpressionEditorNoParameters(EEC, Container, Expression)
                                    {
                                    Description = Expression.Attribute("Value").Value
                                    };
                            #endregion

                            #region Default
                            default:
                                // Any other Type throws an ArgumentException. When this expression
                                // is an operand, the caller's try around SetParameter reports it
                                // as an expression parse error.
                                throw new ArgumentException("Atributo inválido para ValueExpressionConstant.Type!");
                                #endregion
                            }
                    //--------------------------------------------------
                    #endregion

                    #region Cast
                    //-------------------------------
                    case "Cast":
                        {
                        // A Cast has one slot named "Value" with the Value join type.
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Value" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                            {
                            // The second label line is the target type. For example,
                            // Type="Integer64" gives "Cast As\r\nInteger64".
                            Description = "Cast As\r\n" + Expression.Attribute("Type").Value
                            };
                        // A Cast without a child keeps an empty slot. With several children, only
                        // the first is parsed, and the rest are ignored.
                        if (Expression.HasElements)
                            {
                            try
                                {
                                // The inner expression is parsed with the Cast block as its
                                // container and placed in slot 0.
                                EEWP.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Elements().First()));
                                }
                            catch (Exception)
                                {
                                // A failing inner expression is reported, and the Cast is still
                                // returned with an empty slot.
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        return EEWP;
                        }
                    //-------------------------------
                    #endregion

                    #region Call Function
                    //--------------------------------------------------
                    case "CallFunction":
                        {
                        // The scope label uses the same ordered checks as the CallFunction
                        // instruction: "View", then the " Functions" suffix, then ScopeContext.
                        string Description = Expression.Attribute("Scope").Value;
                        if (Description == "View")
                            Description = "( View )";
                        else
                            {
                            if (Description.EndsWith(" Functions"))
                                Description = "{ " + Description + " }";
                            else
                                {
                                if (Description == ScopeContext)
                                    Description = "( Global )";
                                }
                            }
                        // The lookup gets the raw Scope attribute, not the rewritten label, so it
                        // uses the real scope name. Its result sets both how many slots the block
                        // has and how many child elements are read.
                        var Params = Discover.FunctionParameters(ScopeContext, Expression.Attribute("Scope").Value, Expression.Attribute("Function").Value);
                        switch (Params.Count)
                            {
                            // With zero parameters, a plain block is created and any child
                            // elements are ignored without a warning.
                            case 0:
                                return new ExpressionEditorNoParameters(EEC, Container, Expression)
                                    {
                                    Description = "Call Function " + Expression.Attribute("Function").Value + "\r\n" + Description
                                    };
                            default:
                                // Params is passed where the other cases pass their slot-name
                                // array, so the slots follow the looked-up parameter list.
                                var EEWP = new ExpressionEditorWithParameters(EEC, Container, Params, Expression, ExpressionEditorJoin.TypeEnum.Value)
                                {
                                Description = "Call Function " + Expression.Attribute("Function").Value + "\r\n" + Description
                                };
                                // Index counts the filled slots. With 2 parameters and 3 children,
                                // children one and two fill slots 0 and 1, Index becomes 2, and
                                // the third child triggers the warning and stops the loop. With
                                // only 1 child, slot 1 stays empty.
                                var Index = 0;
                                foreach (XElement UndefinedExpression in Expression.Elements())
                                    {
                                    if (Index != Params.Count)
                                        {
                                        // This call has no try around it, unlike the other
                                        // composite cases. An argument that fails to parse
                                        // propagates out of this method, and the whole call
                                        // expression fails, which an enclosing try then reports.
                                        EEWP.SetParameter(Index, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, UndefinedExpression));
                                        Index++;
                                        }
                                    else
                                        {
                                        // The warning is shown once, at the first extra child, and
                                        // the break skips the remaining extras.
                                        NorsaViaMessageBox.ShowTooManyParametersError();
                                        break;
                                        }
                                    }
                                // The block returned holds every argument that was read.
                                return EEWP;
                            }
                        }
                    //--------------------------------------------------
                    #endregion

                    #region Sum
                    //--------------------------------------------------
                    case "Sum":
                        // The arithmetic kinds each have their own method. All of them have two
                        // operand slots read from LeftExpression and RightExpression.
                        return ParseValueExpressionSum(ScopeContext, FunctionContext, EEC, Container, Expression);
                    //--------------------------------------------------
                    #endregion

                    #region DifferenceValue
                    //-----------------------------------
                    case "Subtract":
                        // Subtract keeps operand order: slot 0 comes from LeftExpression and slot
                        // 1 from RightExpression.
                        return ParseValueExpressionSubtract(ScopeContext, FunctionContext, EEC, Container, Expression);
                    //-----------------------------------
                    #endregion

                    #region Multiply
                    //-----------------------------------------
                    case "Multiply":
                        // Multiply is parsed the same way as Sum, with only the label changed.
                        return ParseValueExpressionMultiply(ScopeContext, FunctionContext, EEC, Container, Expression);
                    //-----------------------------------------
                    #endregion

                    #region Divide
                    //---------------------------------
                    case "Divide":
                        // Divide is parsed the same way as Sum. Nothing here checks the right
                        // operand.
                        return ParseValueExpressionDivide(ScopeContext, FunctionContext, EEC, Container, Expression);
                    //---------------------------------
                    #endregion

                    #region Rest
                    //--------------------------------------
                    case "Remainder":
                        // Remainder is parsed the same way as Sum, with only the label changed.
                        return ParseValueExpressionRemainder(ScopeContext, FunctionContext, EEC, Container, Expression);
                    //--------------------------------------
                    #endregion

                    #region Default
                    default:
                        // Falling back to the logical parser means comparisons, And, Or, True and
                        // False are accepted wherever a value is expected. An unknown name ends in
                        // that parser's exception.
                        return ParseLogicalExpression(ScopeContext, FunctionContext, EEC, Container, Expression);
                    #endregion
                    }
                //---------------------------------------------------------------
                }
            //----------------------------------------
            /// <summary>
            /// Instrumenta o interpretador de descrições XML de expressões indicando o que fazer quando ele encontrar uma expressão de soma.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseValueExpressionSum(string ScopeContext, string FunctionContext, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // Sum has two slots, Left at index 0 and Right at index 1. The indexes passed to
                // SetParameter below must match this order.
                var Sum = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                    {
                    Description = "Sum"
                    };
                // The LeftExpression wrapper must exist. For a missing wrapper, Element returns
                // null, and the HasElements call on it throws outside the try. An empty wrapper
                // just leaves the slot empty.
                if (Expression.Element("LeftExpression").HasElements)
                    {
                    try
                        {
                        // Only the first child of the wrapper is parsed, and extra children are
                        // ignored. The Sum block is the container of its operand.
                        Sum.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, Sum, Expression.Element("LeftExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        // A failure on one side is reported and leaves that slot empty. The other
                        // side is still parsed.
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                // RightExpression has the same precondition as LeftExpression: it must be present,
                // but it may be empty.
                if (Expression.Element("RightExpression").HasElements)
                    {
                    try
                        {
                        Sum.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, Sum, Expression.Element("RightExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                // The block is returned with zero, one or two operands filled.
                return Sum;
                }
            //----------------------------------------
            /// <summary>
            /// Instrumenta o interpretador de descrições XML de expressões indicando o que fazer quando ele encontrar uma expressão de subtração.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseValueExpressionSubtract(string ScopeContext, string FunctionContext, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // Subtract follows ParseValueExpressionSum step by step: two slots, each read from
                // the first child of its wrapper.
                var Subtract = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                    {
                    Description = "Subtract"
                    };
                // The left operand is read first, so if both sides fail, two errors are shown in
                // left-then-right order.
                if (Expression.Element("LeftExpression").HasElements)
                    {
                    try
                        {
                        Subtract.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, Subtract, Expression.Element("LeftExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                if (Expression.Element("RightExpression").HasElements)
                    {
                    try
                        {
                        // Slot 1 is the subtrahend. Swapping the indexes here would invert the
                        // operation the editor shows.
                        Subtract.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, Subtract, Expression.Element("RightExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                // Any slot whose operand failed stays empty in the returned block.
                return Subtract;
                }
            //----------------------------------------
            /// <summary>
            /// Instrumenta o interpretador de descrições XML de expressões indicando o que fazer quando ele encontrar uma expressão de multiplicação.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseValueExpressionMultiply(string ScopeContext, string FunctionContext, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // Multiply uses the same two-slot layout and wrapper names as Sum.
                var Multiply = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                    {
                    Description = "Multiply"
                    };
                // The wrapper must be present, and an empty wrapper leaves slot 0 unset.
                if (Expression.Element("LeftExpression").HasElements)
                    {
                    try
                        {
                        Multiply.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, Multiply, Expression.Element("LeftExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                if (Expression.Element("RightExpression").HasElements)
                    {
                    try
                        {
                        // The right operand is parsed independently of whether the left one
                        // succeeded.
                        Multiply.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, Multiply, Expression.Element("RightExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                // The returned Multiply block may have empty slots after reported errors.
                return Multiply;
                }
            //----------------------------------------
            /// <summary>
            /// Instrumenta o interpretador de descrições XML de expressões indicando oque fazer quando ele encontrar uma expressão de divisão.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseValueExpressionDivide(string ScopeContext, string FunctionContext, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // Divide uses the same two-slot layout. Slot 0 is the dividend and slot 1 the
                // divisor.
                var Divide = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                    {
                    Description = "Divide"
                    };
                // A missing LeftExpression element throws outside the try, while a failing operand
                // inside it is only reported.
                if (Expression.Element("LeftExpression").HasElements)
                    {
                    try
                        {
                        Divide.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, Divide, Expression.Element("LeftExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                if (Expression.Element("RightExpression").HasElements)
                    {
                    try
                        {
                        // The divisor is parsed like any other value. No check on its value is
                        // made during parsing.
                        Divide.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, Divide, Expression.Element("RightExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                // Divide is returned whatever the state of its slots.
                return Divide;
                }
            //----------------------------------------
            /// <summary>
            /// Instrumenta o interpretador de descrições XML de expressões indicando o que fazer quando ele encontrar uma expressão de divisão de resto.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseValueExpressionRemainder(string ScopeContext, string FunctionContext, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // Remainder uses the same two-slot layout as Divide, with the same operand order.
                var Remainder = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                    {
                    Description = "Remainder"
                    };
                // LeftExpression must exist, and only its first child is used.
                if (Expression.Element("LeftExpression").HasElements)
                    {
                    try
                        {
                        Remainder.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, Remainder, Expression.Element("LeftExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                if (Expression.Element("RightExpression").HasElements)
                    {
                    try
                        {
                        // The right operand sits in slot 1, which UnparseExpression writes back to
                        // RightExpression.
                        Remainder.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, Remainder, Expression.Element("RightExpression").Elements().First()));
                        }
                    catch (Exception)
                        {
                        NorsaViaMessageBox.ShowExpressionParseError();
                        }
                    }
                // As with the other arithmetic helpers, empty slots remain after reported
                // failures.
                return Remainder;
                }
            //----------------------------------------
            #endregion
            #region Logical Expression

            /// <summary>
            /// Instrumenta o interpretador de expressões XML para saber o que fazer quando ele encontrar uma expressão lógica.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseLogicalExpression(string ScopeContext, string FunctionContext, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // Comparisons take value operands, while And and Or take logical operands.
                // Reaching this method from ParseValueExpression means the name was not one of the
                // value kinds.
                switch (Expression.Name.LocalName)
                    {
                    #region Equal
                    //-----------------------------
                    case "Equal":
                        {
                        // Comparisons use the Value join type and the same Left/Right slot layout
                        // as the arithmetic blocks.
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                            {
                            Description = "Equal\r\nCondition"
                            };
                        // LeftExpression must be present. Only its first child is parsed, and an
                        // empty wrapper leaves slot 0 empty.
                        if (Expression.Element("LeftExpression").HasElements)
                            {
                            try
                                {
                                // Operands go back to ParseValueExpression, so a comparison can
                                // contain arithmetic, calls or even another comparison, since the
                                // value parser falls back to this method.
                                EEWP.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightExpression").HasElements)
                            {
                            try
                                {
                                EEWP.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // Equal is returned with whatever operands parsed. Each failure was
                        // already reported.
                        return EEWP;
                        }
                    //------------------------------
                    #endregion

                    #region Different
                    //--------------------------------
                    case "Different":
                        {
                        // Different differs from Equal only in its label,
                        // "Different\r\nCondition".
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                            {
                            Description = "Different\r\nCondition"
                            };
                        if (Expression.Element("LeftExpression").HasElements)
                            {
                            try
                                {
                                // The left operand is parsed as a value and placed in slot 0.
                                EEWP.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightExpression").HasElements)
                            {
                            try
                                {
                                EEWP.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // Any unparsed side stays as an empty slot.
                        return EEWP;
                        }
                    //--------------------------------
                    #endregion

                    #region Less
                    //---------------------------
                    case "Less":
                        {
                        // Less labels as "Less\r\nCondition" and reads the same two wrappers.
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                            {
                            Description = "Less\r\nCondition"
                            };
                        if (Expression.Element("LeftExpression").HasElements)
                            {
                            try
                                {
                                // Operand order matters for Less: slot 0 is compared against slot
                                // 1.
                                EEWP.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightExpression").HasElements)
                            {
                            try
                                {
                                EEWP.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // The Less block is returned even if an operand failed.
                        return EEWP;
                        }
                    //------------------------------
                    #endregion

                    #region LessOrEqual
                    //----------------------------------
                    case "LessOrEqual":
                        {
                        // LessOrEqual's label spans two lines: "Less Or Equal" and "Condition".
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                            {
                            Description = "Less Or Equal\r\nCondition"
                            };
                        if (Expression.Element("LeftExpression").HasElements)
                            {
                            try
                                {
                                // The left operand is read with the same rules as Equal.
                                EEWP.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightExpression").HasElements)
                            {
                            try
                                {
                                EEWP.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // The block is returned with the operands that parsed.
                        return EEWP;
                        }
                    //----------------------------------
                    #endregion

                    #region Greater
                    //------------------------------
                    case "Greater":
                        {
                        // Greater is built like Less, with the operand order kept.
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                            {
                            Description = "Greater\r\nCondition"
                            };
                        if (Expression.Element("LeftExpression").HasElements)
                            {
                            try
                                {
                                // The left operand goes to slot 0, and a failure here does not
                                // stop the right side.
                                EEWP.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightExpression").HasElements)
                            {
                            try
                                {
                                EEWP.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // Greater is returned with any empty slots left in place.
                        return EEWP;
                        }
                    //------------------------------
                    #endregion

                    #region GreaterOrEqual
                    //-----------------------------------
                    case "GreaterOrEqual":
                        {
                        // GreaterOrEqual follows the same layout, with the label "Greater Or
                        // Equal\r\nCondition".
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Value)
                            {
                            Description = "Greater Or Equal\r\nCondition"
                            };
                        if (Expression.Element("LeftExpression").HasElements)
                            {
                            try
                                {
                                // Only the first child of LeftExpression is parsed.
                                EEWP.SetParameter(0, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightExpression").HasElements)
                            {
                            try
                                {
                                EEWP.SetParameter(1, ParseValueExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightExpression").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // The block is returned after both sides have been tried.
                        return EEWP;
                        }
                    //-----------------------------------
                    #endregion

                    #region PrecedenceCondition
                    //-----------------------------------
                    case "And":
                        {
                        // And and Or use the Logical join type instead of Value, and they read
                        // LeftCondition and RightCondition rather than LeftExpression and
                        // RightExpression.
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Logical)
                            {
                            Description = "And\r\nCondition"
                            };
                        // The LeftCondition wrapper must exist. An empty one leaves the slot
                        // unset.
                        if (Expression.Element("LeftCondition").HasElements)
                            {
                            try
                                {
                                // Operands are parsed with ParseLogicalExpression directly. A
                                // value element such as GetVariable here reaches that method's
                                // default, throws, and is reported, so only comparisons, And, Or,
                                // True and False fit.
                                EEWP.SetParameter(0, ParseLogicalExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftCondition").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightCondition").HasElements)
                            {
                            try
                                {
                                // The right condition follows the same rule. A nested And or Or
                                // recurses through this same switch.
                                EEWP.SetParameter(1, ParseLogicalExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightCondition").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // And is returned with the conditions that parsed.
                        return EEWP;
                        }
                    //-----------------------------------
                    #endregion

                    #region Alternative Condition
                    //---------------------------------
                    case "Or":
                        {
                        // Or uses the same Logical join and condition wrappers as And. Only the
                        // label differs.
                        var EEWP = new ExpressionEditorWithParameters(EEC, Container, new string[] { "Left", "Right" }, Expression, ExpressionEditorJoin.TypeEnum.Logical)
                            {
                            Description = "Or\r\nCondition"
                            };
                        if (Expression.Element("LeftCondition").HasElements)
                            {
                            try
                                {
                                // The left condition must itself be logical, for the same reason
                                // as in And.
                                EEWP.SetParameter(0, ParseLogicalExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("LeftCondition").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        if (Expression.Element("RightCondition").HasElements)
                            {
                            try
                                {
                                EEWP.SetParameter(1, ParseLogicalExpression(ScopeContext, FunctionContext, EEC, EEWP, Expression.Element("RightCondition").Elements().First()));
                                }
                            catch (Exception)
                                {
                                NorsaViaMessageBox.ShowExpressionParseError();
                                }
                            }
                        // Or is returned with empty slots for any conditions that failed.
                        return EEWP;
                        }
                    //---------------------------------
                    #endregion

                    #region True
                    //------------------
                    case "True":
                        // True and False have their own methods that take no context parameters,
                        // because their label never depends on scope.
                        return Parsers.Graphical.ParseLogicalExpressionTrue(EEC, Container, Expression);
                    //------------------
                    #endregion

                    #region False
                    //--------------------- --- -- - -
                    case "False":
                        // False is handled in the same way as True, with its own fixed label.
                        return Parsers.Graphical.ParseLogicalExpressionFalse(EEC, Container, Expression);
                    //--------------------- --- -- - -
                    #endregion

                    #region Default
                    default:
                        // Anything neither value parsing nor logical parsing accepts ends here.
                        // The message says "expression" in both paths.
                        throw new ArgumentOutOfRangeException("'" + Expression.Name.LocalName + "' is not a recognized expression.");
                        #endregion
                    }
                }
            //-------------------------------------------

            /// <summary>
            /// Instrumenta o interpretador de XML indicando o que ele deve fazer quando encontrar uma condição lógica verdadeira 
            /// </summary>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseLogicalExpressionTrue(ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // True has no slots and ignores any child content of the element.
                return new ExpressionEditorNoParameters(EEC, Container, Expression)
                    {
                    Description = "True"
                    };
                }
            //-------------------------------------------

            /// <summary>
            /// Instrumenta o interpretador, indicando oque ele deve fazer ao ler a descrição XML de uma condição lógica falso
            /// </summary>
            /// <param name="EEC"></param>
            /// <param name="Container"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static ExpressionEditorElement ParseLogicalExpressionFalse(ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
                {
                // False likewise has no slots and a fixed label.
                return new ExpressionEditorNoParameters(EEC, Container, Expression)
                    {
                    Description = "False"
                    };
                }
            //------------------------------------------
            #endregion
            /// <summary>
            /// Recebe bloco de instrução em XML e se transforma em descrição para ser posicionada na área de edição.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="FunctionContext"></param>
            /// <param name="Instruction"></param>
            /// <returns></returns>
            public static string GetInstructionDescription(string ScopeContext, string FunctionContext, XElement Instruction)
                {  //Recebe uma instrução de algum código e interpreta

                // Produces the same label text as ParseInstruction for each instruction kind, but
                // returns only the string. No block is built and child instructions are not
                // visited. The label rules in both methods have to be changed together to stay in
                // step.
                switch (Instruction.Name.LocalName)
                    {
                    #region SetVariable
                    //--------------------------------------------------
                    case "SetVariable":
                        {
                        // The Description attribute is required here as in ParseInstruction, and
                        // an empty value switches to the generated label.
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            {
                            Description = Instruction.Attribute("Scope").Value;
                            if (Description == "")
                                Description = "( Local )";
                            else
                                {
                                if (Description == ScopeContext)
                                    Description = "( Global )";
                                }
                            // For example, Variable="Count" with Scope equal to ScopeContext gives
                            // "Set Variable Count\r\n( Global )".
                            Description = "Set Variable " + Instruction.Attribute("Variable").Value + "\r\n" + Description;
                            }
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        return Description;
                        }
                    //--------------------------------------------------
                    #endregion

                    #region Loop
                    //------------------------------------------
                    case "Loop":
                        {
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            Description = "Loop";
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        // Only the Loop's own label is returned. Its Code children do not change
                        // it.
                        return Description;
                        }
                    //------------------------------------------
                    #endregion

                    #region If
                    //------------------------------------------
                    case "If":
                        {
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            Description = "If";
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        // The label does not depend on TruePath or FalsePath content.
                        return Description;
                        }
                    //------------------------------------------
                    #endregion

                    #region Try/Catch
                    //-------------------------------------------------
                    case "TryCatch":
                        {
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            Description = "Try/Catch";
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        // The label does not depend on the Try or Catch content.
                        return Description;
                        }
                    //-------------------------------------------------
                    #endregion

                    #region Return
                    //--------------------------------------------------
                    case "Return":
                        {
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            {
                            Description = "Exit Function";
                            // Any child element adds the "With Value" line, matching the rule used
                            // when building the block.
                            if (Instruction.HasElements)
                                Description += "\r\nWith Value";
                            }
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        return Description;
                        }
                    //--------------------------------------------------
                    #endregion

                    #region Continue
                    //--------------------------------------------------
                    case "Continue":
                        {
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            Description = "Next Step Loop";
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        // Continue's label is "Next Step Loop" unless a Description is given.
                        return Description;
                        }
                    //--------------------------------------------------
                    #endregion

                    #region Break
                    //--------------------------------------------------
                    case "Break":
                        {
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            Description = "Exit Loop";
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        // Break's label is "Exit Loop" unless a Description is given.
                        return Description;
                        }
                    //--------------------------------------------------
                    #endregion

                    #region Call Function
                    //--------------------------------------------------
                    case "CallFunction":
                        {
                        var Description = Instruction.Attribute("Description").Value;
                        if (Description == "")
                            {
                            Description = Instruction.Attribute("Scope").Value;
                            // The scope tests run in the same order as in ParseInstruction:
                            // "View", then the " Functions" suffix, then ScopeContext.
                            if (Description == "View")
                                Description = "( View )";
                            else
                                {
                                if (Description.EndsWith(" Functions"))
                                    Description = "{ " + Description + " }";
                                else
                                    {
                                    if (Description == ScopeContext)
                                        Description = "( Global )";
                                    }
                                }
                            // An empty Scope gives a blank second line, for example "Call Function
                            // Print\r\n".
                            Description = "Call Function " + Instruction.Attribute("Function").Value + "\r\n" + Description;
                            }
                        else
                            Description = Description.Replace(". ", ".\r\n");
                        return Description;
                        }
                    #endregion

                    #region Default
                    default:
                        // Unknown names throw just as in ParseInstruction. This method has no try,
                        // so the caller always receives the exception.
                        throw new ArgumentOutOfRangeException("'" + Instruction.Name.LocalName + "' is not a recognized instruction.");
                        #endregion
                    }
                }
            //------------------------------------------


            /// <summary>
            /// Recebe uma expressão em XML e a converte em uma descrição textual.
            /// </summary>
            /// <param name="ScopeContext"></param>
            /// <param name="Expression"></param>
            /// <returns></returns>
            public static string GetExpressionDescription(string ScopeContext, XElement Expression)
                {
                // Only four kinds are covered. Null, True, False, arithmetic and logical names all
                // throw here, even though ParseValueExpression accepts them.
                switch (Expression.Name.LocalName)
                    {
                    #region Get Variable
                    //--------------------------------------------------
                    case "GetVariable":
                        // This variable is declared in this case section, but all switch sections
                        // share one scope in C#, so the CallFunction section below assigns the
                        // same variable. Removing the declaration here would break that section.
                        string Description = Expression.Attribute("Scope").Value;
                        if (Description == "")
                            Description = "( Local )";
                        else
                            {
                            if (Description == ScopeContext)
                                Description = "( Global )";
                            }
                        // This is the same text the GetVariable block receives when parsed.
                        return "Get Variable " + Expression.Attribute("Variable").Value + "\r\n" + Description;
                    //--------------------------------------------------
                    #endregion

                    #region Call Function
                    //--------------------------------------------------
                    case "CallFunction":
                        // The variable declared in the GetVariable section is reused here with a
                        // new value.
                        Description = Expression.Attribute("Scope").Value;
                        if (Description == "View")
                            Description = "( View )";
                        else
                            {
                            if (Description.EndsWith(" Functions"))
                                Description = "{ " + Description + " }";
                            else
                                {
                                if (Description == ScopeContext)
                                    Description = "( Global )";
                                }
                            }
                        // The text matches the CallFunction expression block's label. Argument
                        // children are not looked at.
                        return "Call Function " + Expression.Attribute("Function").Value + "\r\n" + Description;
                    //--------------------------------------------------
                    #endregion

                    #region Cast
                    //-------------------------------
                    case "Cast":
                        // Only the target type is shown. The inner expression is not described.
                        return "Cast As\r\n" + Expression.Attribute("Type").Value;
                    //-------------------------------
                    #endregion

                    #region Constant
                    //--------------------------------------------------
                    case "Constant":
                        // Constants are framed by Type as in ParseValueExpression, with the Value
                        // shown verbatim.
                        switch (Expression.Attribute("Type").Value)
                            {
                            #region Text
                            case "Text":
                                return "\"" + Expression.Attribute("Value").Value + "\"";
                            #endregion

                            #region Character
                            case "Character":
                                return "'" + Expression.Attribute("Value").Value + "'";
                            #endregion

                            #region Data
                            case "Integer32":
                            case "Integer64":
                            case "Real32":
                            case "Real64":
                                // The four numeric types return the raw Value text.
                                return Expression.Attribute("Value").Value;
                            #endregion

                            #region Default
                            default:
                                // An unknown Type throws an ArgumentException rather than the
                                // ArgumentOutOfRangeException used for unknown names.
                                throw new ArgumentException("Atributo inválido para ValueExpressionConstant.Type!");
                                #endregion
                            }
                    //--------------------------------------------------
                    #endregion

                    #region Default
                    default:
                        // Any expression name outside the four handled kinds throws.
                        throw new ArgumentOutOfRangeException("'" + Expression.Name.LocalName + "' is not a recognized expression.");
                        #endregion
                    }
                }
            //----------------------------------------
            /// <summary>
            /// Recebe um elemento visual de expressão e o converte de volta em XML.
            /// </summary>
            /// <param name="EEE"></param>
            /// <returns></returns>
            public static XElement UnparseExpression(ExpressionEditorElement EEE)
                {
                // Rewrites the block's stored expression element in place from its current
                // parameter blocks, recursing into each slot, and returns that same element.
                switch (EEE.Expression.Name.LocalName)
                    {
                    #region None Parameters
                    //-------------------- -- - -
                    case "Null":
                    case "True":
                    case "False":
                    case "Constant":
                    case "GetVariable":
                        // Leaf kinds have no slots, so their element is returned as it is. Edits
                        // to a constant or variable must already be on that element.
                        return EEE.Expression;
                    //--------------------- -- - -
                    #endregion

                    #region Normal Condition
                    //--------------------------------
                    case "Or":
                        {
                        // RemoveNodes clears the wrapper's child nodes but keeps its attributes.
                        // It has to run before Add, or the old operand would remain next to the
                        // new one.
                        EEE.Expression.Element("LeftCondition").RemoveNodes();
                        // Each slot is unparsed recursively, so a slot must hold an expression block.
                        EEE.Expression.Element("LeftCondition").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightCondition").RemoveNodes();
                        // Slot 1 is written to RightCondition, mirroring how parsing filled it.
                        EEE.Expression.Element("RightCondition").Add(UnparseExpression(EEE.GetParameter(1)));
                        // The Or element keeps its own attributes and name. Only the two condition
                        // wrappers are refreshed.
                        return EEE.Expression;
                        }
                    //----------------------------------
                    #endregion

                    #region Alternative Condition
                    //---------------------------------
                    case "And":
                        {
                        // And is rewritten exactly like Or, through the same two condition
                        // wrappers.
                        EEE.Expression.Element("LeftCondition").RemoveNodes();
                        EEE.Expression.Element("LeftCondition").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightCondition").RemoveNodes();
                        EEE.Expression.Element("RightCondition").Add(UnparseExpression(EEE.GetParameter(1)));
                        // The same element is returned, so the caller's tree already contains the
                        // update.
                        return EEE.Expression;
                        }
                    //--------------------------------
                    #endregion

                    #region Call Function
                    //------------------------------------------
                    case "CallFunction":
                        {
                        // All children are cleared, but the Function and Scope attributes remain,
                        // so the call target is kept while the argument list is rebuilt.
                        EEE.Expression.RemoveNodes();
                        // Arguments are written back in slot order. ParseValueExpression maps
                        // child order to slot index when reading, so the round trip keeps
                        // positions.
                        foreach (ExpressionEditorElement UndefinedExpression in EEE.EnumerateParameters())
                            {
                            EEE.Expression.Add(UnparseExpression(UndefinedExpression));
                            }
                        // A call with no slots comes back as an element with no children.
                        return EEE.Expression;
                        }
                    //------------------------------------------
                    #endregion

                    #region Cast
                    //--------------------------------
                    case "Cast":
                        {
                        // Cast keeps its Type attribute, and all its children are replaced by the
                        // single rewritten operand.
                        EEE.Expression.RemoveNodes();
                        // Only slot 0 is written, matching the single Value slot Cast gets when
                        // parsed.
                        EEE.Expression.Add(UnparseExpression(EEE.GetParameter(0)));
                        return EEE.Expression;
                        }
                    //--------------------------------
                    #endregion

                    #region Different
                    //------------------------------
                    case "Different":
                        {
                        // Comparisons and arithmetic store operands in LeftExpression and
                        // RightExpression, unlike And and Or.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                        }

                    //------------------------------
                    #endregion

                    #region Divide
                    //----------------------------
                    case "Divide":
                        {
                        // Divide writes the dividend from slot 0 and the divisor from slot 1.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                        }
                    //----------------------------
                    #endregion

                    #region Equal
                    //-------------------------
                    case "Equal":
                        {
                        // Equal's two operands are rewritten left then right.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                        }
                    //------------------------
                    #endregion

                    #region Greater
                    //--------------------------
                    case "Greater":
                        {
                        // Greater keeps slot order, so left stays left on save.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                        }
                    //---------------------------
                    #endregion

                    #region GreaterOrEqual
                    //------------------------------
                    case "GreaterOrEqual":
                        {
                        // GreaterOrEqual is handled the same way as Greater.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                        }
                    //-------------------------------
                    #endregion

                    #region Less
                    //--------------------------
                    case "Less":
                        {
                        // Less writes slot 0 to LeftExpression and slot 1 to RightExpression.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                        }
                    //---------------------------
                    #endregion

                    #region LessOrEqual
                    //--------------------------------
                    case "LessOrEqual":
                        // LessOrEqual uses the same wrappers as the other comparisons.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                    //--------------------------------- ----
                    #endregion

                    #region Multiply
                    //-------------------------------
                    case "Multiply":
                        // Multiply writes back both operands in order.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                    //-------------------------------
                    #endregion

                    #region Subtract
                    //------------------------------
                    case "Subtract":
                        // Subtract keeps operand order, which matters for the result.
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                    //------------------------------
                    #endregion

                    #region Sum
                    //--------------------------
                    case "Remainder":
                    // Remainder shares the Sum section because both store their operands in
                    // LeftExpression and RightExpression.
                    case "Sum":
                        EEE.Expression.Element("LeftExpression").RemoveNodes();
                        EEE.Expression.Element("LeftExpression").Add(UnparseExpression(EEE.GetParameter(0)));
                        EEE.Expression.Element("RightExpression").RemoveNodes();
                        EEE.Expression.Element("RightExpression").Add(UnparseExpression(EEE.GetParameter(1)));
                        return EEE.Expression;
                    //--------------------------
                    #endregion

                    #region Default
                    default:
                        // This must gain a case for every new expression kind the parsers accept,
                        // or saving that kind throws.
                        throw new ArgumentOutOfRangeException("'" + EEE.Expression.Name.LocalName + "' is not a recognized expression.");
                        #endregion
                    }
                }
            //------------------------------------------
        }
    }
