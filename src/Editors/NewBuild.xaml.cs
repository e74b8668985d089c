/*
 * Dialog that collects an ID, folder, platform and namespace for a new build. On Confirm it checks
 * that the first three are set, fills a copy of the embedded Build.xml template, passes it to
 * ADPW.AddBuild, saves through ADPW.PersistProject and closes. Border elements act as buttons:
 * pressing captures the mouse, and a release inside the border runs the action named by its Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml.Linq;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using NorsaVia.Utils;

namespace NorsaVia.Editors
{
    public partial class NewBuild
    {
        private bool IsMouseCaptured = false;
        /// <summary>
        /// Window that receives the new build and saves the project.
        /// </summary>
        NorsaViaWindow ADPW;

        public NewBuild(NorsaViaWindow ADPW)
        {
            InitializeComponent();
            this.ADPW = ADPW;
            this.PLDetalhes.AddProperty("ID", "");
            this.PLDetalhes.AddProperty("Folder", "");
            // Fixed platform list. The chosen string is stored as-is in the Platform attribute.
            this.PLDetalhes.AddProperty("Platform", "", new string[] {"Android 2.1 Or Later", "Android 3.0 Or Later", 
                    "Windows Mobile", "Windows Phone", "iPhone", "iPad", "Windows (Forms)", "Windows (WPF)"});
            // Namespace/Package is optional and is not checked on Confirm.
            this.PLDetalhes.AddProperty("Namespace/Package", "");
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border b = (Border)sender;
            b.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            // Capturing the mouse lets this border receive the release even if the pointer has
            // moved off it.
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
                Point Position = Mouse.GetPosition(Button);
                // The action fires only if the release lies within [0, width) by [0, height) of
                // the border, so dragging away cancels it.
                if (Position.X >= 0 && Position.Y >= 0 && Position.X < Button.ActualWidth && Position.Y < Button.ActualHeight)
                {
                    switch (Button.Tag.ToString())
                    {
                        case "Confirm":
                            // Only exactly empty text is rejected.
                            if (((TextBox)PLDetalhes.GetProperty("ID")).Text == "")
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'ID' property must be specified.");
                                return;
                            }
                            if (((TextBox)PLDetalhes.GetProperty("Folder")).Text == "")
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Folder' property must be specified.");
                                return;
                            }
                            if (((ComboBox)PLDetalhes.GetProperty("Platform")).SelectedIndex == -1)
                            {
                                NorsaViaMessageBox.ShowEditorValidationError("The 'Platform' property must be specified.");
                                return;
                            }
                            XElement Build;
                            // The using block disposes the resource stream once the template is
                            // loaded.
                            using (System.IO.Stream Template = Application.GetResourceStream(new System.Uri("/Resources/Build.xml", System.UriKind.Relative)).Stream)
                                Build = XElement.Load(Template);
                            Build.Attribute("ID").Value = ((TextBox)PLDetalhes.GetProperty("ID")).Text;
                            Build.Attribute("Folder").Value = ((TextBox)PLDetalhes.GetProperty("Folder")).Text;
                            // The items are strings, so SelectedItem casts straight to the stored
                            // value.
                            Build.Attribute("Platform").Value = (string)((ComboBox)PLDetalhes.GetProperty("Platform")).SelectedItem;
                            Build.Attribute("Namespace").Value = ((TextBox)PLDetalhes.GetProperty("Namespace/Package")).Text;
                            // The build is added before the project is saved, so the saved project
                            // includes it.
                            ADPW.AddBuild(Build);
                            ADPW.PersistProject();
                            CW.Close(this);
                            return;

                        case "Cancel":
                            CW.Close(this);
                            return;
                    }

                    // Any tag not handled above is shown in a message box.
                    System.Windows.MessageBox.Show(Button.Tag.ToString());
                }
            }
        }

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Clears the flag so a later release does nothing, and removes the pressed highlight.
            IsMouseCaptured = false;
            Border Button = (Border)sender;
            Button.ClearValue(Border.BackgroundProperty);
        }
    }
}
