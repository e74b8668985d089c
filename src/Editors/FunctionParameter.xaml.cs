/*
 * Dialog pane that either creates a new function parameter or edits an existing one stored as an
 * XElement in a list item. In edit mode, each property change is written straight into the live
 * element. A deep copy taken at construction is handed back through RestoreParameter on cancel or
 * top-level close. The Confirm and Cancel buttons are plain Borders whose mouse-down, mouse-up and
 * lost-capture handlers together act like a push button, choosing the action by the Border's Tag.
 */
namespace NorsaVia.Editors
{
    using NorsaVia.BaseClasses;
    using NorsaVia.UserControls;
    using NorsaVia.Utils;
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;

    public partial class FunctionParameter : ChildWindowPane
    {
        /// <summary>
        /// Set on mouse-down over a button Border and cleared on release or lost capture, so a
        /// mouse-up only acts after a press that began on a button.
        /// </summary>
        private bool IsMouseCaptured;
        /// <summary>
        /// Deep copy of the parameter element taken before any edit; it stays null in add mode.
        /// </summary>
        private XElement XEBackup;
        private IAddRestoreParameterChildWindowPane ARPCWP;
        /// <summary>
        /// The list item being edited; null means add mode, and that decides what confirm, cancel
        /// and value changes do.
        /// </summary>
        private OneColumnListItem OCLI;
        private bool ReadOnly;

        /// <summary>
        /// Add mode: both properties start empty and editable, and OCLI stays null.
        /// </summary>
        public FunctionParameter(string Title, IAddRestoreParameterChildWindowPane ARPCWP)
        {
            this.InitializeComponent();
            this.ARPCWP = ARPCWP;
            this.TBTitle.Text = Title;
            this.PLDetalhes.AddProperty("Name", "", false);
            this.PLDetalhes.AddProperty("Type", "", Discover.Types(), false);
        }

        public FunctionParameter(string Title, IAddRestoreParameterChildWindowPane ARPCWP, OneColumnListItem OCLI, bool ReadOnly)
        {
            this.InitializeComponent();
            XElement objectData = (XElement) OCLI.ObjectData;
            // The copy must be taken here, because later value changes mutate objectData itself
            // and the original values would otherwise be lost.
            this.XEBackup = new XElement(objectData);
            this.ARPCWP = ARPCWP;
            this.OCLI = OCLI;
            this.ReadOnly = ReadOnly;
            this.TBTitle.Text = Title;
            this.PLDetalhes.AddProperty("Name", objectData.Attribute("ID").Value, true);
            this.PLDetalhes.AddProperty("Type", objectData.Attribute("Type").Value, Discover.Types(), ReadOnly);
        }

        internal override void OnCloseTopLevel()
        {
            if (this.OCLI != null)
            {
                // Undoes live edits: the backup replaces the parameter in the owner and becomes
                // the item's data again. In add mode nothing has been written yet, so nothing is
                // restored.
                this.ARPCWP.RestoreParameter(this.XEBackup);
                this.OCLI.ObjectData = this.XEBackup;
            }
        }

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            this.IsMouseCaptured = false;
            Border border = (Border) sender;
            border.ClearValue(Control.BackgroundProperty);
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border) sender;
            border.Background = new SolidColorBrush(Color.FromRgb(0xbc, 0xc7, 0xd8));
            // Capturing keeps the mouse-up routed to this Border even if the pointer has left it
            // meanwhile.
            Mouse.Capture((IInputElement) sender);
            this.IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                this.IsMouseCaptured = false;
                Mouse.Capture(null);
                Border element = (Border) sender;
                element.ClearValue(Control.BackgroundProperty);
                Point point = Mouse.GetPosition(element);
                // A release only counts as a click inside the Border's bounds; releasing at X =
                // -3, for example, just clears the highlight, like a cancelled button press.
                if ((((point.X >= 0.0) && (point.Y >= 0.0)) && (point.X < element.ActualWidth)) && (point.Y < element.ActualHeight))
                {
                    string str;
                    if ((str = element.Tag.ToString()) != null)
                    {
                        switch (str)
                        {
                            case "Confirm":
                                if (this.ReadOnly)
                                {
                                    NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                    return;
                                }
                                if (((TextBox) this.PLDetalhes.GetProperty("Name")).Text == "")
                                {
                                    NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
                                    return;
                                }
                                if (((ComboBox) this.PLDetalhes.GetProperty("Type")).SelectedIndex == -1)
                                {
                                    NorsaViaMessageBox.ShowEditorValidationError("The 'Type' property must be specified.");
                                    return;
                                }
                                // In edit mode the element was already updated through
                                // PLDetalhes_OnValueChanged, so confirming just closes and keeps
                                // those changes.
                                if (this.OCLI == null)
                                {
                                    // Add mode builds a fresh element from the bundled template,
                                    // which must carry ID and Type attributes, fills them from the
                                    // form and passes it to the owner.
                                    XElement parameterXMLTemplate = XElement.Load(Application.GetResourceStream(new Uri("/Resources/FunctionParameter.xml", UriKind.Relative)).Stream);
                                    parameterXMLTemplate.Attribute("ID").SetValue(((TextBox) this.PLDetalhes.GetProperty("Name")).Text);
                                    parameterXMLTemplate.Attribute("Type").SetValue((string) ((ComboBox) this.PLDetalhes.GetProperty("Type")).SelectedValue);
                                    this.ARPCWP.AddParameter(parameterXMLTemplate);
                                }
                                CW.Close(this);
                                return;

                            case "Cancel":
                                // Restores the backup before closing so that edits made in this
                                // pane are discarded.
                                this.OnCloseTopLevel();
                                CW.Close(this);
                                return;
                        }
                    }
                    // A Tag matching neither case falls through to here and its text is shown.
                    MessageBox.Show(element.Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Keeps the XML in step with the property list while the user edits; in add mode nothing
        /// is written and the values are only read on Confirm. The Name property maps to the ID
        /// attribute.
        /// </summary>
        private void PLDetalhes_OnValueChanged(string PropertyName, object PropertyValue)
        {
            if (this.OCLI != null)
            {
                XElement objectData = (XElement) this.OCLI.ObjectData;
                switch (PropertyName)
                {
                    case "Name":
                        objectData.Attribute("ID").SetValue((string) PropertyValue);
                        return;

                    case "Type":
                        objectData.Attribute("Type").SetValue((string) PropertyValue);
                        return;
                }
                MessageBox.Show(PropertyName);
            }
        }
    }
}
