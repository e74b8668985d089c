/*
 * Opens a native definition file as a pane that lists function prototypes, taken from the direct
 * children of an XML root held through FileBroker. Loading, the Border press, capture and release
 * button handling, read-only behaviour when the broker grants no request, and file release on
 * Close, Unloaded or finalization follow the same pattern as the External pane. This pane has a
 * single function list. Function dialogs report back through AddFunctionPrototype and
 * RestoreFunctionPrototype, which edit both the list and the document root.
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
    /// Interaction logic for Native.xaml
    /// </summary>
    public partial class Native : ChildWindowPane, IAddRestoreFunctionPrototypeChildWindowPane
    {
        /// <summary>
        /// Set on a toolbar press and cleared on release or capture loss. Handle_MouseUp acts only
        /// while it is set.
        /// </summary>
        bool IsMouseCaptured;
        string Name;
        OneColumnListItem CurrentFunctionItem;
        /// <summary>
        /// Broker request for the document. Null means no path was given, the file was refused, or
        /// it was already released, and every edit is then refused.
        /// </summary>
        FileBroker.Request R;

        public Native(TreeItem TI)
        {
            InitializeComponent();
            string DocumentFile = (string)TI.ObjectData;
            Name = Path.GetFileNameWithoutExtension(DocumentFile);
            TBTitle.Text = Name + " [Native]";

            PLDetalhes.AddProperty("Name", Name, true);

            // An empty path leaves R null and the list empty, so the pane refuses every edit.
            if (DocumentFile != "") LoadDocumentStructure(DocumentFile);
        }

        /// <summary>
        /// Final release point. Close and Unloaded null R first, so the file is released once.
        /// </summary>
        ~Native()
        {
            if (R != null)
            {
                R.ReleaseFile();
                R = null;
            }
        }
        
        private void LoadDocumentStructure(string NativeFile)
        {
            R = FileBroker.RequestFile(NativeFile);

            XElement X;

            // If the broker refuses the file, the user is warned and a peeked copy is shown. R
            // stays null, which blocks later edits.
            if (R != null) X = R.File;
            else
            {
                NorsaViaMessageBox.ShowRequestedFileOpenedExclusively();
                X = FileBroker.PeekFile(NativeFile);
            }

            // Every direct child of the root is taken as a function. Its ID attribute becomes the
            // label and the element itself is stored as ObjectData.
            foreach (XElement E in X.Elements())
            {
                OCLFunctions.AddItem(new OneColumnListItem(E.Attribute("ID").Value, "Function", E));
            }
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border BSender = (Border)sender;

            BSender.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));

            // Captures the mouse so the release is routed to this Border even off its bounds.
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

                // Acts only when the release lands inside the Border. On a 60 by 20 Border,
                // releasing at (30, -2) fails Y >= 0 and cancels the click.
                if (Pos.X >= 0 && Pos.Y >= 0 && Pos.X < BSender.ActualWidth && Pos.Y < BSender.ActualHeight)
                {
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

                        case "Add":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                            }
                            else
                            {
                                // Opens a blank prototype dialog, which reports back through
                                // AddFunctionPrototype.
                                CW.Open(new FunctionPrototype(TBTitle.Text + " / New Function", this));
                            }
                            break;

                        case "Remove":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                            }
                            else
                            {
                                // Removes the root child whose ID matches the selected item, drops
                                // the list item and hides Edit and Remove until the next
                                // selection.
                                string ID = ((XElement)CurrentFunctionItem.ObjectData).Attribute("ID").Value;
                                R.File.Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).Remove();
                                OCLFunctions.RemoveItem(CurrentFunctionItem);
                                CurrentFunctionItem = null;
                                BEdit.Visibility = Visibility.Collapsed;
                                BRemove.Visibility = Visibility.Collapsed;
                            }
                            break;

                        case "Close":
                            // Releases the file before closing so that Unloaded and the finalizer
                            // find R null.
                            if (R != null)
                            {
                                R.ReleaseFile();
                                R = null;
                            }
                            CW.Close(this);
                            break;

                        case "Edit":
                            OCLFunctions_OnItemDoubleClicked(CurrentFunctionItem);
                            break;

                        default:
                            // Unrecognised Tags are shown in a message box.
                            MessageBox.Show(BSender.Tag.ToString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Capture loss, including the release in Handle_MouseUp, resets the flag and the
        /// highlight.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsMouseCaptured = false;

            Border BSender = (Border)sender;
            BSender.ClearValue(Control.BackgroundProperty);
        }

        #region Events

        private void OCLFunctions_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement X = (XElement)OCLI.ObjectData;
            // Opens the prototype editor on the item and tells it whether R is null.
            CW.Open(new FunctionPrototype(TBTitle.Text + " / " + X.Attribute("ID").Value + " [Function]", this, OCLI, R == null));
        }

        private void OCLFunctions_OnItemSelected(OneColumnListItem OCLI)
        {
            // Stores the selection for Edit and Remove and makes those buttons visible.
            CurrentFunctionItem = OCLI;
            BEdit.Visibility = Visibility.Visible;
            BRemove.Visibility = Visibility.Visible;
        }

        private void ChildWindowPane_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (R != null)
            {
                R.ReleaseFile();
                R = null;
            }
        }

        #endregion

        public void AddFunctionPrototype(XElement Function)
        {
            OCLFunctions.AddItem(new OneColumnListItem(Function.Attribute("ID").Value, null, Function));
            // Adds the new element to the list and directly under the document root, since this
            // format has no Functions container.
            R.File.Add(Function);
        }

        public void RestoreFunctionPrototype(XElement Function)
        {
            // Replaces the root child that has the same ID when the file is held, and otherwise
            // does nothing.
            if (R != null)
            {
                string ID = Function.Attribute("ID").Value;
                R.File.Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).ReplaceWith(Function);
            }
        }
    }
}
