/*
 * Shows a stack of panes inside one window, with only the top pane visible. Opening pushes a pane
 * and hides the one below it. Closing the top pane pops it and shows the next pane. When no panes
 * are left, the container is asked to remove the window.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
  public partial class ChildWindow : UserControl
  {
    Stack<ChildWindowPane> Panes = new Stack<ChildWindowPane>();

    private ChildWindowContainer CWC;

    public string ID;

    public ChildWindow(ChildWindowContainer CWC, string ID, ChildWindowPane Pane)
    {
      InitializeComponent();

      this.CWC = CWC;
      this.ID = ID;

      GLayoutRoot.Children.Add(Pane);
      Pane.CW = this;

      Panes.Push(Pane);
    }

    public void Open(ChildWindowPane Pane)
    {
      GLayoutRoot.Children.Add(Pane);

      Panes.Peek().Visibility = System.Windows.Visibility.Hidden;

      Pane.CW = this;
      Panes.Push(Pane);
    }

    public void Close(ChildWindowPane Pane)
    {
      // Only the top pane can close itself here, and it gets no notification; a request for any
      // other pane is ignored.
      if (Panes.Peek() == Pane)
      {
        CloseTopLevel(false);
      }
    }

    public void CloseTopLevel(bool Notify)
    {
      var Pane = Panes.Pop();

      if (Notify)
        Pane.OnCloseTopLevel();

      GLayoutRoot.Children.Remove(Pane);

      // The last pane closing is what removes the whole window from its container.
      if (Panes.Count != 0)
        Panes.Peek().Visibility = System.Windows.Visibility.Visible;
      else
        CWC.Remove(this);
    }
  }
}
