using System.Windows.Controls;
using NorsaVia.UserControls;

namespace NorsaVia.BaseClasses
{
    /// <summary>
    /// Base of every pane shown in a ChildWindow. The ChildWindow sets CW when the pane is opened
    /// in it.
    /// </summary>
    public class ChildWindowPane : UserControl
    {
        public ChildWindow CW;

        /// <summary>
        /// Called when the pane is closed from outside, e.g. by ChildWindowContainer.CloseTopLevel;
        /// panes that edit a document in place restore their backup here.
        /// </summary>
        internal virtual void OnCloseTopLevel()
        {
        }

        /// <summary>
        /// Changes the ID of the ChildWindow that holds this pane, so ChildWindowContainer.Activate
        /// finds it under its new ID.
        /// </summary>
        protected void SetID(string ID)
        {
            CW.ID = ID;
        }
    }
}
