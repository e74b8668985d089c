/*
 * Asks for a new name for a tree item's object, prefilled with its caption. On Confirm it leaves
 * all renaming to the main window's RenameObject; Cancel just closes.
 */
using NorsaVia.BaseClasses;
using System.Windows;
using NorsaVia.UserControls;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using NorsaVia.Utils;

namespace NorsaVia.Editors
{
	/// <summary>
	/// Interaction logic for RenameObject.xaml
	/// </summary>
	public partial class RenameObject : ChildWindowPane
	{
		private bool IsMouseCaptured = false;

		private NorsaViaWindow ADPW;
		private TreeItem TI;

		public RenameObject(NorsaViaWindow ADPW, TreeItem TI)
		{
			InitializeComponent();
			this.ADPW = ADPW;
			this.TI = TI;

			// Starts from the current caption, so Confirm without a change passes the same name
			// through.
			PLDetalhes.AddProperty("Name", TI.Caption, false);
		}

		private void Handle_MouseDown             (object         sender, MouseButtonEventArgs e)
		{
			Border B = (Border)sender;
			B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
			Mouse.Capture(B);
			IsMouseCaptured = true;
		}
		private void Handle_MouseUp               (object         sender, MouseButtonEventArgs e)
		{
			if (IsMouseCaptured)
			{
				IsMouseCaptured = false;
				Mouse.Capture(null);
				Border B = (Border)sender;
				B.ClearValue(Border.BackgroundProperty);
				Point p = Mouse.GetPosition(B);
				if (p.X >= 0 && p.Y >= 0 && p.X < B.ActualWidth && p.Y < B.ActualHeight)
				{
					switch (B.Tag.ToString())
					{
						case "Confirm":
							if (((TextBox)PLDetalhes.GetProperty("Name")).Text == "")
							{
								NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
								return;
							}
							// The main window does the file work and updates TI. It returns early
							// when some file is held by a pane, and this pane closes either way.
							ADPW.RenameObject(TI, ((TextBox)PLDetalhes.GetProperty("Name")).Text);
							CW.Close(this);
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
		private void Handle_LostMouseCapture      (object          sender, MouseEventArgs e)
		{
			IsMouseCaptured = false;
			Border B = (Border)sender;
			B.ClearValue(Border.BackgroundProperty);
		}
	}
}
