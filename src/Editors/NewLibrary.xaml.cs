/*
 * Runs a dialog that takes a name and creates a new library from a bundled XML template. Border
 * controls act as buttons through three shared mouse handlers: a press highlights the Border and
 * captures the mouse, and a release counts only inside that same Border. Confirm validates the
 * name, has ADPW register the library, saves the template to the path held in the returned item's
 * ObjectData, closes the dialog, then opens the library.
 */
using System;
using NorsaVia.BaseClasses;
using System.Windows;
using NorsaVia.UserControls;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml.Linq;
using System.Windows.Markup;
using NorsaVia.Manager;
using NorsaVia.Utils;

namespace NorsaVia.Editors
{
	/// <summary>
	/// Interaction logic for NewLibrary.xaml
	/// </summary>
	public partial class NewLibrary : ChildWindowPane
	{
		/// <summary>
		/// Links a press to its release; a release seen without a prior press on a Border does
		/// nothing.
		/// </summary>
		private bool IsMouseCaptured = false;

		private NorsaViaWindow ADPW;

		public NewLibrary(NorsaViaWindow ADPW)
		{
			InitializeComponent();
			this.ADPW = ADPW;

			PLDetalhes.AddProperty("Name", "", false);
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
				// A release at a point such as Y = ActualHeight lies outside the Border, so
				// nothing is confirmed or cancelled.
				if (p.X >= 0 && p.Y >= 0 && p.X < B.ActualWidth && p.Y < B.ActualHeight)
				{
					switch (B.Tag.ToString())
					{
						case "Confirm":
							// With no name entered, an error is shown and the handler returns
							// while the dialog stays open.
							if (((TextBox)PLDetalhes.GetProperty("Name")).Text == "")
							{
								NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
								return;
							}
							else
							{
								XElement XEl;
								using (Stream Template = Application.GetResourceStream(new Uri("/Resources/Library.xml", UriKind.Relative)).Stream)
									XEl = XElement.Load(Template);
								TreeItem TI = ADPW.AddLibrary(((TextBox)PLDetalhes.GetProperty("Name")).Text);
								XEl.Save((string)TI.ObjectData);
								CW.Close(this);
								ADPW.OpenOrActivateLibrary((string)TI.ObjectData, TI);
							}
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
		/// <summary>
		/// Clears the highlight and flag when capture ends by any other route.
		/// </summary>
		private void Handle_LostMouseCapture      (object          sender, MouseEventArgs e)
		{
			IsMouseCaptured = false;
			Border B = (Border)sender;
			B.ClearValue(Border.BackgroundProperty);
		}
	}
}
