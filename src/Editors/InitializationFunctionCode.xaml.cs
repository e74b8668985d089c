/*
 * Edits the initialization function of a scope, stored as an XElement in a list item's ObjectData.
 * The constructor takes a deep copy of that element for undo, fills the variable list from its
 * Variables children and shows its Code children in the view named by the config's CodeView
 * attribute. Border buttons act through a press, capture and release cycle and dispatch on their
 * Tag. Variable add, remove and edit change the live element at once, while Confirm writes the
 * code back. Cancel or a top-level close hands the copy back through RestoreFunctionCode and puts
 * it into the item's ObjectData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using NorsaVia.BaseClasses;
using NorsaVia.Parsers;
using NorsaVia.UserControls;
using NorsaVia.Utils;

namespace NorsaVia.Editors {
    /// <summary>Interaction logic for InitializationFunctionCode.xaml</summary>
    public partial class InitializationFunctionCode: ChildWindowPane, ICodeChildWindowPane, IAddRestoreVariableChildWindowPane, IComponentConnector {
        /// <summary>
        /// Set on MouseDown and cleared on MouseUp or lost capture; MouseUp acts only while it is
        /// set, so a release over a border that was not pressed does nothing.
        /// </summary>
        private bool IsMouseCaptured;
        /// <summary>
        /// Variable edits go straight into the live element, so this copy, taken before any change,
        /// is the only state that a cancel can go back to.
        /// </summary>
        private XElement XEBackup;
        private string ScopeContext;
        private string FunctionContext;
        /// <summary>
        /// Receives XEBackup through RestoreFunctionCode whenever the pane closes without
        /// confirming.
        /// </summary>
        private IAddRestoreOpenFunctionCodeChildWindowPane AROFCCWP;
        /// <summary>
        /// Its ObjectData is the live function element. Every edit reaches it through this item, so
        /// replacing ObjectData with the backup on close redirects any later read.
        /// </summary>
        private OneColumnListItem OCLI;
        private NorsaViaWindow ADPW;
        private bool ReadOnly;
        /// <summary>
        /// Captured once at construction and switched on again at Confirm, so the text is parsed
        /// with the same style it was rendered in.
        /// </summary>
        private string CodeView;
        /// <summary>
        /// Set by the selection handler and used by VEdit and VRemove; it is cleared after a
        /// removal, when the buttons that use it are hidden again.
        /// </summary>
        private OneColumnListItem CurrentFunctionVariableItem;
        /// <summary>
        /// Set by CECScript_OnInstructionSelected and used by FCEdit and FCRemove; cleared together
        /// with hiding those buttons.
        /// </summary>
        private CodeEditorElement CurrentCodeItem;

        /// <param name="Title">The title of the child window pane.</param>
        public InitializationFunctionCode(NorsaViaWindow ADPW, string Title, string ScopeContext, IAddRestoreOpenFunctionCodeChildWindowPane AROFCCWP, OneColumnListItem OCLI, bool ReadOnly) {
            this.InitializeComponent();
            XElement e = (XElement)OCLI.ObjectData;
            // The XElement copy constructor copies the whole subtree, so later edits to e do not
            // reach the backup.
            this.XEBackup = new XElement(e);
            this.ScopeContext = ScopeContext;
            // Fixed value passed to the parsers and to every instruction editor opened from this
            // pane.
            this.FunctionContext = "Initialization";
            this.AROFCCWP = AROFCCWP;
            this.OCLI = OCLI;
            this.ADPW = ADPW;
            this.ReadOnly = ReadOnly;
            this.TBTitle.Text = Title;
            this.PLDetalhes.AddProperty("Name", this.FunctionContext, true);
            LoadFunctionStructure(e);
            // CodeView picks one of three views and only its control is shown. Confirm switches on
            // the same remembered value to know which control to read back. Any value other than
            // the two textual ones means graphical.
            switch(this.CodeView = NorsaViaWindow.ConfigXML.Attribute("CodeView").Value) {
                case "Textual (NorsaVia style)":
                    LoadFunctionCodeTextualNorsaViaStyle(e.Element("Code").Elements());
                    this.TBEditor.Visibility = Visibility.Visible;
                    break;
                case "Textual (C#/Java style)":
                    LoadFunctionCodeTextualCSharpJavaStyle(e.Element("Code").Elements());
                    this.TBEditor.Visibility = Visibility.Visible;
                    break;
                default:
                    LoadFunctionCodeGraphical(e.Element("Code").Elements());
                    this.CECScript.Visibility = Visibility.Visible;
                    break;
            }
        }

        internal override void OnCloseTopLevel() {
            this.AROFCCWP.RestoreFunctionCode(this.XEBackup);
            this.OCLI.ObjectData = this.XEBackup;
        }

        private void LoadFunctionStructure(XElement Function) {
            // Each item is labelled with the ID attribute and carries the variable's XElement
            // itself, so edits made through an item change the function element directly.
            foreach(XElement xe in Function.Element("Variables").Elements()) {
                this.OCLFunctionVariables.AddItem(new OneColumnListItem(xe.Attribute("ID").Value, null, xe));
            }
        }

        private void LoadFunctionCodeGraphical(IEnumerable<XElement> Instructions) {
            foreach(XElement x in Instructions) {
                // Each instruction is parsed on its own; one that throws shows an error and is
                // skipped, and the remaining instructions still load.
                try {
                    this.CECScript.Add(Graphical.ParseInstruction(this.ScopeContext, this.FunctionContext, this.CECScript, null, x));
                }
                catch(Exception) {
                    NorsaViaMessageBox.ShowInstructionParseError();
                }
            }
        }

        private void LoadFunctionCodeTextualNorsaViaStyle(IEnumerable<XElement> Instructions) {
            StringBuilder Code = new StringBuilder();
            bool AddSeparator = false;
            foreach(XElement e in Instructions) {
                // Puts a blank line between instructions but none before the first or after the
                // last; three instructions give two separators.
                if(AddSeparator) {
                    Code.Append("\r\n\r\n");
                }
                else {
                    AddSeparator = true;
                }
                // Renders the instruction into the shared builder at indent level 0.
                TextualNorsaVia.ParseInstruction(Code, 0, e);
            }
            this.TBEditor.Text = Code.ToString();
        }

        private void LoadFunctionCodeTextualCSharpJavaStyle(IEnumerable<XElement> Instructions) {
            StringBuilder Code = new StringBuilder();
            bool AddSeparator = false;
            foreach(XElement e in Instructions) {
                // Same joining as the NorsaVia style: a blank line only between consecutive
                // instructions.
                if(AddSeparator) {
                    Code.Append("\r\n\r\n");
                }
                else {
                    AddSeparator = true;
                }
                TextualCSharpJava.ParseInstruction(Code, 0, e);
            }
            this.TBEditor.Text = Code.ToString();
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e) {
            Border B = (Border)sender;
            B.Background = new SolidColorBrush(Color.FromRgb(0xBC, 0xC7, 0xD8));
            // Capturing sends the MouseUp to this border even if the pointer has left it, so the
            // highlight is always cleared.
            Mouse.Capture((IInputElement)sender);
            this.IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e) {
            if(this.IsMouseCaptured) {
                this.IsMouseCaptured = false;
                // Releasing capture raises LostMouseCapture, which repeats the reset; the flag is
                // already false by then.
                Mouse.Capture(null);
                Border B = (Border)sender;
                B.ClearValue(Border.BackgroundProperty);
                Point XY = Mouse.GetPosition(B);
                // Acts only if the release lands inside the border's bounds. With an ActualWidth
                // of 80, X = 79.9 acts and X = 80 does not, so dragging off the button cancels it.
                if(XY.X >= 0 && XY.Y >= 0 && XY.X < B.ActualWidth && XY.Y < B.ActualHeight) {
                    XElement Old, New;
                    switch(B.Tag.ToString()) {
                        case "Confirm":
                            if(this.ReadOnly) {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // The live Code element; the textual branches replace it whole and the
                            // graphical branch refills it.
                            Old = ((XElement)this.OCLI.ObjectData).Element("Code");
                            switch(this.CodeView) {
                                case "Textual (NorsaVia style)":
                                    New = TextualNorsaVia.Unparse(this.TBEditor.Text);
                                    // Unparse gives null when the text cannot be parsed. The pane
                                    // then stays open, Code is left as it was, and the caret moves
                                    // to PositionOfError.
                                    if(New != null) {
                                        Old.ReplaceWith(New);
                                        CW.Close(this);
                                    }
                                    else {
                                        this.TBEditor.SelectionStart = TextualNorsaVia.PositionOfError;
                                        this.TBEditor.SelectionLength = 0;
                                        this.TBEditor.Focus();
                                    }
                                    break;
                                case "Textual (C#/Java style)":
                                    New = TextualCSharpJava.Unparse(this.TBEditor.Text);
                                    if(New != null) {
                                        Old.ReplaceWith(New);
                                        CW.Close(this);
                                    }
                                    else {
                                        this.TBEditor.SelectionStart = TextualCSharpJava.PositionOfError;
                                        this.TBEditor.SelectionLength = 0;
                                        this.TBEditor.Focus();
                                    }
                                    break;
                                default:
                                    // Clears the Code children but keeps the element, then appends
                                    // each instruction in the order EnumerateInstructions yields
                                    // them.
                                    Old.RemoveNodes();
                                    foreach(CodeEditorElement cee in this.CECScript.EnumerateInstructions()) {
                                        Old.Add(Graphical.UnparseInstruction(cee));
                                    }
                                    CW.Close(this);
                                    break;
                            }
                            break;
                        case "VAdd":
                            if(this.ReadOnly) {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            CW.Open(new FunctionVariable(this.TBTitle.Text + " / New Variable", this));
                            break;
                        case "VRemove":
                            if(this.ReadOnly) {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // The variable is found by its ID in the live Variables element and
                            // removed there, and then the list item is dropped.
                            string ID = ((XElement)this.CurrentFunctionVariableItem.ObjectData).Attribute("ID").Value;
                            ((XElement)this.OCLI.ObjectData).Element("Variables").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).Remove();
                            this.OCLFunctionVariables.RemoveItem(this.CurrentFunctionVariableItem);
                            this.CurrentFunctionVariableItem = null;
                            this.BVEdit.Visibility = Visibility.Collapsed;
                            this.BVRemove.Visibility = Visibility.Collapsed;
                            break;
                        case "Cancel":
                            // Runs the same restore as a top-level close before closing.
                            OnCloseTopLevel();
                            CW.Close(this);
                            break;
                        case "VEdit":
                            // The edit buttons reuse the double-click handlers on the current
                            // selection.
                            OCLFunctionVariables_OnItemDoubleClicked(this.CurrentFunctionVariableItem);
                            break;
                        case "FCEdit":
                            CECScript_OnInstructionDoubleClicked(this.CurrentCodeItem);
                            break;
                        case "FCRemove":
                            if(this.ReadOnly) {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // Removes the instruction only from the graphical editor; the Code XML
                            // changes when Confirm rebuilds it.
                            this.CurrentCodeItem.Remove();
                            this.CurrentCodeItem = null;
                            this.BFCEdit.Visibility = Visibility.Collapsed;
                            this.BFCRemove.Visibility = Visibility.Collapsed;
                            break;
                        default:
                            // A Tag not handled above only shows its text.
                            MessageBox.Show(B.Tag.ToString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Capture can be lost without a MouseUp; resetting the flag and highlight stops a later
        /// release from acting.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, MouseEventArgs e) {
            this.IsMouseCaptured = false;
            Border B = (Border)sender;
            B.ClearValue(Border.BackgroundProperty);
        }

        private void OCLFunctionVariables_OnItemDoubleClicked(OneColumnListItem OCLI) {
            XElement Variable = (XElement)OCLI.ObjectData;
            // The title appends the ID and " [Variable]" to this pane's title. This pane is passed
            // in, and it implements IAddRestoreVariableChildWindowPane.
            CW.Open(new FunctionVariable(this.TBTitle.Text + " / " + Variable.Attribute("ID").Value + " [Variable]", this, OCLI, this.ReadOnly));
        }

        private void OCLFunctionVariables_OnItemSelected(OneColumnListItem OCLI) {
            this.CurrentFunctionVariableItem = OCLI;
            this.BVEdit.Visibility = Visibility.Visible;
            this.BVRemove.Visibility = Visibility.Visible;
        }

        private void CECScript_OnInstructionDoubleClicked(CodeEditorElement CEE) => CW.Open(new FunctionCodeInstruction(this.ADPW, this.TBTitle.Text + " / ", this.ScopeContext, this.FunctionContext, CEE, this.ReadOnly));

        private void CECScript_OnInstructionSelected(CodeEditorElement CEE) {
            this.CurrentCodeItem = CEE;
            this.BFCEdit.Visibility = Visibility.Visible;
            this.BFCRemove.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Adding at a join is refused when read-only; otherwise ADPW.AddInstruction receives this
        /// pane together with the container and join.
        /// </summary>
        private void CECScript_OnJoinDoubleClicked(ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ) {
            if(this.ReadOnly) {
                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                return;
            }
            this.ADPW.AddInstruction(this, CCEE, CEJ);
        }

        #region ICodeChildWindowPane: AddInstruction()
        /// <summary>Opens an editor for the specified instruction, to be added at the indicated point.</summary>
        /// <param name="Instruction">Instruction.</param>
        /// <param name="CCEE">Container control target. Accepted values: non-null references.</param>
        /// <param name="CEJ">Join contained within the target container control. Accepted values: non-null references.</param>
        public void AddInstruction(string Instruction, ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ) => CW.Open(new FunctionCodeInstruction(this.ADPW, this.TBTitle.Text + " / ", this.ScopeContext, this.FunctionContext, Instruction, this.CECScript, CCEE, CEJ));
        #endregion

        #region IAddRestoreVariableChildWindowPane: AddVariable(), RestoreVariable()
        /// <summary>Adds the given variable.</summary>
        /// <param name="Variable">Variable.</param>
        public void AddVariable(XElement Variable) {
            // The list item and the new Variables child are the same XElement, so later edits
            // through the item show in the function.
            this.OCLFunctionVariables.AddItem(new OneColumnListItem(Variable.Attribute("ID").Value, null, Variable));
            ((XElement)this.OCLI.ObjectData).Element("Variables").Add(Variable);
        }

        /// <summary>Restores the original state of a variable.</summary>
        /// <param name="Variable">Variable.</param>
        public void RestoreVariable(XElement Variable) {
            // Read-only panes never change variables, so there is nothing to restore. Otherwise
            // the child whose ID matches the given variable's ID is replaced by it.
            if(!this.ReadOnly) {
                string ID = Variable.Attribute("ID").Value;
                ((XElement)this.OCLI.ObjectData).Element("Variables").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).ReplaceWith(Variable);
            }
        }
        #endregion
    }
}
