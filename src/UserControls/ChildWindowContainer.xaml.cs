/*
 * Hosts a stack of child windows in one grid where the window at list index 0 is shown and the
 * rest stay collapsed. Adding or activating a window moves it to the front, and removing the front
 * window reveals the next one. Borders act as buttons: a press captures the mouse and tints the
 * border, and a release inside it raises the event named by its Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
	public partial class ChildWindowContainer : UserControl
	{
		public delegate void ChildWindowContainerEvent();
		/// <summary>
		/// Index 0 is the visible front window.
		/// </summary>
		private List<ChildWindow> ChildWindows = new List<ChildWindow>();
		public event ChildWindowContainerEvent OnConfigure;
		public event ChildWindowContainerEvent OnGenerateBuilds;
		public event ChildWindowContainerEvent OnRenameObject;
		/// <summary>
		/// A release only counts after a press on a border has set this.
		/// </summary>
		bool IsMouseCaptured;
		public ChildWindowContainer()
		{
			this.InitializeComponent();
		}
		private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			border.Background = new SolidColorBrush(Color.FromRgb(0xBC, 0xC7, 0xD8));
			// Capture sends the release to this border even if the pointer has left it.
			Mouse.Capture(sender as IInputElement);
			IsMouseCaptured = true;
		}
		private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (IsMouseCaptured)
			{
				IsMouseCaptured = false;
				Mouse.Capture(null);
				Border border = (Border)sender;
				border.ClearValue(Border.BackgroundProperty);
				System.Windows.Point point = Mouse.GetPosition(border);
				// A release outside the border's bounds cancels the click; for example, point (-3,
				// 10) raises nothing.
				if (point.X >= 0 && point.Y >= 0 && point.X < border.ActualWidth && point.Y < border.ActualHeight)
				{
					switch (border.Tag.ToString())
					{
						case "Configure":
							if (OnConfigure != null) OnConfigure();
							break;
						case "GenerateBuilds":
							if (OnGenerateBuilds != null) OnGenerateBuilds();
							break;
						case "RenameObject":
							if (OnRenameObject != null) OnRenameObject();
							break;
						default:
							MessageBox.Show(border.Tag.ToString());
							break;
					}
				}
			}
		}
		/// <summary>
		/// Losing capture to another element resets the press state and removes the tint.
		/// </summary>
		private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
		{
			IsMouseCaptured = false;
			Border border = (Border)sender;
			border.ClearValue(Border.BackgroundProperty);
		}
		public void Add(string ID, ChildWindowPane Pane)
		{
			ChildWindow ChildWindow = new ChildWindow(this, ID, Pane);
			if (ChildWindows.Count == 0)
			{
				ChildWindows.Add(ChildWindow);
			}
			else
			{
				// The previous front window is hidden before the new one is inserted ahead of it.
				ChildWindows[0].Visibility = Visibility.Collapsed;
				ChildWindows.Insert(0, ChildWindow);
			}
			GLayoutRoot.Children.Add(ChildWindow);
		}
		public void Remove(ChildWindow CW)
		{
			for (int i = ChildWindows.Count - 1; i >= 0; i--)
			{
				if (ChildWindows[i] == CW)
				{
					GLayoutRoot.Children.Remove(CW);
					ChildWindows.Remove(CW);
					// The next window is shown only when the removed window was the front one.
					if (i == 0 && ChildWindows.Count != 0) ChildWindows[0].Visibility = Visibility.Visible;
					return;
				}
			}
		}
		public bool Activate(string ID)
		{
			for (int i = ChildWindows.Count - 1; i >= 0; i--)
			{
				if (ChildWindows[i].ID == ID)
				{
					// A window already at the front is left unchanged, and the method returns
					// false only when no ID matches.
					if (i != 0)
					{
						ChildWindows[0].Visibility = Visibility.Collapsed;
						ChildWindow ChildWindow = ChildWindows[i];
						ChildWindows.Remove(ChildWindow);
						ChildWindows.Insert(0, ChildWindow);
						ChildWindow.Visibility = Visibility.Visible;
					}
					return true;
				}
			}
			return false;
		}
		public void CloseTopLevel()
		{
			// Only the front window is closed, and nothing happens when the stack is empty.
			if (ChildWindows.Count != 0) ChildWindows[0].CloseTopLevel(true);
		}
	}
}
