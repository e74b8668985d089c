/*
 * Edits one library variable and has two modes, picked by the constructor. Without a list item it
 * is a creation form: Confirm checks Name and Type, fills a template element from a resource and
 * passes it to the Library's AddVariable. With a list item, each property change is written into
 * the item's XElement as it happens, so Confirm only closes. Cancel or a top-level close then
 * passes a deep copy taken at construction to RestoreVariable and puts it into the item's
 * ObjectData. Border buttons act only when a press is released inside the same border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using NorsaVia.Utils;

namespace NorsaVia.Editors {
    /// <summary>Interaction logic for LibraryVariable.xaml</summary>
    public partial class LibraryVariable: ChildWindowPane, IComponentConnector {
        private bool IsMouseCaptured;
        /// <summary>
        /// Stays null in creation mode; OnCloseTopLevel checks OCLI rather than this field.
        /// </summary>
        private XElement XEBackup;
        private Library L;
        /// <summary>
        /// Null marks creation mode, which Confirm, OnCloseTopLevel and PLDetalhes_OnValueChanged
        /// each test.
        /// </summary>
        private OneColumnListItem OCLI;
        private bool ReadOnly;

        /// <param name="Title">The title of the child window pane.</param>
        public LibraryVariable(string Title, Library L) {
            this.InitializeComponent();
            this.L = L;
            this.TBTitle.Text = Title;
            this.PLDetalhes.AddProperty("Name", "", false);
            this.PLDetalhes.AddProperty("Type", "", Discover.Types(), false);
            this.PLDetalhes.AddProperty("Public", false, false);
        }

        /// <param name="Title">The title of the child window pane.</param>
        public LibraryVariable(string Title, Library L, OneColumnListItem OCLI, bool ReadOnly) {
            this.InitializeComponent();
            XElement e = (XElement)OCLI.ObjectData;
            // Copies the whole element before any property change is written into it.
            this.XEBackup = new XElement(e);
            this.L = L;
            this.OCLI = OCLI;
            this.ReadOnly = ReadOnly;
            this.TBTitle.Text = Title;
            this.PLDetalhes.AddProperty("Name", e.Attribute("ID").Value, true);
            this.PLDetalhes.AddProperty("Type", e.Attribute("Type").Value, Discover.Types(), ReadOnly);
            // Public is stored as the text "True" or "False"; any other value shows unchecked.
            this.PLDetalhes.AddProperty("Public", e.Attribute("Public").Value == "True", ReadOnly);
        }

        internal override void OnCloseTopLevel() {
            // Only edit mode changed an existing element, so only then is there anything to
            // restore.
            if(this.OCLI != null) {
                this.L.RestoreVariable(this.XEBackup);
                this.OCLI.ObjectData = this.XEBackup;
            }
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e) {
            Border B = (Border)sender;
            B.Background = new SolidColorBrush(Color.FromRgb(0xBC, 0xC7, 0xD8));
            Mouse.Capture((IInputElement)sender);
            this.IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e) {
            if(this.IsMouseCaptured) {
                this.IsMouseCaptured = false;
                Mouse.Capture(null);
                Border B = (Border)sender;
                B.ClearValue(Border.BackgroundProperty);
                Point XY = Mouse.GetPosition(B);
                if(XY.X >= 0 && XY.Y >= 0 && XY.X < B.ActualWidth && XY.Y < B.ActualHeight) {
                    switch(B.Tag.ToString()) {
                        case "Confirm":
                            if(this.ReadOnly) {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // Name is checked before Type; the first failure shows a message and
                            // keeps the pane open.
                            if(((TextBox)this.PLDetalhes.GetProperty("Name")).Text == "") {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
                                return;
                            }
                            if(((ComboBox)this.PLDetalhes.GetProperty("Type")).SelectedIndex == -1) {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Type' property must be specified.");
                                return;
                            }
                            if(this.OCLI == null) {
                                // A fresh template is loaded on each Confirm, so every new
                                // variable is its own element. The template needs the ID, Type and
                                // Public attributes, because SetValue is called on them.
                                XElement xe = XElement.Load(Application.GetResourceStream(new Uri("/Resources/LibraryVariable.xml", UriKind.Relative)).Stream);
                                xe.Attribute("ID").SetValue(((TextBox)this.PLDetalhes.GetProperty("Name")).Text);
                                xe.Attribute("Type").SetValue((string)((ComboBox)this.PLDetalhes.GetProperty("Type")).SelectedValue);
                                // IsChecked is a bool?; comparing with true turns an indeterminate
                                // null into "False".
                                xe.Attribute("Public").SetValue(((CheckBox)this.PLDetalhes.GetProperty("Public")).IsChecked == true ? "True" : "False");
                                this.L.AddVariable(xe);
                            }
                            // In edit mode nothing is written here, because every change was
                            // already applied.
                            CW.Close(this);
                            break;
                        case "Cancel":
                            OnCloseTopLevel();
                            CW.Close(this);
                            break;
                        default:
                            MessageBox.Show(B.Tag.ToString());
                            break;
                    }
                }
            }
        }

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e) {
            this.IsMouseCaptured = false;
            Border B = (Border)sender;
            B.ClearValue(Border.BackgroundProperty);
        }

        private void PLDetalhes_OnValueChanged(string PropertyName, object PropertyValue) {
            // Only edit mode writes live; in creation mode the values are read from the controls
            // at Confirm.
            if(this.OCLI != null) {
                XElement xe = (XElement)this.OCLI.ObjectData;
                switch(PropertyName) {
                    case "Name":
                        // The Name property is stored in the ID attribute.
                        xe.Attribute("ID").SetValue((string)PropertyValue);
                        break;
                    case "Type":
                        xe.Attribute("Type").SetValue((string)PropertyValue);
                        break;
                    case "Public":
                        // Uses the same "True"/"False" text that the constructor compares against.
                        xe.Attribute("Public").SetValue((bool)PropertyValue ? "True" : "False");
                        break;
                    default:
                        MessageBox.Show(PropertyName);
                        break;
                }
            }
        }
    }
}
