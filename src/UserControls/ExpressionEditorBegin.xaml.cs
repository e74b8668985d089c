using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
    /// <summary>
    /// The start of an instruction's expression: a label that cannot be selected and one slot
    /// for the root expression, whose join takes value or logical expressions as Type says.
    /// </summary>
    public partial class ExpressionEditorBegin : ContainerExpressionEditorElement
    {
        private ExpressionEditorJoin Join;
        private ExpressionEditorElement Root;

        public ExpressionEditorBegin(ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, XElement Expression, ExpressionEditorJoin.TypeEnum Type)
        {
            this.InitializeComponent();

            this.Canvas = EEC;
            this.Container = Container;
            this.Expression = Expression;

            Join = new ExpressionEditorJoin(EEC, this, Type);
            Grid.SetColumn(Join, 1);
            GLayoutRoot.Children.Add(Join);
        }

        public override string Description
        {
            get { return TBDescription.Text; }
            set { TBDescription.Text = value; }
        }

        /// <summary>
        /// A non-null Expression fills the slot, which must be empty; null empties it.
        /// </summary>
        public void Set(ExpressionEditorElement Expression)
        {
            if (Expression != null)
            {
                Join.Terminal = false;
                Grid.SetColumn(Expression, 2);
                Expression.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                GLayoutRoot.Children.Add(Expression);
                Root = Expression;
            }
            else
            {
                Join.Terminal = true;
                GLayoutRoot.Children.Remove(Root);
                Root = null;
            }
        }

        public override void Set(ExpressionEditorJoin EEJ, ExpressionEditorElement Expression)
        {
            if (EEJ == Join)
                Set(Expression);
        }

        internal override void Remove(ExpressionEditorElement EEE)
        {
            if (EEE == Root)
                Set(null);
        }

        /// <summary>
        /// Never selected, so there is nothing to undo.
        /// </summary>
        internal override void Deselect()
        {
        }

        /// <summary>
        /// An empty slot answers AllowOptional (a return without value); a filled one must be
        /// complete.
        /// </summary>
        public override bool CheckExpression(bool AllowOptional)
        {
            if (Root == null)
                return AllowOptional;

            return Root.CheckExpression(false);
        }

        public override ExpressionEditorElement GetParameter(int Index)
        {
            return Root;
        }

        public override IEnumerable<ExpressionEditorElement> EnumerateParameters()
        {
            yield return Root;
        }
    }
}
