/*
 * Edits one constant of a Library. Without a list item, it builds a new constant from the
 * LibraryConstant.xml resource on Confirm and passes it to L.AddConstant. With an item, it writes
 * every change straight into the item's element and keeps a deep copy. Cancel passes that copy to
 * L.RestoreConstant and puts it back as the item's ObjectData. Public is stored as the text True
 * or False, and a read-only pane refuses Confirm.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using NorsaVia.Utils;

namespace NorsaVia.Editors
{
    /// <summary>
    /// Edits a constant of a Library: ID, Type, Value and Public.
    /// </summary>
    public partial class LibraryConstant : ChildWindowPane
    {
        private bool IsMouseCaptured;
        /// <summary>
        /// Deep copy of the constant taken at open; null for a new constant.
        /// </summary>
        private XElement XEBackup;
        private Library L;
        /// <summary>
        /// Null for a new constant; every branch in this pane chooses between adding and live
        /// editing by this test.
        /// </summary>
        private OneColumnListItem OCLI;
        /// <summary>
        /// Refuses Confirm and locks Type, Value and Public; Cancel still restores.
        /// </summary>
        private bool ReadOnly;

        public LibraryConstant(string Title, Library L)
        {
            InitializeComponent();
            this.L = L;
            TBTitle.Text = Title;
            PLDetalhes.AddProperty("Name", "", false);
            // Only value types are offered for a constant, from Discover.ValueTypes().
            PLDetalhes.AddProperty("Type", "", Discover.ValueTypes(), false);
            PLDetalhes.AddProperty("Value", "", false);
            PLDetalhes.AddProperty("Public", false, false);
        }

        /// <summary>
        /// Edits go straight into OCLI.ObjectData; the deep copy is what Cancel puts back.
        /// </summary>
        public LibraryConstant(string Title, Library L, OneColumnListItem OCLI, bool ReadOnly)
        {
            InitializeComponent();
            XElement Constant = (XElement)OCLI.ObjectData;
            XEBackup = new XElement(Constant);
            this.L = L;
            this.OCLI = OCLI;
            this.ReadOnly = ReadOnly;
            TBTitle.Text = Title;
            // Name is passed true, the value the other fields take when read-only, so the ID stays
            // as loaded while the constant is edited.
            PLDetalhes.AddProperty("Name", Constant.Attribute("ID").Value, true);
            PLDetalhes.AddProperty("Type", Constant.Attribute("Type").Value, Discover.ValueTypes(), ReadOnly);
            PLDetalhes.AddProperty("Value", Constant.Attribute("Value").Value, ReadOnly);
            // Any Public text other than exactly "True", such as "true" or "False", shows the box
            // unchecked.
            PLDetalhes.AddProperty("Public", Constant.Attribute("Public").Value == "True", ReadOnly);
        }

        /// <summary>
        /// Puts the backup into L through RestoreConstant and into the item's ObjectData, so both
        /// refer to one element again. A new constant had nothing changed.
        /// </summary>
        internal override void OnCloseTopLevel()
        {
            if (OCLI != null)
            {
                L.RestoreConstant(XEBackup);
                OCLI.ObjectData = XEBackup;
            }
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border B = (Border)sender;
            B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            Mouse.Capture(B);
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
                        case "Confirm":
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            if (((TextBox)PLDetalhes.GetProperty("Name")).Text == "")
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
                                return;
                            }
                            if (((ComboBox)PLDetalhes.GetProperty("Type")).SelectedIndex == -1)
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Type' property must be specified.");
                                return;
                            }
                            // An edited constant already holds its changes; a new one is built here.
                            if (OCLI == null)
                            {
                                // The template must have ID, Type, Value and Public attributes,
                                // each set without a null check. Only Name and Type are validated,
                                // so Value is taken as typed, empty included.
                                XElement Constant = XElement.Load(Application.GetResourceStream(new Uri("/Resources/LibraryConstant.xml", UriKind.Relative)).Stream);
                                Constant.Attribute("ID").SetValue(((TextBox)PLDetalhes.GetProperty("Name")).Text);
                                Constant.Attribute("Type").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Type")).SelectedValue);
                                Constant.Attribute("Value").SetValue(((TextBox)PLDetalhes.GetProperty("Value")).Text);
                                // IsChecked is a nullable bool and only true gives "True", so an
                                // indeterminate box is stored as "False".
                                Constant.Attribute("Public").SetValue(((CheckBox)PLDetalhes.GetProperty("Public")).IsChecked == true ? "True" : "False");
                                L.AddConstant(Constant);
                            }
                            CW.Close(this);
                            break;
                        case "Cancel":
                            // For a new constant OCLI is null, so this only closes; nothing was
                            // added yet.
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

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsMouseCaptured = false;
            Border B = (Border)sender;
            B.ClearValue(Border.BackgroundProperty);
        }

        /// <summary>
        /// Only an existing constant is changed live; a new one's values are read at Confirm.
        /// </summary>
        private void PLDetalhes_OnValueChanged(string PropertyName, object PropertyValue)
        {
            if (OCLI != null)
            {
                XElement Constant = (XElement)OCLI.ObjectData;
                switch (PropertyName)
                {
                    case "Name":
                        Constant.Attribute("ID").SetValue((string)PropertyValue);
                        break;
                    case "Type":
                        Constant.Attribute("Type").SetValue((string)PropertyValue);
                        break;
                    case "Value":
                        Constant.Attribute("Value").SetValue((string)PropertyValue);
                        break;
                    case "Public":
                        // The check box reports a bool, which is stored as the same True/False
                        // text the edit constructor compares against.
                        Constant.Attribute("Public").SetValue((bool)PropertyValue ? "True" : "False");
                        break;
                    default:
                        MessageBox.Show(PropertyName);
                        break;
                }
            }
        }
    }
}
