using System.Windows.Controls;
using System.Windows.Input;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
    /// <summary>
    /// The gap between two instructions, where a double click asks for a new one. A join on the
    /// canvas itself has no container.
    /// </summary>
    public partial class CodeEditorJoin : UserControl
    {
        private CodeEditorCanvas Canvas;
        private ContainerCodeEditorElement Container;

        //--------------------------------------------------------------------

        public CodeEditorJoin(CodeEditorCanvas CEC)
            : this(CEC, null)
        {
        }

        public CodeEditorJoin(CodeEditorCanvas CEC, ContainerCodeEditorElement Container)
        {
            InitializeComponent();
            Canvas = CEC;
            this.Container = Container;
        }

        //--------------------------------------------------------------------

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                Canvas.Join_MouseDownRepeated(Container, this);
            }
            e.Handled = true;
        }
    }
}
