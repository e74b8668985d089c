/*
 * Edits one build entry of the project. The constructor copies the ID, Folder, Platform and
 * Namespace attributes of the tree item's XElement into the property list, and Save writes the
 * edited values back into that same element, then asks the main window to persist the project. The
 * buttons are Borders driven by three mouse handlers that share the IsMouseCaptured flag: a press
 * highlights and captures, a release acts only if the pointer is still over the Border, and a lost
 * capture resets the highlight.
 */
namespace NorsaVia.Editors
{
    using NorsaVia.BaseClasses;
    using NorsaVia.UserControls;
    using NorsaVia.Utils;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Linq;

    public partial class Build : ChildWindowPane
    {
        /// <summary>
        /// Set on press and cleared on release or lost capture; a MouseUp that arrives while it is
        /// clear is ignored.
        /// </summary>
        private bool IsMouseCaptured = false;

        private NorsaViaWindow ADPW;

        private TreeItem TI;

        public Build(NorsaViaWindow ADPW, TreeItem TI)
        {
            InitializeComponent();

            XElement B = (XElement)TI.ObjectData;

            this.ADPW = ADPW;
            this.TI = TI;

            TBTitle.Text = B.Attribute("ID").Value + " [Build]";
            PLDetalhes.AddProperty("ID", B.Attribute("ID").Value, false);
            PLDetalhes.AddProperty("Folder", B.Attribute("Folder").Value, false);
            // Platform is picked from this fixed list of eight entries; Save refuses while nothing
            // is selected.
            PLDetalhes.AddProperty("Platform", B.Attribute("Platform").Value, new string[] { "Android 2.1 Or Later", "Android 3.0 Or Later", "Windows Mobile", "Windows Phone", "iPhone", "iPad", "Windows (Forms)", "Windows (WPF)" }, false);
            PLDetalhes.AddProperty("Namespace/Package", B.Attribute("Namespace").Value, false);
        }

        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border B = (Border)sender;
            B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
            // Capture sends the matching MouseUp to this Border even if the pointer has moved off
            // it.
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

                // The click counts only if the pointer is still inside the Border. For example, on
                // an 80 by 24 Border a release at (85, 10) fails X < 80, so the press is
                // cancelled.
                if (P.X >= 0 && P.Y >= 0 && P.X < B.ActualWidth && P.Y < B.ActualHeight)
                {
                    switch (B.Tag.ToString())
                    {
                        case "Save":
                            // The checks run in order and return at the first failure, so nothing
                            // is written unless ID, Folder and Platform all have values; Namespace
                            // may stay empty.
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

                            string ID = ((TextBox)PLDetalhes.GetProperty("ID")).Text;
                            XElement BS = (XElement)TI.ObjectData;

                            // The attributes are changed in place on the element the tree item
                            // holds, and only then does PersistProject save them.
                            BS.Attribute("ID").Value = ID;
                            BS.Attribute("Folder").Value = ((TextBox)PLDetalhes.GetProperty("Folder")).Text;
                            BS.Attribute("Platform").Value = (string)((ComboBox)PLDetalhes.GetProperty("Platform")).SelectedItem;
                            BS.Attribute("Namespace").Value = ((TextBox)PLDetalhes.GetProperty("Namespace/Package")).Text;

                            ADPW.PersistProject();

                            // Caption, title and pane ID follow a renamed ID. For example, ID
                            // 'Main' gives the title 'Main [Build]' and the pane ID 'Build:Main'.
                            TI.Caption = ID;

                            TBTitle.Text = ID + " [Build]";
                            SetID("Build:" + ID);

                            break;
                        case "Close":
                            CW.Close(this);
                            break;
                        default:
                            MessageBox.Show(B.Tag.ToString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Capture can be lost without a release; this resets the flag and the highlight so a later
        /// MouseUp does nothing.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsMouseCaptured = false;
            Border B = (Border)sender;
            B.ClearValue(Border.BackgroundProperty);
        }
    }
}
