using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
    /// <summary>
    /// Interaction logic for ExpressionEditorJoin.xaml
    /// </summary>
    public partial class ExpressionEditorJoin : UserControl
    {
        #region Private Objects
        private ExpressionEditorCanvas EEC;
        private ContainerExpressionEditorElement CEEE;
        private TypeEnum Type;
        #endregion

        #region Constructor
        public ExpressionEditorJoin(ExpressionEditorCanvas EEC, ContainerExpressionEditorElement CEEE, TypeEnum Type)
        {
            InitializeComponent();
            this.EEC = EEC;
            this.CEEE = CEEE;
            this.Type = Type;
        }
        #endregion

        #region Public Methods
        public enum TypeEnum
        {
            Value,
            Logical
        }

        public bool Terminal
        {
            get
            {
                return CDTerninator.Width.Value != 0;
            }
            set
            {
                if (value)
                {
                    // True opens the 10-pixel hot spot of an empty slot with a hand cursor. False
                    // collapses it to nothing beside the slot's expression.
                    CDTerninator.Width = new GridLength(10, GridUnitType.Pixel);
                    RHotSpot.Cursor = Cursors.Hand;
                }
                else
                {
                    CDTerninator.Width = new GridLength(0, GridUnitType.Pixel);
                    RHotSpot.Cursor = null;

                }
            }

        }
        #endregion

        #region Private Methods
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The hot spot only reacts while the slot is empty (Terminal). Otherwise the click
            // passes on unhandled.
            if (CDTerninator.Width.Value != 0)
            {
                if (e.ClickCount > 1)
                {
                    EEC.Join_MouseDownRepeated(CEEE, this, Type);
                }
                // Every click on an open end is marked handled, single clicks too, so it does not
                // bubble to parent elements.
                e.Handled = true;
            }
        }
        #endregion
    }
}
