/*
 * Opens an external definition file as an editable pane that lists its variables and function
 * prototypes from an XML document held through FileBroker. The constructor loads the file. If the
 * broker grants no request, the file is only peeked, and every editing path checks the null
 * request to refuse changes. Toolbar Borders act as buttons through a press, capture and release
 * sequence, and the Tag picks the action. Child dialogs call back through AddVariable,
 * RestoreVariable, AddFunctionPrototype and RestoreFunctionPrototype to change both the lists and
 * the document. The file is released on Close, on Unloaded or in the finalizer, whichever comes
 * first.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Windows.Input;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using System.Collections.Generic;
using System.IO;
using NorsaVia.Utils;

namespace NorsaVia.Editors
{
    /// <summary>
    /// Interaction logic for External.xaml
    /// </summary>
    public partial class External : ChildWindowPane, IAddRestoreVariableChildWindowPane, IAddRestoreFunctionPrototypeChildWindowPane
    {
        /// <summary>
        /// Set when a toolbar Border is pressed and cleared on release or on capture loss.
        /// Handle_MouseUp acts only while it is set.
        /// </summary>
        bool IsMouseCaptured;
        string Name;
        OneColumnListItem CurrentVariableItem, CurrentFunctionItem;
        /// <summary>
        /// Broker request that holds the open document. It is null when no path was given, when the
        /// broker refused the file, or after release, and the editing actions treat null as
        /// read-only.
        /// </summary>
        FileBroker.Request R;

        public External(TreeItem TI)
        {
            InitializeComponent();
            string DocumentFile = (string)TI.ObjectData;
            Name = Path.GetFileNameWithoutExtension(DocumentFile);
            TBTitle.Text = Name + " [External]";

            PLDetalhes.AddProperty("Name", Name, true);

            // With an empty path nothing is loaded, the lists stay empty and R stays null, so the
            // pane refuses every edit.
            if (DocumentFile != "") LoadDocumentStructure(DocumentFile);
        }

        /// <summary>
        /// This is the last of three release points, after Close and Unloaded. Each one checks R
        /// and then nulls it, so the file is released once.
        /// </summary>
        ~External()
        {
            if (R != null)
            {
                R.ReleaseFile();
                R = null;
            }
        }
        
        private void LoadDocumentStructure(string ExternalFile)
        {
            R = FileBroker.RequestFile(ExternalFile);

            XElement X;

            // When the broker returns no request, the user is told the file is opened exclusively
            // and a peeked copy fills the lists. Because R stays null, later saves and edits are
            // refused.
            if (R != null) X = R.File;
            else
            {
                NorsaViaMessageBox.ShowRequestedFileOpenedExclusively();
                X = FileBroker.PeekFile(ExternalFile);
            }

            // Expects the root to have Variables and Functions children. Each list item shows the
            // ID attribute and keeps the XElement itself as ObjectData, which the later lookups by
            // ID and the editors read.
            foreach (XElement E in X.Element("Variables").Elements())
            {
                OCLVariables.AddItem(new OneColumnListItem(E.Attribute("ID").Value, null, E));
            }

            foreach (XElement E in X.Element("Functions").Elements())
            {
                OCLFunctions.AddItem(new OneColumnListItem(E.Attribute("ID").Value, null, E));
            }
        }


        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border BSender = (Border)sender;

            // Highlights the pressed Border. The highlight is cleared again on release or on
            // capture loss.
            BSender.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));

            // Capturing makes the release arrive here even if the pointer has moved off the
            // Border.
            Mouse.Capture((IInputElement)sender);

            IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                IsMouseCaptured = false;
                Mouse.Capture(null);

                Border BSender = (Border)sender;
                BSender.ClearValue(Control.BackgroundProperty);

                System.Windows.Point Pos = Mouse.GetPosition(BSender);

                // The action fires only if the release is inside the Border. For an 80 by 24
                // Border, a release at (85, 10) fails X < 80 and does nothing, so dragging off
                // cancels the click.
                if (Pos.X >= 0 && Pos.Y >= 0 && Pos.X < BSender.ActualWidth && Pos.Y < BSender.ActualHeight)
                {
                    // The Border's Tag names the action. Every branch except Close, VEdit, FEdit
                    // and the default first requires R to be set.
                    switch (BSender.Tag.ToString())
                    {
                        case "Save":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                            }
                            else
                            {
                                R.Save();
                            }
                            break;

                        case "VAdd":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                            }
                            else
                            {
                                // Opens a blank variable dialog. It is expected to return its
                                // result through AddVariable, which writes to R.File.
                                CW.Open(new FunctionVariable(TBTitle.Text + " / New Variable", this));
                            }
                            break;

                        case "VRemove":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                            }
                            else
                            {
                                // Finds the document element by the selected item's ID and removes
                                // it. Then it drops the list item and hides Edit and Remove until
                                // the next selection.
                                string ID = ((XElement)CurrentVariableItem.ObjectData).Attribute("ID").Value;
                                R.File.Elements("Variables").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).Remove();
                                OCLVariables.RemoveItem(CurrentVariableItem);
                                CurrentVariableItem = null;
                                VEdit.Visibility = Visibility.Collapsed;
                                VRemove.Visibility = Visibility.Collapsed;
                            }
                            break;

                        case "FAdd":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                            }
                            else
                            {
                                CW.Open(new FunctionPrototype(TBTitle.Text + " / New Function", this));
                            }
                            break;

                        case "FRemove":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                            }
                            else
                            {
                                // Does the same removal for functions, matching by ID inside the
                                // Functions element.
                                string ID = ((XElement)CurrentFunctionItem.ObjectData).Attribute("ID").Value;
                                R.File.Elements("Functions").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).Remove();
                                OCLFunctions.RemoveItem(CurrentFunctionItem);
                                CurrentFunctionItem = null;
                                FEdit.Visibility = Visibility.Collapsed;
                                FRemove.Visibility = Visibility.Collapsed;
                            }
                            break;

                        case "Close":
                            // Releases the file before the pane closes. Nulling R keeps Unloaded
                            // and the finalizer from releasing it again.
                            if (R != null)
                            {
                                R.ReleaseFile();
                                R = null;
                            }
                            CW.Close(this);
                            break;

                        case "VEdit":
                            OCLVariables_OnItemDoubleClicked(CurrentVariableItem);
                            break;

                        case "FEdit":
                            OCLFunctions_OnItemDoubleClicked(CurrentFunctionItem);
                            break;

                        default:
                            // A Tag with no matching case is shown in a plain message box.
                            MessageBox.Show(BSender.Tag.ToString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when capture is lost, including through Mouse.Capture(null) in Handle_MouseUp.
        /// Clearing the flag and the highlight means a release after the loss does nothing.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsMouseCaptured = false;

            Border BSender = (Border)sender;
            BSender.ClearValue(Control.BackgroundProperty);
        }
        
        #region Events

        private void OCLVariables_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement X = (XElement)OCLI.ObjectData;
            // Builds a title such as "Lib [External] / Count [Variable]". It passes the item and
            // whether R is null, so the dialog can tell that the file is not held.
            CW.Open(new FunctionVariable(TBTitle.Text + " / " + X.Attribute("ID").Value + " [Variable]", this, OCLI, R == null));
        }

        private void OCLVariables_OnItemSelected(OneColumnListItem OCLI)
        {
            // Remembers the selection for the VEdit and VRemove actions and shows those buttons.
            CurrentVariableItem = OCLI;
            VEdit.Visibility = Visibility.Visible;
            VRemove.Visibility = Visibility.Visible;
        }

        private void OCLFunctions_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement X = (XElement)OCLI.ObjectData;
            CW.Open(new FunctionPrototype(TBTitle.Text + " / " + X.Attribute("ID").Value + " [Function]", this, OCLI, R == null));
        }

        private void OCLFunctions_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentFunctionItem = OCLI;
            FEdit.Visibility = Visibility.Visible;
            FRemove.Visibility = Visibility.Visible;
        }

        private void ChildWindowPane_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Releases the file when the pane leaves the visual tree, if Close has not already
            // done so.
            if (R != null) 
            {
                R.ReleaseFile();
                R = null;
            }
        }

        #endregion

        /// <summary>
        /// Appends the new element both to the list and to the Variables element of the held
        /// document. VAdd opens the dialog that leads here only when R is set.
        /// </summary>
        public void AddVariable(XElement Variable)
        {
            OCLVariables.AddItem(new OneColumnListItem(Variable.Attribute("ID").Value, null, Variable));
            R.File.Element("Variables").Add(Variable);
        }

        public void RestoreVariable(XElement Variable)
        {
            // Swaps the document element that has the same ID for the given one. Nothing happens
            // while the file is not held.
            if (R != null)
            {
                string ID = Variable.Attribute("ID").Value;
                R.File.Element("Variables").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).ReplaceWith(Variable);
            }
        }

        public void AddFunctionPrototype(XElement Function)
        {
            // Appends to the function list and to the Functions element, mirroring AddVariable.
            OCLFunctions.AddItem(new OneColumnListItem(Function.Attribute("ID").Value, null, Function));
            R.File.Element("Functions").Add(Function);
        }

        public void RestoreFunctionPrototype(XElement Function)
        {
            // Replaces the function element that has a matching ID in Functions, but only when the
            // file is held.
            if (R != null)
            {
                string ID = Function.Attribute("ID").Value;
                R.File.Element("Functions").Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).ReplaceWith(Function);
            }
        }
    }
}
