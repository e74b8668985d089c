/*
 * Dialog that creates or edits a function prototype, held as an XML element with ID and ReturnType
 * attributes and one child element per parameter. The two-argument constructor is for creating: on
 * Confirm it fills a copy of an embedded template and hands it to ARFPCWP.AddFunctionPrototype.
 * The constructor that takes an OCLI is for editing: it changes the element in OCLI.ObjectData as
 * the user works, and keeps a deep copy that OnCloseTopLevel writes back to undo those changes.
 * Border elements act as buttons, and parameter dialogs call back into AddParameter and
 * RestoreParameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Linq;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using NorsaVia.Utils;

namespace NorsaVia.Editors
{
    public partial class FunctionPrototype : ChildWindowPane, IAddRestoreParameterChildWindowPane
    {
        /// <summary>
        /// Set when a button border is pressed, and cleared on release or lost capture. A release
        /// does nothing unless this is set.
        /// </summary>
        private bool IsMouseCaptured = false;
        /// <summary>
        /// Deep copy of the edited function, taken before any change, so Cancel can put the
        /// original back.
        /// </summary>
        private XElement XEBackup;
        private IAddRestoreFunctionPrototypeChildWindowPane ARFPCWP;
        private OneColumnListItem OCLI;
        /// <summary>
        /// Blocks Confirm, Add and Remove, and is passed on to parameter dialogs. It stays false in
        /// create mode.
        /// </summary>
        private bool ReadOnly;
        private OneColumnListItem CurrentParameterItem;
            
        public FunctionPrototype(string Title, IAddRestoreFunctionPrototypeChildWindowPane ARFPCWP)
        {
            InitializeComponent();
            this.ARFPCWP = ARFPCWP;
            this.TBTitle.Text = Title;
            this.PLDetalhes.AddProperty("Name", "");
            // Create mode starts with an empty name, and the return-type choices come from
            // Discover.ReturnTypes().
            this.PLDetalhes.AddProperty("Return Type", "", Discover.ReturnTypes());
        }

        public FunctionPrototype(string Title, IAddRestoreFunctionPrototypeChildWindowPane ARFPCWP,
         OneColumnListItem OCLI, bool ReadOnly)
        {
            InitializeComponent();
            XElement Function = ((XElement)OCLI.ObjectData);
            this.XEBackup = new XElement(Function);
            this.ARFPCWP = ARFPCWP;
            this.OCLI = OCLI;
            this.ReadOnly = ReadOnly;
            this.TBTitle.Text = Title;
            this.PLDetalhes.AddProperty("Name", Function.Attribute("ID").Value, true);
            this.PLDetalhes.AddProperty("Return Type", Function.Attribute("ReturnType").Value, Discover.ReturnTypes(), ReadOnly);
            // Each parameter's list item keeps a reference to the live child element, so later
            // edits and removals change the function directly.
            LoadFunctionStructure(Function);
        }

        internal override void OnCloseTopLevel()
        {
            // Only edit mode has a backup. Create mode never changed an existing element, so there
            // is nothing to restore.
            if (OCLI != null)
            {
                ARFPCWP.RestoreFunctionPrototype(XEBackup);
                // Repoints the list item at the restored element so it no longer refers to the
                // edited one.
                OCLI.ObjectData = XEBackup;
            }
        }

        private void LoadFunctionStructure(XElement Function)
        {
            foreach (XElement Parameter in Function.Elements())
            {
                OCLParameters.AddItem(new OneColumnListItem(Parameter.Attribute("ID").Value, null, Parameter));
            }
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border b = (Border)sender;
            b.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            Mouse.Capture((IInputElement)sender);
            IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                IsMouseCaptured = false;
                Mouse.Capture(null);
                Border Button = (Border)sender;
                Button.ClearValue(Border.BackgroundProperty);
                // The position is relative to the border. The action fires only if the release
                // falls inside [0, width) by [0, height), so dragging off the button cancels it.
                // For an 80-wide button, a release at X = 80 is outside.
                Point Position = Mouse.GetPosition(Button);
                if (Position.X >= 0 && Position.Y >= 0 && Position.X < Button.ActualWidth && Position.Y < Button.ActualHeight)
                {
                    switch(Button.Tag.ToString())
                    {
                        case "Confirm":
                            if (ReadOnly) { NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime(); return; }
                            // Only an exactly empty name is rejected; a name of spaces passes.
                            if (((TextBox)PLDetalhes.GetProperty("Name")).Text == "")
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
                                return;
                            }
                            if (((ComboBox)PLDetalhes.GetProperty("Return Type")).SelectedIndex == -1)
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Return Type' property must be specified.");
                                return;
                            }
                            // In edit mode the element was already updated live, so Confirm only
                            // closes the dialog.
                            if (OCLI == null)
                            {
                                XElement Function = XElement.Load(Application.GetResourceStream(new System.Uri("/Resources/FunctionPrototype.xml", System.UriKind.Relative)).Stream);
                                Function.Attribute("ID").SetValue(((TextBox)PLDetalhes.GetProperty("Name")).Text);
                                Function.Attribute("ReturnType").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Return Type")).SelectedValue);
                                // Parameters are appended in list order. In create mode they exist
                                // only in the list items until this point.
                                foreach (OneColumnListItem PI in OCLParameters)
                                {
                                    Function.Add((XElement)PI.ObjectData);
                                }
                                ARFPCWP.AddFunctionPrototype(Function);
                            }
                            CW.Close(this);
                        return;
                        
                        case "Remove":
                            if (ReadOnly) { NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime(); return; }
                            if (OCLI != null)
                            {
                                // The item holds the live function's own parameter element, so
                                // the one selected goes even when IDs repeat.
                                ((XElement)CurrentParameterItem.ObjectData).Remove();
                            }
                            // Nothing is selected after removal, so Edit and Remove stay hidden
                            // until the next selection.
                            OCLParameters.RemoveItem(CurrentParameterItem);
                            CurrentParameterItem = null;
                            BEdit.Visibility = Visibility.Collapsed;
                            BRemove.Visibility = Visibility.Collapsed;
                            return;

                        case "Add": 
                            if (ReadOnly) { NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime(); return; }                          
                            // The parameter dialog gets this pane as its callback, and on confirm
                            // it reaches AddParameter.
                            CW.Open(new FunctionParameter(TBTitle.Text + " / New Parameter", this));
                            return;
                        case "Cancel":
                            // Cancel reverts the live edits before closing.
                            OnCloseTopLevel();
                            CW.Close(this);
                        return;
                        case "Edit":
                            // Edit reuses the double-click path on the selected item.
                            OCLParameters_OnItemDoubleClicked(CurrentParameterItem);
                            return;
                    }

                    // Any tag not handled above is shown in a message box.
                    System.Windows.MessageBox.Show(Button.Tag.ToString());
                }
            }
        }

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Clears the flag so a later release on this border does nothing, and removes the
            // pressed highlight.
            IsMouseCaptured = false;
            Border Button = (Border)sender;
            Button.ClearValue(Border.BackgroundProperty);
        }

        private void OCLParameters_OnItemDoubleClicked(OneColumnListItem OCLI)
        {
            XElement Parameter = (XElement)OCLI.ObjectData;
            // The child title extends this dialog's title with the parameter ID.
            CW.Open(new FunctionParameter(TBTitle.Text + " / " + Parameter.Attribute("ID").Value + " [Parameter]", this, OCLI, ReadOnly));
        }

        private void OCLParameters_OnItemSelected(OneColumnListItem OCLI)
        {
            // Remembers the item that Edit and Remove act on, and shows those buttons.
            this.CurrentParameterItem = OCLI;
            this.BEdit.Visibility = Visibility.Visible;
            this.BRemove.Visibility = Visibility.Visible;
        }

        public void AddParameter(XElement Parameter)
        {
            // The new parameter always joins the list. In edit mode it is also appended to the
            // live function element.
            OCLParameters.AddItem(new OneColumnListItem(Parameter.Attribute("ID").Value, null, Parameter));
            if (OCLI != null)
            {
                ((XElement)OCLI.ObjectData).Add(Parameter);
            }
        }

        public void RestoreParameter(XElement Parameter)
        {
            if (!ReadOnly && OCLI != null)
            {
                // Replaces the first child whose ID matches. If IDs repeat, only the first one is
                // replaced.
                string ID = Parameter.Attribute("ID").Value;
                ((XElement)OCLI.ObjectData).Elements().FirstOrDefault(E => E.Attribute("ID").Value == ID).ReplaceWith(Parameter);
            }
        }

        private void PLDetalhes_OnValueChanged(string PropertyName, object PropertyValue)
        {
            // In create mode changes are not mirrored, because Confirm reads the controls
            // directly.
            if (OCLI != null)
            {
                XElement Function = (XElement)OCLI.ObjectData;
                switch (PropertyName)
                {
                    case "Name": Function.Attribute("ID").SetValue((string)PropertyValue); break;
                    case "Return Type": Function.Attribute("ReturnType").SetValue((string)PropertyValue); break;
                    // Any other property name is shown in a message box.
                    default: System.Windows.MessageBox.Show(PropertyName); break;
                }                
            }
        }
    }
}
