/*
 * Edits one variable element for an owner that implements IAddRestoreVariableChildWindowPane.
 * Opened without a list item, it collects a name and type, and on Confirm it fills a copy of the
 * FunctionVariable.xml resource and hands it to AddVariable. Opened with an item, it writes each
 * change straight into the item's element and keeps a deep copy. Confirm keeps the changes, while
 * Cancel passes the copy to RestoreVariable and back into the item.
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
    /// Edits a variable of a function, of an Initialization, of a Behavior or of an External: ID
    /// and Type. An optional initial value child is left as it is.
    /// </summary>
    public partial class FunctionVariable : ChildWindowPane
    {
        private bool IsMouseCaptured;
        /// <summary>
        /// Deep copy taken when editing starts; null for a new variable.
        /// </summary>
        private XElement XEBackup;
        private IAddRestoreVariableChildWindowPane ARVCWP;
        /// <summary>
        /// Null for a new variable; OnCloseTopLevel, Confirm and the value handler each use this
        /// null test to choose their mode.
        /// </summary>
        private OneColumnListItem OCLI;
        /// <summary>
        /// Blocks Confirm. Cancel still restores the backup.
        /// </summary>
        private bool ReadOnly;

        public FunctionVariable(string Title, IAddRestoreVariableChildWindowPane ARVCWP)
        {
            InitializeComponent();
            this.ARVCWP = ARVCWP;
            TBTitle.Text = Title;
            PLDetalhes.AddProperty("Name", "", false);
            // Type choices come from Discover.Types(), which is not the value-type list
            // LibraryConstant offers.
            PLDetalhes.AddProperty("Type", "", Discover.Types(), false);
        }

        /// <summary>
        /// Edits go straight into OCLI.ObjectData; the deep copy is what Cancel puts back.
        /// </summary>
        public FunctionVariable(string Title, IAddRestoreVariableChildWindowPane ARVCWP, OneColumnListItem OCLI, bool ReadOnly)
        {
            InitializeComponent();
            XElement Variable = (XElement)OCLI.ObjectData;
            XEBackup = new XElement(Variable);
            this.ARVCWP = ARVCWP;
            this.OCLI = OCLI;
            this.ReadOnly = ReadOnly;
            TBTitle.Text = Title;
            // Name is passed true, the value Type gets when the pane is read-only, so the ID stays
            // as loaded and RestoreVariable can find the element by it.
            PLDetalhes.AddProperty("Name", Variable.Attribute("ID").Value, true);
            PLDetalhes.AddProperty("Type", Variable.Attribute("Type").Value, Discover.Types(), ReadOnly);
        }

        /// <summary>
        /// The backup goes both to the owner's RestoreVariable and into the item's ObjectData, so
        /// list and owner point at one element again. A new variable changed nothing, so there is
        /// nothing to undo.
        /// </summary>
        internal override void OnCloseTopLevel()
        {
            if (OCLI != null)
            {
                ARVCWP.RestoreVariable(XEBackup);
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
                            // The read-only test comes first, so a read-only pane never adds or
                            // keeps anything through Confirm.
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
                            // SelectedIndex -1 means no type has been chosen.
                            if (((ComboBox)PLDetalhes.GetProperty("Type")).SelectedIndex == -1)
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Type' property must be specified.");
                                return;
                            }
                            // An edited variable already holds its changes; a new one is built here.
                            if (OCLI == null)
                            {
                                // The template must carry ID and Type attributes, since both are
                                // set without a null check.
                                XElement Variable = XElement.Load(Application.GetResourceStream(new Uri("/Resources/FunctionVariable.xml", UriKind.Relative)).Stream);
                                Variable.Attribute("ID").SetValue(((TextBox)PLDetalhes.GetProperty("Name")).Text);
                                Variable.Attribute("Type").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Type")).SelectedValue);
                                // The owner both lists and stores the new element; Behavior does
                                // this only while it holds its file.
                                ARVCWP.AddVariable(Variable);
                            }
                            CW.Close(this);
                            break;
                        case "Cancel":
                            // Cancel undoes the live edits before closing. For a new variable it
                            // only closes.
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
        /// Only an existing variable is changed live; a new one's values are read at Confirm.
        /// </summary>
        private void PLDetalhes_OnValueChanged(string PropertyName, object PropertyValue)
        {
            if (OCLI != null)
            {
                XElement Variable = (XElement)OCLI.ObjectData;
                switch (PropertyName)
                {
                    case "Name":
                        Variable.Attribute("ID").SetValue((string)PropertyValue);
                        break;
                    case "Type":
                        Variable.Attribute("Type").SetValue((string)PropertyValue);
                        break;
                    default:
                        MessageBox.Show(PropertyName);
                        break;
                }
            }
        }
    }
}
