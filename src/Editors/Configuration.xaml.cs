/*
 * Shows one editable configuration setting, the code view style, which is stored as the CodeView
 * attribute of the shared NorsaViaWindow.ConfigXML element. Its buttons are Borders whose Tag
 * picks the action. A press captures the mouse and darkens the Border, and a release over that
 * same Border runs the action. Save checks that a style is selected, writes it into the attribute
 * and asks the owning window to persist the configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NorsaVia.Editors
{
    public partial class Configuration : NorsaVia.BaseClasses.ChildWindowPane
    {
        /// <summary>
        /// Set on press and cleared on release or lost capture, so a MouseUp does something only
        /// when it follows a press on a button Border.
        /// </summary>
        bool IsMouseCaptured;
        NorsaViaWindow ADPW;

        /// <summary>
        /// ADPW is kept so that Persist can ask that window to write the configuration out.
        /// </summary>
        public Configuration(NorsaViaWindow ADPW)
        {
            InitializeComponent();

            this.ADPW = ADPW;

            this.TBTitle.Text = "NorsaVia Configuration";

            // The current attribute value seeds the property, and the three strings are the
            // choices that Persist later writes back verbatim.
            PLDetalhes.AddProperty("Code View", NorsaViaWindow.ConfigXML.Attribute("CodeView").Value, new string[] { "Graphical", "Textual (NorsaVia style)", "Textual (C#/Java style)" }, false);
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border B = (Border)sender;
            B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            // Capture sends the later MouseUp to this Border even if the pointer has moved off it.
            Mouse.Capture(sender as Border);
            this.IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                this.IsMouseCaptured = false;
                Mouse.Capture(null);

                Border B = (Border)sender;
                B.ClearValue(Border.BackgroundProperty);

                // The position is relative to B, so the action runs only if the button is released
                // over the Border it was pressed on; releasing outside cancels.
                Point P = Mouse.GetPosition(B);
                if (P.X >= 0 && P.Y >= 0 && P.X < B.ActualWidth && P.Y < B.ActualHeight)
                {
                    switch (B.Tag.ToString())
                    {
                        case "Save":
                            this.Persist();
                            break;
                        case "Close":
                            CW.Close(this);
                            break;
                        default: MessageBox.Show(B.Tag.ToString()); break;
                    }
                }
            }
        }

        /// <summary>
        /// Capture can be taken away without a release, so this resets the pressed look and the
        /// flag.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            this.IsMouseCaptured = false;

            Border B = (Border)sender;
            B.ClearValue(Border.BackgroundProperty);
        }

        private void Persist()
        {
            if (((ComboBox)PLDetalhes.GetProperty("Code View")).SelectedIndex == -1)
            {
                NorsaVia.Utils.NorsaViaMessageBox.ShowEditorValidationError("The 'Code View' property must be specified.");
                return;
            }
            // SelectedItem can be cast to string because the choices were given as strings.
            NorsaViaWindow.ConfigXML.Attribute("CodeView").Value = (string)((ComboBox)PLDetalhes.GetProperty("Code View")).SelectedItem;
            ADPW.PersistConfiguration();
        }
    }
}
