/*
 * Shows one expression element tree in a grid, tracks which element is selected, and passes mouse
 * activity from elements and joins on to subscribers as events. Set replaces the shown tree and
 * keeps it in Root, and checking and parameter queries go to Root. Elements call the internal
 * handlers: a mouse down deselects the previous selection before storing the new one and raising
 * OnExpressionSelected, and repeated presses raise the double-click events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
    public partial class ExpressionEditorCanvas : UserControl
    {
        public event ExpressionEditorCanvasEvent OnExpressionDoubleClicked;

        public delegate void ExpressionEditorCanvasExtendedEvent(ContainerExpressionEditorElement CEEE, ExpressionEditorJoin EEJ, ExpressionEditorJoin.TypeEnum Type);
        public event ExpressionEditorCanvasExtendedEvent OnJoinDoubleClicked;

        public event ExpressionEditorCanvasEvent OnExpressionSelected;
        public delegate void ExpressionEditorCanvasEvent(ExpressionEditorElement EEE);

        public ExpressionEditorCanvas()
        {
            InitializeComponent();
        }


        public void Set(ExpressionEditorElement Expression)
        {
            if (this.Root != null)
            { // Clear
                // Clearing removes every child of GLayoutRoot, not only the old root;
                // SelectedExpression is left as it was.
                GLayoutRoot.Children.Clear();

                this.Root = null;
            }

            if (Expression != null)
            { // Setup
                // The expression goes in grid row 1, aligned left.
                Grid.SetRow(Expression, 1);
                Expression.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                GLayoutRoot.Children.Add(Expression);

                this.Root = Expression;
            }
        }

        internal void Expression_Removed(ExpressionEditorElement EEE)
        {
            // Dropping the reference when the selected element is removed keeps a later mouse down
            // from calling Deselect on it.
            if (SelectedExpression == EEE)
            {
                SelectedExpression = null;
            }
        }

        internal void Expression_MouseDown(ExpressionEditorElement EEE)
        {
            // Only one element is kept as selected, so the previous one is told to deselect before
            // the new one is stored.
            if (SelectedExpression != null)
            {
                SelectedExpression.Deselect();
            }

            SelectedExpression = EEE;

            if (OnExpressionSelected != null)
            {
                OnExpressionSelected(EEE);
            }
        }


        internal void Expression_MouseDownRepeated(ExpressionEditorElement EEE)
        {
            if (OnExpressionDoubleClicked != null)
            {
                OnExpressionDoubleClicked(EEE);
            }
        }

        private void SZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is a fraction: 1.254 gives floor(125.4) = 125, shown as "125%".
            // Marking it handled stops the routed event from bubbling further.
            TBZoom.Text = Math.Floor(e.NewValue * 100).ToString() + "%";
            e.Handled = true;
        }



        public bool CheckExpression(bool AllowOptional)
        {
            // With no expression set, the check passes.
            if (this.Root == null)
            {
                return true;
            }
            else
            {
                return this.Root.CheckExpression(AllowOptional);
            }
        }

        ExpressionEditorElement SelectedExpression;




        public ExpressionEditorElement GetParameter(int ParameterIndex)
        {
            // Needs an expression from Set; with none, Root is null and this throws.
            return this.Root.GetParameter(ParameterIndex);
        }


        public IEnumerable<ExpressionEditorElement> EnumerateParameters()
        {
            // Yields nothing when no expression is set. Root is read only when enumeration starts.
            if (this.Root != null)
            {
                foreach (ExpressionEditorElement EEE in this.Root.EnumerateParameters())
                {
                    yield return EEE;
                }
            }
        }

        internal void Join_MouseDownRepeated(ContainerExpressionEditorElement CEEE, ExpressionEditorJoin EEJ, ExpressionEditorJoin.TypeEnum Type)
        {
            if (OnJoinDoubleClicked != null)
            {
                OnJoinDoubleClicked(CEEE, EEJ, Type);
            }
        }

        /// <summary>
        /// Only Set assigns this; it stays null until an expression is given, or after Set(null).
        /// </summary>
        ExpressionEditorElement Root;
    }
}
