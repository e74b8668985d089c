/*
 * A dialog pane that collects a name and creates a new behavior from it. Border elements act as
 * buttons: pressing highlights one and captures the mouse, and releasing inside its bounds acts on
 * its Tag. Confirm loads the Behavior.xml template resource, registers the name with the owner
 * window, saves the template to the new item's path, then closes and opens it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.IO;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
namespace NorsaVia.Editors
{
    public partial class NewBehavior : ChildWindowPane
    {
        /// <summary>
        /// Set on press and cleared on release or capture loss, so a release with no matching press
        /// is ignored.
        /// </summary>
        bool IsMouseCaptured;
        NorsaViaWindow ADPW;

        public NewBehavior(NorsaViaWindow ADPW)
        {
            InitializeComponent();
            this.ADPW = ADPW;
            // Starts empty; Confirm reads it back by casting GetProperty("Name") to a TextBox.
            PLDetalhes.AddProperty("Name", "", false);
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border button = (Border)sender;
            button.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            Mouse.Capture(sender as UIElement);
            IsMouseCaptured = true;
        }

        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                IsMouseCaptured = false;
                Mouse.Capture(null);
                Border button = (Border)sender;
                button.ClearValue(Button.BackgroundProperty);
                // The click counts only if the pointer is still over the border on release, so
                // dragging off cancels it.
                Point p = Mouse.GetPosition(button);
                if (p.X >= 0 && p.Y >= 0 && p.X < button.ActualWidth && p.Y < button.ActualHeight)
                {
                    switch (button.Tag.ToString())
                    {
                        case "Confirm":
                            // An empty name shows an error and returns, leaving the pane open.
                            if (((TextBox)PLDetalhes.GetProperty("Name")).Text == "")
                            {
                                NorsaVia.Utils.NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
                                return;
                            }
                            XElement xElem;
                            using (Stream Template = Application.GetResourceStream(new Uri("/Resources/Behavior.xml", UriKind.Relative)).Stream)
                                xElem = XElement.Load(Template);
                            TreeItem newItem = ADPW.AddBehavior(((TextBox)PLDetalhes.GetProperty("Name")).Text);
                            // ObjectData of the new item is the file path; saving before the open
                            // call below means the file exists when it is opened.
                            xElem.Save((string)newItem.ObjectData);
                            CW.Close(this);
                            ADPW.OpenOrActivateBehavior((string)newItem.ObjectData, newItem);
                            break;
                        case "Cancel":
                            CW.Close(this);
                            break;
                        default:
                            // Any other Tag just shows its text.
                            MessageBox.Show(button.Tag.ToString());
                            break;
                    }
                }
            }
        }

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsMouseCaptured = false;
            Border button = (Border)sender;
            button.ClearValue(Button.BackgroundProperty);
        }
    }
}
