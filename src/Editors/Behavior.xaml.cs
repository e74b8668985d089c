/*
 * Shows a Behavior file in a pane with lists of its Bindings, Variables and Functions, and always
 * puts Initialization first among the functions. The constructor loads the file through
 * FileBroker. It keeps R when the file could be taken and shows only a peeked copy when it could
 * not. Each list item's ObjectData is the very XElement inside that file, so the child editors
 * opened from here change the file in place. Those editors call back through the three interfaces
 * to add new elements or to swap a backup in by ID. R is given up on Close, on Unloaded or in the
 * finalizer, whichever comes first.
 */
namespace NorsaVia.Editors
{
    using NorsaVia.BaseClasses;
    using NorsaVia.UserControls;
    using NorsaVia.Utils;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;

    /// <summary>
    /// Edits a Behavior file: Bindings through FunctionPrototype, Variables through
    /// FunctionVariable, Initialization and Functions as in Library.
    /// </summary>
    public partial class Behavior : ChildWindowPane, IAddRestoreFunctionPrototypeChildWindowPane, IAddRestoreVariableChildWindowPane, IAddRestoreOpenFunctionCodeChildWindowPane
    {
        /// <summary>
        /// Set by a press on a button border and cleared on release or lost capture, so only a
        /// release that follows a press acts as a click.
        /// </summary>
        private bool IsMouseCaptured = false;

        private NorsaViaWindow ADPW;

        /// <summary>
        /// The file name without extension, e.g. "Doors" for Doors.xml; it goes into the title and
        /// is passed to the function editors.
        /// </summary>
        private string Name;

        /// <summary>
        /// Last item selected in each list. The Edit and Remove cases read these, and their buttons
        /// are shown only after a selection has set them, so they are not null when used.
        /// </summary>
        private OneColumnListItem CurrentBindingItem, CurrentVariableItem, CurrentFunctionItem;

        /// <summary>
        /// Null when the file is held elsewhere: the pane is then read-only.
        /// </summary>
        private FileBroker.Request R;

        /// <summary>
        /// Takes the behavior file path from the tree item, as Library does.
        /// </summary>
        public Behavior(NorsaViaWindow ADPW, TreeItem TI)
        {
            InitializeComponent();

            // The tree item's ObjectData is the file's full path, built as folder + name + ".xml"
            // by the main window.
            string BehaviorFile = (string)TI.ObjectData;

            this.ADPW = ADPW;

            Name = Path.GetFileNameWithoutExtension(BehaviorFile);
            TBTitle.Text = Name + " [Behavior]";

            PLDetalhes.AddProperty("Name", Name, true);

            // An empty path skips loading: the lists stay empty and R stays null, so only Close
            // and the Edit buttons act.
            if (BehaviorFile != "")
                LoadDocumentStructure(BehaviorFile);
        }

        /// <summary>
        /// Every release path tests R and then sets it to null, so the file is released at most
        /// once, whichever of Close, Unloaded or this finalizer runs first.
        /// </summary>
        ~Behavior()
        {
            if (R != null)
            {
                R.ReleaseFile();
                R = null;
            }
        }

        private void LoadDocumentStructure(string BehaviorFile)
        {
            // RequestFile gives null when the file is held elsewhere. The pane then shows a peeked
            // copy, and every child editor opens read-only because R == null is passed as its
            // flag.
            R = FileBroker.RequestFile(BehaviorFile);
            XElement File;

            if (R != null)
                File = R.File;
            else
            {
                NorsaViaMessageBox.ShowRequestedFileOpenedExclusively();
                File = FileBroker.PeekFile(BehaviorFile);
            }

            // Items keep the file's own elements rather than copies, so child-editor edits land in
            // R's document. The file needs Bindings, Variables, Initialization and Functions
            // children, and each binding, variable and function needs an ID attribute.
            foreach (XElement B in File.Element("Bindings").Elements())
                OCLBindings.AddItem(new OneColumnListItem(B.Attribute("ID").Value, null, B));

            foreach (XElement V in File.Element("Variables").Elements())
                OCLVariables.AddItem(new OneColumnListItem(V.Attribute("ID").Value, null, V));

            // As in Library, StringData "Initialization" tells the Initialization entry apart.
            OCLFunctions.AddItem(new OneColumnListItem("Initialization", "Initialization", File.Element("Initialization")));

            // Ordinary functions get StringData "", so only the first entry passes the
            // Initialization test.
            foreach (XElement F in File.Element("Functions").Elements())
                OCLFunctions.AddItem(new OneColumnListItem(F.Attribute("ID").Value, "", F));
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border B = (Border)sender;
            B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            // Capture keeps the mouse-up on this border even if the pointer has left it, so the
            // bounds test on release can tell a finished click from a drag away.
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

                // A release outside the border cancels the click: the highlight goes but no action
                // runs.
                if (P.X >= 0 && P.Y >= 0 && P.X < B.ActualWidth && P.Y < B.ActualHeight)
                {
                    string Tag = B.Tag.ToString();
                    // Every action but Close and the Edit ones needs the request; without it the
                    // editors open read-only.
                    if (R == null && Tag != "Close" && !Tag.EndsWith("Edit"))
                    {
                        NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                        return;
                    }
                    switch (Tag)
                    {
                        case "Save":
                            R.Save();
                            break;
                        case "BAdd":
                            CW.Open(new FunctionPrototype(TBTitle.Text + " / New Binding", this));
                            break;
                        // The element is removed from the file first, then its list item. The Edit
                        // and Remove buttons are hidden again because the current item is gone.
                        case "BRemove":
                            ((XElement)CurrentBindingItem.ObjectData).Remove();
                            OCLBindings.RemoveItem(CurrentBindingItem);
                            CurrentBindingItem = null;
                            BBEdit.Visibility = Visibility.Hidden;
                            BBRemove.Visibility = Visibility.Hidden;
                            break;
                        case "VAdd":
                            CW.Open(new FunctionVariable(TBTitle.Text + " / New Variable", this));
                            break;
                        case "VRemove":
                            ((XElement)CurrentVariableItem.ObjectData).Remove();
                            OCLVariables.RemoveItem(CurrentVariableItem);
                            CurrentVariableItem = null;
                            BVEdit.Visibility = Visibility.Hidden;
                            BVRemove.Visibility = Visibility.Hidden;
                            break;
                        case "FAdd":
                            CW.Open(new NewFunctionCode(TBTitle.Text + " / New Function", this));
                            break;
                        case "FRemove":
                            // Remove is collapsed for Initialization.
                            ((XElement)CurrentFunctionItem.ObjectData).Remove();
                            OCLFunctions.RemoveItem(CurrentFunctionItem);
                            CurrentFunctionItem = null;
                            BFEdit.Visibility = Visibility.Hidden;
                            BFRemove.Visibility = Visibility.Hidden;
                            break;
                        case "Close":
                            if (R != null)
                            {
                                R.ReleaseFile();
                                R = null;
                            }
                            CW.Close(this);
                            break;
                        // The Edit buttons reuse the double-click handlers, so they open the same
                        // editors with the same read-only flag.
                        case "BEdit":
                            OCLBindings_OnItemDoubleClicked(CurrentBindingItem);
                            break;
                        case "VEdit":
                            OCLVariables_OnItemDoubleClicked(CurrentVariableItem);
                            break;
                        case "FEdit":
                            OCLFunctions_OnItemDoubleClicked(CurrentFunctionItem);
                            break;
                        default:
                            MessageBox.Show(Tag);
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

        private void OCLBindings_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement B = (XElement)OCLI.ObjectData;
            // The last argument makes the editor read-only while this pane holds no request.
            CW.Open(new FunctionPrototype(TBTitle.Text + " / " + B.Attribute("ID").Value + " [Binding]", this, OCLI, R == null));
        }

        private void OCLBindings_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentBindingItem = OCLI;
            BBEdit.Visibility = Visibility.Visible;
            BBRemove.Visibility = Visibility.Visible;
        }

        private void OCLVariables_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement V = (XElement)OCLI.ObjectData;
            CW.Open(new FunctionVariable(TBTitle.Text + " / " + V.Attribute("ID").Value + " [Variable]", this, OCLI, R == null));
        }

        private void OCLVariables_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentVariableItem = OCLI;
            BVEdit.Visibility = Visibility.Visible;
            BVRemove.Visibility = Visibility.Visible;
        }

        private void OCLFunctions_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            // Initialization opens its own editor. Any other function goes through
            // OpenFunctionCode, the same path NewFunctionCode takes after adding one.
            if (OCLI.StringData == "Initialization")
                CW.Open(new InitializationFunctionCode(ADPW, TBTitle.Text + " / Initialization [Function]", Name, this, OCLI, R == null));
            else
                OpenFunctionCode(OCLI);
        }

        private void OCLFunctions_OnItemSelected(OneColumnListItem OCLI)
        {
            CurrentFunctionItem = OCLI;
            BFEdit.Visibility = Visibility.Visible;
            // Initialization cannot be removed, so its Remove button is collapsed; selecting
            // another function shows it again.
            BFRemove.Visibility = OCLI.StringData == "Initialization" ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Releases the file when the pane leaves the visual tree, even when Close was never
        /// pressed.
        /// </summary>
        private void ChildWindowPane_Unloaded(object sender, RoutedEventArgs e)
        {
            if (R != null)
            {
                R.ReleaseFile();
                R = null;
            }
        }

        /// <summary>
        /// Bindings are kept as FunctionPrototype writes them: ID, ReturnType and the parameters as
        /// direct children.
        /// </summary>
        public void AddFunctionPrototype(XElement Binding)
        {
            // R must be set; BAdd, which leads here, is refused while R is null. The list item and
            // the file hold the same element object.
            OCLBindings.AddItem(new OneColumnListItem(Binding.Attribute("ID").Value, null, Binding));
            R.File.Element("Bindings").Add(Binding);
        }

        /// <summary>
        /// Finds the current binding by the backup's ID and swaps the backup in; First throws when
        /// no binding has that ID. Without R it does nothing.
        /// </summary>
        public void RestoreFunctionPrototype(XElement Binding)
        {
            if (R != null)
            {
                string ID = Binding.Attribute("ID").Value;
                R.File.Element("Bindings").Elements().First(E => E.Attribute("ID").Value == ID).ReplaceWith(Binding);
            }
        }

        /// <summary>
        /// As for bindings, R must be set; VAdd is refused while R is null.
        /// </summary>
        public void AddVariable(XElement Variable)
        {
            OCLVariables.AddItem(new OneColumnListItem(Variable.Attribute("ID").Value, null, Variable));
            R.File.Element("Variables").Add(Variable);
        }

        /// <summary>
        /// Swaps the backup in for the variable with the same ID, and does nothing without R.
        /// </summary>
        public void RestoreVariable(XElement Variable)
        {
            if (R != null)
            {
                string ID = Variable.Attribute("ID").Value;
                R.File.Element("Variables").Elements().First(E => E.Attribute("ID").Value == ID).ReplaceWith(Variable);
            }
        }

        /// <summary>
        /// Returns the new item so the caller can open it in the function editor at once.
        /// </summary>
        public OneColumnListItem AddFunctionCode(XElement Function)
        {
            OneColumnListItem F = new OneColumnListItem(Function.Attribute("ID").Value, "", Function);
            OCLFunctions.AddItem(F);
            R.File.Element("Functions").Add(Function);
            return F;
        }

        public void RestoreFunctionCode(XElement Function)
        {
            if (R != null)
            {
                // An Initialization backup is swapped for the file's Initialization element by
                // element name rather than by ID.
                if (Function.Name.LocalName == "Initialization")
                    R.File.Element("Initialization").ReplaceWith(Function);
                else
                {
                    string ID = Function.Attribute("ID").Value;
                    R.File.Element("Functions").Elements().First(E => E.Attribute("ID").Value == ID).ReplaceWith(Function);
                }
            }
        }

        public void OpenFunctionCode(OneColumnListItem OCLI)
        {
            XElement F = (XElement)OCLI.ObjectData;
            // The read-only flag again follows R, and Name and ADPW are passed on with the title.
            CW.Open(new FunctionCode(ADPW, TBTitle.Text + " / " + F.Attribute("ID").Value + " [Function]", Name, this, OCLI, R == null));
        }
    }
}
