/*
 * A leaf element of the expression editor that shows only a description and has no parameters.
 * IsSelected and the border background are kept in step: a click selects the element and tells the
 * owning canvas, and a multi-click on an already selected element reports a repeated mouse-down
 * instead. Validation always succeeds, and parameter lookups return nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using System.Xml.Linq;
using System.Collections;

namespace NorsaVia.UserControls
{
    /// <summary>
    /// Interaction logic for ExpressionEditorNoParameters.xaml
    /// </summary>
    public partial class ExpressionEditorNoParameters : ExpressionEditorElement
    {
        public override string Description { get { return TBDescription.Text; } set { TBDescription.Text = value; } }
        /// <summary>
        /// EEC must not be null, because the mouse handler calls into it.
        /// </summary>
        public ExpressionEditorNoParameters(ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression)
        {
            InitializeComponent();
            Canvas = EEC;
            this.Container = Container;
            this.Expression = Expression;
        }


        /// <summary>
        /// Restores the unselected grey background, and only when the element was selected.
        /// </summary>
        internal override void Deselect()
        {
            if (IsSelected)
            {
                IsSelected = false;
                BDescription.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            }
        }

        /// <summary>
        /// With no parameters nothing can be missing, so AllowOptional has no effect.
        /// </summary>
        public override bool CheckExpression(bool AllowOptional)
        {
            return true;
        }

        public override ExpressionEditorElement GetParameter(int Index)
        {
            return null;
        }

        public override IEnumerable<ExpressionEditorElement> EnumerateParameters()
        {
            yield break;
        }

        #region Methods
        #region Event handlers
        private void Border_MouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!IsSelected)
            {
                IsSelected = true;
                BDescription.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
                Canvas.Expression_MouseDown(this);
            }
            else if (e.ClickCount > 1)
            {
                // Only reached when already selected, for example on the second click of a
                // double-click.
                Canvas.Expression_MouseDownRepeated(this);
            }
            // Marking the event handled stops it from bubbling to enclosing elements.
            e.Handled = true;
        }
        #endregion
        #endregion
    }
}
