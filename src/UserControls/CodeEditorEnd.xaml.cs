/*
 * Code-behind for a user control whose constructor only loads its XAML markup through
 * InitializeComponent and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace NorsaVia.UserControls
{
    public partial class CodeEditorEnd : UserControl
    {
        public CodeEditorEnd()
        {
            InitializeComponent() ;
        }
    }
}
