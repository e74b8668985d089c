/*
 * Collects a name, return type and Public flag for a new function. On Confirm it fills a copy of
 * the FunctionCode.xml resource and hands it to the owner's AddFunctionCode. It then closes itself
 * and opens the returned item with OpenFunctionCode. Nothing reaches the owner before Confirm, so
 * Cancel only closes.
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
    /// Asks the name, return type and visibility of a new function of a Library or Behavior, adds
    /// it to the owner and opens it in the function editor.
    /// </summary>
    public partial class NewFunctionCode : ChildWindowPane
    {
        private bool IsMouseCaptured;
        /// <summary>
        /// The owner that stores the new function, lists it and opens it; Behavior passes itself.
        /// </summary>
        private IAddRestoreOpenFunctionCodeChildWindowPane AROFCCWP;

        public NewFunctionCode(string Title, IAddRestoreOpenFunctionCodeChildWindowPane AROFCCWP)
        {
            InitializeComponent();
            this.AROFCCWP = AROFCCWP;
            TBTitle.Text = Title;
            PLDetalhes.AddProperty("Name", "", false);
            // Return types come from Discover.ReturnTypes(), and Public starts unchecked.
            PLDetalhes.AddProperty("Return Type", "", Discover.ReturnTypes(), false);
            PLDetalhes.AddProperty("Public", false, false);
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
                // A release outside the border cancels the click without any action.
                if (P.X >= 0 && P.Y >= 0 && P.X < B.ActualWidth && P.Y < B.ActualHeight)
                {
                    switch (B.Tag.ToString())
                    {
                        case "Confirm":
                            // There is no read-only test here: Behavior refuses FAdd, which opens
                            // this pane, while it lacks its request.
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
                            // The template must carry ID, ReturnType and Public attributes, all
                            // set here without null checks.
                            XElement Function = XElement.Load(Application.GetResourceStream(new Uri("/Resources/FunctionCode.xml", UriKind.Relative)).Stream);
                            Function.Attribute("ID").SetValue(((TextBox)PLDetalhes.GetProperty("Name")).Text);
                            Function.Attribute("ReturnType").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Return Type")).SelectedValue);
                            // IsChecked == true maps an unchecked or indeterminate box to "False".
                            Function.Attribute("Public").SetValue(((CheckBox)PLDetalhes.GetProperty("Public")).IsChecked == true ? "True" : "False");
                            // The owner lists and stores the element and returns the new list
                            // item, which is what OpenFunctionCode needs.
                            OneColumnListItem OCLI = AROFCCWP.AddFunctionCode(Function);
                            // Closed first: the function editor opens in the same child window,
                            // on top of the owner.
                            CW.Close(this);
                            // The editor opens on the owner's list item, so its title and
                            // read-only flag come from the owner exactly as for an existing
                            // function.
                            AROFCCWP.OpenFunctionCode(OCLI);
                            break;
                        case "Cancel":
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
    }
}
