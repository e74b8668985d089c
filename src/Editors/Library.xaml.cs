/*
 * Edits a library file: the constructor takes the library name from the file path and loads the
 * Variables, Initialization and Functions elements into two lists. Write access comes from a
 * FileBroker request held in R. When the file is held exclusively elsewhere, R stays null and the
 * content is only peeked; every editing button then refuses, and child editors are told that no
 * write handle exists. Child editors report back through the Add and Restore methods, which change
 * R.File in memory, and Save writes it out. R is released on Close, on Unload or in the finalizer,
 * whichever comes first.
 */
namespace NorsaVia.Editors
{
    using NorsaVia.BaseClasses;
    using NorsaVia.UserControls;
    using NorsaVia.Utils;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;

    public partial class Library : ChildWindowPane, IAddRestoreOpenFunctionCodeChildWindowPane
    {
        private bool IsMouseCaptured = false;

        private NorsaViaWindow ADPW;

        /// <summary>
        /// The file name without its extension, for example 'Math' for 'Libs/Math.xml'. It appears
        /// in the title and is passed to the function editors.
        /// </summary>
        private string Name;

        /// <summary>
        /// The items last selected in each list; the Edit and Remove buttons read these and are
        /// shown only after a selection.
        /// </summary>
        private OneColumnListItem CurrentVariableItem, CurrentFunctionItem;

        /// <summary>
        /// Write handle on the library file; null means the file was only peeked, was never loaded,
        /// or has already been released.
        /// </summary>
        private FileBroker.Request R;

        public Library(NorsaViaWindow ADPW, TreeItem TI)
        {
            InitializeComponent();

            String LibraryFile = (string)TI.ObjectData;

            this.ADPW = ADPW;

            Name = Path.GetFileNameWithoutExtension(LibraryFile);
            TBTitle.Text = Name + " [Library]";

            PLDetalhes.AddProperty("Name", Name, true);

            // An empty path leaves both lists empty and R null, so every editing action reports
            // the file as read-only.
            if (LibraryFile != "")
                LoadDocumentStructure(LibraryFile);
        }

        ~Library()
        {
            // This is the same release that Close and Unloaded perform; clearing R after releasing
            // keeps the three paths from releasing twice.
            if (R != null)
            {
                R.ReleaseFile();
                R = null;
            }
        }

        private void LoadDocumentStructure(string LibraryFile)
        {
            // A null request is treated as the file being opened exclusively; PeekFile then
            // supplies the content with no write handle.
            R = FileBroker.RequestFile(LibraryFile);
            XElement File;

            if (R != null)
                File = R.File;
            else
            {
                NorsaViaMessageBox.ShowRequestedFileOpenedExclusively();
                File = FileBroker.PeekFile(LibraryFile);
            }

            // The Variables list holds both variables and constants; the element name tells them
            // apart when an item is opened.
            foreach (XElement V in File.Element("Variables").Elements())
                OCLVariables.AddItem(new OneColumnListItem(V.Attribute("ID").Value, null, V));

            // The Initialization entry always comes first and is marked by the StringData
            // 'Initialization'. Selection and double-click use that mark to give it its own editor
            // and to hide Remove.
            OCLFunctions.AddItem(new OneColumnListItem("Initialization", "Initialization", File.Element("Initialization")));

            foreach (XElement F in File.Element("Functions").Elements())
                OCLFunctions.AddItem(new OneColumnListItem(F.Attribute("ID").Value, "", F));
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border B = (Border)sender;
            B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            Mouse.Capture(sender as IInputElement);
            IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                IsMouseCaptured = false;
                Mouse.Capture(null);

                Border B = (Border)sender;
                B.ClearValue(Border.BackgroundProperty);

                Point P = Mouse.GetPosition(B);

                if (P.X >= 0 && P.Y >= 0 && P.X < B.ActualWidth && P.Y < B.ActualHeight)
                {
                    switch (B.Tag.ToString())
                    {
                        case "Save":
                            // Each editing action checks R first, so a peeked file is never saved,
                            // added to or removed from.
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                break;
                            }

                            R.Save();
                            break;
                        case "VVAdd":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                break;
                            }
                            CW.Open(new LibraryVariable(TBTitle.Text + " / New Variable", this));
                            break;
                        case "VCAdd":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                break;
                            }
                            CW.Open(new LibraryConstant(TBTitle.Text + " / New Constant", this));
                            break;
                        case "VRemove":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                break;
                            }
                            string ID = ((XElement)CurrentVariableItem.ObjectData).Attribute("ID").Value;
                            // The element with the selected ID is dropped from the file's
                            // Variables and the item from the list. The selection is then cleared
                            // and Edit and Remove are hidden, because both read
                            // CurrentVariableItem.
                            R.File.Elements("Variables").Elements().FirstOrDefault((XElement E) => E.Attribute("ID").Value == ID).Remove();
                            OCLVariables.RemoveItem(CurrentVariableItem);
                            CurrentVariableItem = null;
                            BVEdit.Visibility = Visibility.Hidden;
                            BVRemove.Visibility = Visibility.Hidden;
                            break;
                        case "FAdd":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                break;
                            }
                            CW.Open(new NewFunctionCode(TBTitle.Text + " / New Function", this));
                            break;
                        case "FRemove":
                            if (R == null)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                break;
                            }
                            string FunctionID = ((XElement)CurrentFunctionItem.ObjectData).Attribute("ID").Value;
                            // Same pattern as variable removal, applied to the Functions element
                            // and CurrentFunctionItem.
                            R.File.Elements("Functions").Elements().FirstOrDefault((XElement E) => E.Attribute("ID").Value == FunctionID).Remove();
                            OCLFunctions.RemoveItem(CurrentFunctionItem);
                            CurrentFunctionItem = null;
                            BFEdit.Visibility = Visibility.Hidden;
                            BFRemove.Visibility = Visibility.Hidden;
                            break;
                        case "Close":
                            // The handle is released and cleared before the pane closes, so
                            // Unloaded and the finalizer later find R null.
                            if (R != null)
                            {
                                R.ReleaseFile();
                                R = null;
                            }
                            CW.Close(this);
                            break;
                        case "VEdit":
                            // The Edit buttons reuse the double-click handlers on the current
                            // selection.
                            OCLVariables_OnItemDoubleClicked(CurrentVariableItem);
                            break;
                        case "FEdit":
                            OCLFunctions_OnItemDoubleClicked(CurrentFunctionItem);
                            break;
                        default:
                            MessageBox.Show(B.Tag.ToString());
                            break;
                    }
                }
            }
        }

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsMouseCaptured = false;
            Border B = (Border)sender;
            B.ClearValue(Border.BackgroundProperty);
        }

        private void OCLVariables_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement V = (XElement)OCLI.ObjectData;

            // A Variable element opens the variable editor and anything else the constant editor.
            // Titles take the form 'Math [Library] / Pi [Constant]', and R == null tells the
            // editor that no write handle exists.
            if (V.Name.LocalName == "Variable")
                CW.Open(new LibraryVariable(TBTitle.Text + " / " + V.Attribute("ID").Value + " [Variable]", this, OCLI, R == null));
            else
                CW.Open(new LibraryConstant(TBTitle.Text + " / " + V.Attribute("ID").Value + " [Constant]", this, OCLI, R == null));
        }

        private void OCLVariables_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentVariableItem = OCLI;
            BVEdit.Visibility = Visibility.Visible;
            BVRemove.Visibility = Visibility.Visible;
        }

        private void OCLFunctions_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement F = (XElement)OCLI.ObjectData;

            // The Initialization entry is recognised by its StringData, not by its element, and
            // gets its own editor.
            if (OCLI.StringData == "Initialization")
                CW.Open(new InitializationFunctionCode(ADPW, TBTitle.Text + " / Initialization [Function]", Name, this, OCLI, R == null));
            else
                CW.Open(new FunctionCode(ADPW, TBTitle.Text + " / " + F.Attribute("ID").Value + " [Function]", Name, this, OCLI, R == null));
        }

        private void OCLFunctions_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentFunctionItem = OCLI;
            BFEdit.Visibility = Visibility.Visible;
            // Remove is collapsed for the Initialization entry so it cannot be deleted, while Edit
            // stays available.
            BFRemove.Visibility = OCLI.StringData == "Initialization" ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Unloading releases the handle just as Close does; the R check makes it do nothing after
        /// Close.
        /// </summary>
        private void ChildWindowPane_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (R != null)
            {
                R.ReleaseFile();
                R = null;
            }
        }

        /// <summary>
        /// The Add methods update both the list and R.File without checking R; the buttons that
        /// open the new-item editors do so only when R is set.
        /// </summary>
        public void AddVariable(XElement Variable)
        {
            OCLVariables.AddItem(new OneColumnListItem(Variable.Attribute("ID").Value, null, Variable));
            R.File.Element("Variables").Add(Variable);
        }

        /// <summary>
        /// Replaces the stored element that has the same ID with the given one; when R is null,
        /// nothing changes.
        /// </summary>
        public void RestoreVariable(XElement Variable)
        {
            if (R != null)
            {
                string ID = Variable.Attribute("ID").Value;
                R.File.Element("Variables").Elements().FirstOrDefault((XElement E) => E.Attribute("ID").Value == ID).ReplaceWith(Variable);
            }
        }

        public void AddConstant(XElement Constant)
        {
            OCLVariables.AddItem(new OneColumnListItem(Constant.Attribute("ID").Value, null, Constant));
            R.File.Element("Variables").Add(Constant);
        }

        public void RestoreConstant(XElement Constant)
        {
            if (R != null)
            {
                string ID = Constant.Attribute("ID").Value;
                R.File.Element("Variables").Elements().FirstOrDefault((XElement E) => E.Attribute("ID").Value == ID).ReplaceWith(Constant);
            }
        }

        /// <summary>
        /// Returns the new list item so the caller can keep it or pass it to OpenFunctionCode.
        /// </summary>
        public OneColumnListItem AddFunctionCode(XElement Function)
        {
            OneColumnListItem F = new OneColumnListItem(Function.Attribute("ID").Value, null, Function);
            OCLFunctions.AddItem(F);
            R.File.Element("Functions").Add(Function);
            return F;
        }

        public void RestoreFunctionCode(XElement Function)
        {
            if (R != null)
            {
                // Initialization is the single child of that name and has no ID to match, so it is
                // replaced directly.
                if (Function.Name.LocalName == "Initialization")
                    R.File.Element("Initialization").ReplaceWith(Function);
                else
                {
                    string ID = Function.Attribute("ID").Value;
                    R.File.Element("Functions").Elements().FirstOrDefault((XElement E) => E.Attribute("ID").Value == ID).ReplaceWith(Function);
                }
            }
        }

        /// <summary>
        /// This always opens the regular function editor, never the Initialization editor, with the
        /// same title form as a double-click.
        /// </summary>
        public void OpenFunctionCode(OneColumnListItem OCLI)
        {
            XElement F = (XElement)OCLI.ObjectData;
            CW.Open(new FunctionCode(ADPW, TBTitle.Text + " / " + F.Attribute("ID").Value + " [Function]", Name, this, OCLI, R == null));
        }
    }
}
