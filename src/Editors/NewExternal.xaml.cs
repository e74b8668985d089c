/*
 * Runs a dialog that takes a name and creates a new external item from a bundled XML template.
 * Border controls act as buttons through three shared mouse handlers: a press highlights the
 * Border and captures the mouse, and a release counts only inside that same Border. Confirm
 * validates the name, has ADPW register the item, saves the template to the path held in the
 * returned item's ObjectData, closes the dialog, then opens the item.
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
	/// Interaction logic for NewExternal.xaml
	/// </summary>
	public partial class NewExternal : ChildWindowPane
	{
		/// <summary>
		/// Set on press and cleared on release or lost capture, so a release with no matching press
		/// is ignored.
		/// </summary>
		private bool IsMouseCaptured = false;

		private NorsaViaWindow ADPW;

		public NewExternal(NorsaViaWindow ADPW)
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
				// Counts as a click only if the pointer is still inside the Border; releasing at X
				// = -3, for example, just restores the background.
				if (p.X >= 0 && p.Y >= 0 && p.X < B.ActualWidth && p.Y < B.ActualHeight)
				{
					switch(B.Tag.ToString())
					{
						case "Confirm": 
							// An empty name shows an error and returns early, leaving the dialog
							// open for another try.
							if (((TextBox)PLDetalhes.GetProperty("Name")).Text == "")
							{
								NorsaViaMessageBox.ShowEditorValidationError("The 'Name' property must be specified.");
								return;
							}
							else
							{
								XElement XEl;
								using (Stream Template = Application.GetResourceStream(new Uri("/Resources/External.xml", UriKind.Relative)).Stream)
									XEl = XElement.Load(Template);
								TreeItem TI = ADPW.AddExternal(((TextBox)PLDetalhes.GetProperty("Name")).Text);
								XEl.Save((string)TI.ObjectData);
								CW.Close(this);
								ADPW.OpenOrActivateExternal((string)TI.ObjectData, TI);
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
		/// Runs when capture is taken away elsewhere, so the highlight and flag never stay stuck.
		/// </summary>
		private void Handle_LostMouseCapture      (object          sender, MouseEventArgs e)
		{
			IsMouseCaptured = false;
			Border B = (Border)sender;
			B.ClearValue(Border.BackgroundProperty);
		}
	}
}
