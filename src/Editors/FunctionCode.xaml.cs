/*
 * Edits one function held as an XML element: its name, return type and visibility, its variable
 * and parameter lists, and its code. The code shows either as graphical instruction blocks or as
 * text in one of two textual styles, chosen by the CodeView setting. The constructor keeps a deep
 * copy of the element. Variable, parameter and property edits go straight into the live element
 * held by OCLI, while code edits reach it only when Confirm succeeds. Cancel and OnCloseTopLevel
 * hand the copy back so the caller can restore the function as it was, and child panes for
 * variables, parameters and instructions are opened from here.
 */
namespace NorsaVia.Editors
{
    using NorsaVia.BaseClasses;
    using NorsaVia.Parsers;
    using NorsaVia.UserControls;
    using NorsaVia.Utils;
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Linq;

    public partial class FunctionCode : ChildWindowPane, ICodeChildWindowPane, IAddRestoreVariableChildWindowPane, IAddRestoreParameterChildWindowPane
    {
        /// <summary>
        /// Set by Handle_MouseDown and cleared on mouse-up or lost capture, so a button Border acts
        /// only after a press that was handled here.
        /// </summary>
        bool IsMouseCaptured;
        /// <summary>
        /// Deep copy of the function element taken before any edit; OnCloseTopLevel gives it back
        /// to undo the changes made in this pane.
        /// </summary>
        XElement XEBackup;
        /// <summary>
        /// Passed unchanged to instruction parsing and to instruction editor panes.
        /// </summary>
        string ScopeContext;
        /// <summary>
        /// The function's ID attribute as read in the constructor; used with ScopeContext for
        /// instruction parsing and instruction editors.
        /// </summary>
        string FunctionContext;
        IAddRestoreOpenFunctionCodeChildWindowPane AROFCCWP;
        /// <summary>
        /// The list item whose ObjectData is the live function element; every add, remove, restore
        /// and property change writes to that element.
        /// </summary>
        OneColumnListItem OCLI;
        /// <summary>
        /// Window used to start adding an instruction and passed to each instruction editor pane.
        /// </summary>
        NorsaViaWindow ADPW;
        /// <summary>
        /// When true, each handler that changes the function shows a read-only message and returns;
        /// edit panes are still opened, but they receive this flag.
        /// </summary>
        bool ReadOnly;
        /// <summary>
        /// The Code View the pane was loaded with; Confirm reads back the control of this view.
        /// </summary>
        string CodeView;

        /// <summary>
        /// Last items selected in each list, set by the OnItemSelected handlers that also reveal
        /// the matching Edit and Remove buttons; the Edit and Remove actions rely on the selection
        /// these hold.
        /// </summary>
        OneColumnListItem CurrentFunctionParameterItem;
        OneColumnListItem CurrentFunctionVariableItem;
        CodeEditorElement CurrentCodeItem;

        /// <summary>
        /// Reads the function element from OCLI.ObjectData, so that item must already hold an
        /// element with ID, ReturnType and Public attributes and Variables, Parameters and Code
        /// children.
        /// </summary>
        public FunctionCode(NorsaViaWindow ADPW, string Title, string ScopeContext, IAddRestoreOpenFunctionCodeChildWindowPane AROFCCWP, OneColumnListItem OCLI, bool ReadOnly)
        {
            InitializeComponent();

            XElement XEFunction = (XElement)OCLI.ObjectData;

            // The XElement copy constructor copies the whole subtree, so later edits to the live
            // element leave this backup untouched.
            XEBackup = new XElement(XEFunction);
            this.ScopeContext = ScopeContext;
            this.FunctionContext = XEFunction.Attribute("ID").Value;
            this.AROFCCWP = AROFCCWP;
            this.OCLI = OCLI;
            this.ADPW = ADPW;
            this.ReadOnly = ReadOnly;

            TBTitle.Text = Title;
            // Name is added with a third argument of true, while the other two properties receive
            // ReadOnly; changes to any of them arrive in PLDetalhes_OnValueChanged.
            PLDetalhes.AddProperty("Name", FunctionContext, true);
            PLDetalhes.AddProperty("Return Type", XEFunction.Attribute("ReturnType").Value, Discover.ReturnTypes(), ReadOnly);
            // Only the exact string "True" shows as set; PLDetalhes_OnValueChanged writes back
            // "True" or "False".
            PLDetalhes.AddProperty("Public", XEFunction.Attribute("Public").Value == "True", ReadOnly);

            LoadFunctionStructure(XEFunction);

            // Confirm switches on this same remembered view, so the case strings there must match
            // these.
            switch (CodeView = NorsaViaWindow.ConfigXML.Attribute("CodeView").Value)
            {
                // Each branch fills and reveals only one of the two editors: TBEditor for the
                // textual styles, CECScript for graphical.
                case "Textual (NorsaVia style)":
                    LoadFunctionCodeTextualNorsaViaStyle(XEFunction.Element("Code").Elements());
                    TBEditor.Visibility = Visibility.Visible;
                    break;
                case "Textual (C#/Java style)":
                    LoadFunctionCodeTextualCSharpJavaStyle(XEFunction.Element("Code").Elements());
                    TBEditor.Visibility = Visibility.Visible;
                    break;
                default: // Graphical is the default
                    LoadFunctionCodeGraphical(XEFunction.Element("Code").Elements());
                    CECScript.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Gives the caller the backup and makes the list item point at it, so the element edited
        /// here is dropped and the function returns to its state at construction. Cancel calls this
        /// before closing.
        /// </summary>
        override internal void OnCloseTopLevel()
        {
            AROFCCWP.RestoreFunctionCode(XEBackup);
            OCLI.ObjectData = XEBackup;
        }

        /// <summary>
        /// The list items wrap the function's own child elements rather than copies, so edits made
        /// through an item's ObjectData change the function's XML in place.
        /// </summary>
        void LoadFunctionStructure(XElement Function)
        {
            foreach (XElement XEVariable in Function.Element("Variables").Elements())
                OCLFunctionVariables.AddItem(new OneColumnListItem(XEVariable.Attribute("ID").Value, null, XEVariable));

            foreach (XElement XEParameter in Function.Element("Parameters").Elements())
                OCLFunctionParameters.AddItem(new OneColumnListItem(XEParameter.Attribute("ID").Value, null, XEParameter));
        }

        void LoadFunctionCodeGraphical(IEnumerable<XElement> Instructions)
        {
            // Each instruction is parsed on its own; one that throws shows a parse error and is
            // skipped while the rest still load.
            foreach (XElement XEInstruction in Instructions)
            {
                try
                {
                    CECScript.Add(Graphical.ParseInstruction(ScopeContext, FunctionContext, CECScript, null, XEInstruction));
                }
                catch (Exception)
                {
                    NorsaViaMessageBox.ShowInstructionParseError();
                }
            }
        }

        void LoadFunctionCodeTextualNorsaViaStyle(IEnumerable<XElement> Instructions)
        {
            System.Text.StringBuilder Builder = new System.Text.StringBuilder();
            // Cross is false only before the first instruction, so separators go between
            // instructions: three instructions give two blank-line breaks and no trailing one.
            bool Cross = false;
            foreach (XElement XEInstruction in Instructions)
            {
                if (Cross)
                    Builder.Append("\r\n\r\n");
                else
                    Cross = true;
                TextualNorsaVia.ParseInstruction(Builder, 0, XEInstruction);
            }
            TBEditor.Text = Builder.ToString();
        }

        /// <summary>
        /// Same layout as the NorsaVia style, a blank line between top-level instructions, but
        /// formatted by TextualCSharpJava.
        /// </summary>
        void LoadFunctionCodeTextualCSharpJavaStyle(IEnumerable<XElement> Instructions)
        {
            System.Text.StringBuilder Builder = new System.Text.StringBuilder();
            bool Cross = false;
            foreach (XElement XEInstruction in Instructions)
            {
                if (Cross)
                    Builder.Append("\r\n\r\n");
                else
                    Cross = true;
                TextualCSharpJava.ParseInstruction(Builder, 0, XEInstruction);
            }
            TBEditor.Text = Builder.ToString();
        }

        #region Handlers

        /// <summary>
        /// The pressed Border turns a light blue-grey and captures the mouse, so the matching
        /// mouse-up arrives here even if the pointer has left it.
        /// </summary>
        private void Handle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Border source = (Border)sender;
            source.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(188, 199, 216));
            System.Windows.Input.Mouse.Capture(sender as Border);
            IsMouseCaptured = true;
        }

        /// <summary>
        /// Works like a button click: the action runs only if the press was handled here and the
        /// pointer is released inside the Border's bounds; releasing outside just restores the
        /// look.
        /// </summary>
        private void Handle_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                IsMouseCaptured = false;
                // Releasing capture raises LostMouseCapture, which clears the flag and background
                // again; the flag is already cleared first here.
                System.Windows.Input.Mouse.Capture(null);

                Border source = (Border)sender;
                // ClearValue drops the local highlight so the background from the style or markup
                // shows again.
                source.ClearValue(Border.BackgroundProperty);
                System.Windows.Point position = System.Windows.Input.Mouse.GetPosition(source);

                // The position is relative to the Border, so inside means 0 ≤ X < ActualWidth and
                // 0 ≤ Y < ActualHeight; a 100-wide Border accepts X of 99.9 but not 100.
                if (position.X >= 0 && position.Y >= 0 && position.X < source.ActualWidth && position.Y < source.ActualHeight)
                {
                    // The Tag names the action. Changing actions check ReadOnly first; Cancel and
                    // the Edit actions do not, since the panes they open receive ReadOnly
                    // themselves.
                    switch (source.Tag.ToString())
                    {
                        case "Confirm":
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // Read from OCLI rather than the constructor's local, since the list
                            // item's element is where every edit of this pane lives.
                            XElement XECode = ((XElement)OCLI.ObjectData).Element("Code");
                            switch (CodeView)
                            {
                                case "Textual (NorsaVia style)":
                                    {
                                        // Unparse gives null when the text fails to parse; the
                                        // pane then stays open with the caret at PositionOfError
                                        // so the text can be corrected.
                                        XElement XE = TextualNorsaVia.Unparse(TBEditor.Text);
                                        if (XE != null)
                                        {
                                            // The parsed element takes the place of the whole Code
                                            // element inside the function; the pane closes only on
                                            // this success path.
                                            XECode.ReplaceWith(XE);
                                            CW.Close(this);
                                        }
                                        else
                                        {
                                            TBEditor.SelectionStart = TextualNorsaVia.PositionOfError;
                                            TBEditor.SelectionLength = 0;
                                            TBEditor.Focus();
                                        }
                                    }
                                    break;
                                case "Textual (C#/Java style)":
                                    {
                                        XElement XE = TextualCSharpJava.Unparse(TBEditor.Text);
                                        if (XE != null)
                                        {
                                            XECode.ReplaceWith(XE);
                                            CW.Close(this);
                                        }
                                        else
                                        {
                                            TBEditor.SelectionStart = TextualCSharpJava.PositionOfError;
                                            TBEditor.SelectionLength = 0;
                                            TBEditor.Focus();
                                        }
                                    }
                                    break;
                                default: // Graphical is the default
                                    // Graphical code is rebuilt from scratch: the old instruction
                                    // nodes are removed and each instruction CECScript enumerates
                                    // is unparsed and appended in order.
                                    XECode.RemoveNodes();
                                    foreach (CodeEditorElement CEE in CECScript.EnumerateInstructions())
                                        XECode.Add(Graphical.UnparseInstruction(CEE));
                                    CW.Close(this);
                                    break;
                            }
                            break;
                        case "VAdd":
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // Opens a new-variable pane and passes this pane, which implements
                            // AddVariable and RestoreVariable.
                            CW.Open(new FunctionVariable(this.TBTitle.Text + " / New Variable", this));
                            break;
                        case "VRemove":
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // Finds the function's first Variables child with the selected item's
                            // ID and removes it from the XML before removing the list item;
                            // CurrentFunctionVariableItem must be set.
                            string IDV = ((XElement)CurrentFunctionVariableItem.ObjectData).Attribute("ID").Value;
                            ((XElement)OCLI.ObjectData).Element("Variables").Elements().FirstOrDefault(E => E.Attribute("ID").Value == IDV).Remove();

                            OCLFunctionVariables.RemoveItem(CurrentFunctionVariableItem);

                            // Clearing the selection and hiding Edit and Remove keeps them from
                            // acting on the item just removed.
                            CurrentFunctionVariableItem = null;
                            BVEdit.Visibility = Visibility.Hidden;
                            BVRemove.Visibility = Visibility.Hidden;
                            break;
                        case "PAdd":
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            CW.Open(new FunctionParameter(this.TBTitle.Text + " / New Parameter", this));
                            break;
                        case "PRemove":
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            string IDP = ((XElement)CurrentFunctionParameterItem.ObjectData).Attribute("ID").Value;
                            ((XElement)OCLI.ObjectData).Element("Parameters").Elements().FirstOrDefault(E => E.Attribute("ID").Value == IDP).Remove();

                            OCLFunctionParameters.RemoveItem(CurrentFunctionParameterItem);

                            CurrentFunctionParameterItem = null;
                            BPEdit.Visibility = Visibility.Hidden;
                            BPRemove.Visibility = Visibility.Hidden;
                            break;
                        // Undoes every edit made in this pane through OnCloseTopLevel, then
                        // closes.
                        case "Cancel":
                            OnCloseTopLevel();
                            CW.Close(this);
                            break;
                        case "VEdit":
                            OCLFunctionVariables_OnItemDoubleClicked(CurrentFunctionVariableItem);
                            break;
                        case "PEdit":
                            OCLFunctionParameters_OnItemDoubleClicked(CurrentFunctionParameterItem);
                            break;
                        case "FCEdit":
                            CECScript_OnInstructionDoubleClicked(CurrentCodeItem);
                            break;
                        case "FCRemove":
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // Removes the selected block from the graphical editor only; the
                            // function's Code element changes when Confirm rebuilds it.
                            CurrentCodeItem.Remove();
                            CurrentCodeItem = null;
                            BFCEdit.Visibility = Visibility.Hidden;
                            BFCRemove.Visibility = Visibility.Hidden;
                            break;
                        // Any unmatched Tag is shown in a message box.
                        default:
                            MessageBox.Show(source.Tag.ToString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reached whenever capture is lost, including through the Capture(null) in Handle_MouseUp,
        /// so a highlight does not stay after an interrupted press.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IsMouseCaptured = false;
            ((Border)sender).ClearValue(Border.BackgroundProperty);
        }

        #endregion

        /// <summary>
        /// The parameter OCLI hides the field of the same name, so here it is the clicked parameter
        /// item, not the function's item; the title becomes "&lt;pane title&gt; / &lt;ID&gt;
        /// [Parameter]". PEdit calls this with the current selection.
        /// </summary>
        void OCLFunctionParameters_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement XEParameter = (XElement)OCLI.ObjectData;
            CW.Open(new FunctionParameter(this.TBTitle.Text + " / " + XEParameter.Attribute("ID").Value + " [Parameter]", this, OCLI, ReadOnly));
        }

        /// <summary>
        /// Shows Edit and Remove only once a parameter is chosen; PEdit and PRemove use the item
        /// kept here.
        /// </summary>
        void OCLFunctionParameters_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentFunctionParameterItem = OCLI;

            BPEdit.Visibility = Visibility.Visible;
            BPRemove.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// As with parameters, OCLI here is the clicked variable item; VEdit calls this with the
        /// current selection.
        /// </summary>
        void OCLFunctionVariables_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement XEVariable = (XElement)OCLI.ObjectData;
            CW.Open(new FunctionVariable(this.TBTitle.Text + " / " + XEVariable.Attribute("ID").Value + " [Variable]", this, OCLI, ReadOnly));
        }

        void OCLFunctionVariables_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentFunctionVariableItem = OCLI;

            BVEdit.Visibility = Visibility.Visible;
            BVRemove.Visibility = Visibility.Visible;
        }

        #region ICodeChildWindowPane Members

        /// <summary>
        /// Also used by FCEdit with the selected block; the instruction pane receives ReadOnly and
        /// both contexts.
        /// </summary>
        void CECScript_OnInstructionDoubleClicked(CodeEditorElement CEE)
        {
            CW.Open(new FunctionCodeInstruction(ADPW, this.TBTitle.Text + " / ", ScopeContext, FunctionContext, CEE, ReadOnly));
        }

        void CECScript_OnInstructionSelected(CodeEditorElement CEE)
        {
            CurrentCodeItem = CEE;

            BFCEdit.Visibility = Visibility.Visible;
            BFCRemove.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Inserting at a join is blocked when read-only; otherwise the window receives this pane
        /// together with the container and join.
        /// </summary>
        void CECScript_OnJoinDoubleClicked(ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ)
        {
            if (ReadOnly)
            {
                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                return;
            }
            ADPW.AddInstruction(this, CCEE, CEJ);
        }

        /// <summary>
        /// Opens an editor for a new instruction from the given instruction string, placed at the
        /// given container and join, with CECScript as the editor it works in.
        /// </summary>
        public void AddInstruction(string Instruction, ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ)
        {
            CW.Open(new FunctionCodeInstruction(ADPW, this.TBTitle.Text + " / ", ScopeContext, FunctionContext, Instruction, CECScript, CCEE, CEJ));
        }
        #endregion

        #region IAddRestoreVariableChildWindowPane Members
        /// <summary>
        /// Adds the list item first and then appends the element to the live Variables, so the list
        /// and the XML hold the same element; Cancel undoes the add through the backup.
        /// </summary>
        public void AddVariable(XElement Variable)
        {
            OCLFunctionVariables.AddItem(new OneColumnListItem(Variable.Attribute("ID").Value, null, Variable));
            ((XElement)OCLI.ObjectData).Element("Variables").Add(Variable);
        }

        /// <summary>
        /// When not read-only, swaps the function's first variable whose ID matches the supplied
        /// element's ID for that element; an entry with that ID must already exist.
        /// </summary>
        public void RestoreVariable(XElement Variable)
        {
            if (!ReadOnly)
            {
                string ID = Variable.Attribute("ID").Value;
                ((XElement)OCLI.ObjectData).Element("Variables").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).ReplaceWith(Variable);
            }
        }
        #endregion

        #region IAddRestoreParameterChildWindowPane Members

        /// <summary>
        /// Same as AddVariable, for the Parameters list and element.
        /// </summary>
        public void AddParameter(XElement Parameter)
        {
            OCLFunctionParameters.AddItem(new OneColumnListItem(Parameter.Attribute("ID").Value, null, Parameter));
            ((XElement)OCLI.ObjectData).Element("Parameters").Add(Parameter);
        }

        /// <summary>
        /// Same as RestoreVariable, for Parameters; matching uses the supplied element's ID.
        /// </summary>
        public void RestoreParameter(XElement Parameter)
        {
            if (!ReadOnly)
            {
                string ID = Parameter.Attribute("ID").Value;
                ((XElement)OCLI.ObjectData).Element("Parameters").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).ReplaceWith(Parameter);
            }
        }
        #endregion

        #region PLDetalhes Handlers
        /// <summary>
        /// Writes each change straight into the live function element, so Cancel and
        /// OnCloseTopLevel undo it along with the rest; an unknown property name is shown in a
        /// message box.
        /// </summary>
        private void PLDetalhes_OnValueChanged(string PropertyName, object PropertyValue)
        {
            XElement XEFunction = (XElement)OCLI.ObjectData;
            switch (PropertyName)
            {
                case "Name":
                    XEFunction.Attribute("ID").SetValue((string)PropertyValue);
                    break;
                case "Public":
                    XEFunction.Attribute("Public").SetValue((bool)PropertyValue ? "True" : "False");
                    break;
                case "Return Type":
                    XEFunction.Attribute("ReturnType").SetValue((string)PropertyValue);
                    break;
                default:
                    MessageBox.Show(PropertyName);
                    break;
            }
        }
        #endregion
    }
}
