/*
 * Builds an editor block for an expression that takes a fixed, ordered list of named parameters,
 * laid out in a grid. A description cell spans all rows on the left, and each parameter gets a
 * clickable label Border in column 1 and its own join in column 2. A 5-pixel separator row lies
 * between each pair of parameters. Set and Remove find a parameter by its join or by its attached
 * expression and hand off to SetParameter, which adds or removes the child in column 3 and toggles
 * the join's Terminal flag. A click on any label or separator selects the whole block and informs
 * the canvas; Starter recolours the block and turns that click handling off.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using NorsaVia.BaseClasses;
using NorsaVia.Utils;
using System.Xml.Linq;

namespace NorsaVia.UserControls
{
    public partial class ExpressionEditorWithParameters : ContainerExpressionEditorElement
    {
        /// <summary>
        /// Holds the state of one parameter: its join, the expression attached to it (null while
        /// empty) and the label Border, which is kept for recolouring and for unhooking its
        /// handler.
        /// </summary>
        private class Parameter
        {
            public ExpressionEditorJoin Join;
            public ExpressionEditorElement Expression;
            public Border B;

            /// <summary>
            /// Called on unload to drop the references to the join, the expression and the Border.
            /// </summary>
            public void Clear()
            {
                Join = null;
                Expression = null;
                B = null;
            }
        }

        /// <summary>
        /// A position in this list is the parameter index used by SetParameter and GetParameter;
        /// that parameter's grid row is twice the index.
        /// </summary>
        private List<Parameter> RowParameters = new List<Parameter>();
        /// <summary>
        /// Holds the outer Borders of the separator rows, not the inner lines, so their backgrounds
        /// can follow selection and Starter.
        /// </summary>
        private List<Border> Separators = new List<Border>();

        /// <summary>
        /// Each StringPair's Value1 becomes a parameter label; the grid gets one parameter row per
        /// entry, with separator rows between them.
        /// </summary>
        public ExpressionEditorWithParameters(ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, List<StringPair> Parameters, XElement Expression, ExpressionEditorJoin.TypeEnum Type)
        {
            this.InitializeComponent();

            this.Canvas = EEC;
            this.Container = Container;
            this.Expression = Expression;

            RowDefinition RD;
            ExpressionEditorJoin EEJ;
            Border B, Sep;
            TextBlock TB;
            Parameter P;

            // NotFirst is false only until the first parameter has been handled, so a separator
            // goes before every parameter except the first.
            bool NotFirst = false;
            int I = 0, J = 0, Last = Parameters.Count - 1;
            foreach (StringPair SP in Parameters)
            {
                if (NotFirst)
                {
                    RD = new RowDefinition();
                    // Equal Height, MinHeight and MaxHeight fix the separator row at 5 pixels.
                    RD.Height = new GridLength(5, GridUnitType.Pixel);
                    RD.MinHeight = 5;
                    RD.MaxHeight = 5;
                    GLayoutRoot.RowDefinitions.Add(RD);

                    // The separator cell uses the same column and side borders as the labels so
                    // the outline stays unbroken, and a click on it also selects the block.
                    B = new Border();
                    Grid.SetColumn(B, 1);
                    Grid.SetRow(B, I);
                    B.VerticalAlignment = VerticalAlignment.Stretch;
                    B.HorizontalAlignment = HorizontalAlignment.Stretch;
                    B.BorderThickness = new Thickness(1, 0, 1, 0);
                    B.BorderBrush = Brushes.Black;
                    B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                    B.Cursor = Cursors.Hand;
                    B.MouseDown += Border_MouseDown;
                    GLayoutRoot.Children.Add(B);

                    // A 1-pixel line centred in the 5-pixel row draws the divider between two
                    // labels.
                    Sep = new Border();
                    Sep.Height = 1;
                    Sep.BorderBrush = Brushes.Black;
                    Sep.BorderThickness = new Thickness(1);
                    Sep.HorizontalAlignment = HorizontalAlignment.Stretch;
                    Sep.VerticalAlignment = VerticalAlignment.Center;
                    B.Child = Sep;

                    Separators.Add(B);

                    I++;
                }
                else NotFirst = true;

                {
                    // A parameter row keeps the default star height, so parameter rows share the
                    // space that separators leave.
                    RD = new RowDefinition();
                    GLayoutRoot.RowDefinitions.Add(RD);

                    P = new Parameter();

                    B = new Border();
                    Grid.SetColumn(B, 1);
                    Grid.SetRow(B, I);
                    B.VerticalAlignment = VerticalAlignment.Stretch;
                    B.HorizontalAlignment = HorizontalAlignment.Stretch;
                    // Only the first label gets a top edge and only the last gets a bottom edge,
                    // so the stack reads as one box; a single parameter gets all four edges.
                    if (J == 0 && J == Last) B.BorderThickness = new Thickness(1, 1, 1, 1);
                    else if (J == 0) B.BorderThickness = new Thickness(1, 1, 1, 0);
                    else if (J == Last) B.BorderThickness = new Thickness(1, 0, 1, 1);
                    else B.BorderThickness = new Thickness(1, 0, 1, 0);
                    B.BorderBrush = Brushes.Black;
                    B.Padding = new Thickness(5);
                    B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                    B.Cursor = Cursors.Hand;
                    B.MouseDown += Border_MouseDown;
                    GLayoutRoot.Children.Add(B);

                    P.B = B;

                    TB = new TextBlock();
                    TB.TextWrapping = TextWrapping.NoWrap;
                    TB.VerticalAlignment = VerticalAlignment.Center;
                    TB.Text = SP.Value1;
                    TB.TextAlignment = TextAlignment.Center;
                    B.Child = TB;

                    // Each parameter gets its own join, which Set later matches by reference to
                    // find the parameter index.
                    EEJ = new ExpressionEditorJoin(EEC, this, Type);
                    Grid.SetColumn(EEJ, 2);
                    Grid.SetRow(EEJ, I);
                    GLayoutRoot.Children.Add(EEJ);

                    P.Join = EEJ;

                    RowParameters.Add(P);
                    I++;
                    J++;
                }
            }

            // The description covers every parameter and separator row: n parameters use 2n-1
            // rows, e.g. 3 parameters give 5.
            Grid.SetRowSpan(this.BDescription, Parameters.Count * 2 - 1);
        }

        /// <summary>
        /// Builds the same layout as the other constructor but uses each string directly as the
        /// label.
        /// </summary>
        public ExpressionEditorWithParameters(ExpressionEditorCanvas EEC, ContainerExpressionEditorElement Container, string[] Parameters, XElement Expression, ExpressionEditorJoin.TypeEnum Type)
        {
            this.InitializeComponent();

            this.Canvas = EEC;
            this.Container = Container;
            this.Expression = Expression;

            RowDefinition RD;
            ExpressionEditorJoin EEJ;
            Border B, Sep;
            TextBlock TB;
            Parameter P;

            bool NotFirst = false;
            int I = 0, J = 0, Last = Parameters.Length - 1;
            foreach (string S in Parameters)
            {
                if (NotFirst)
                {
                    RD = new RowDefinition();
                    RD.Height = new GridLength(5, GridUnitType.Pixel);
                    RD.MinHeight = 5;
                    RD.MaxHeight = 5;
                    GLayoutRoot.RowDefinitions.Add(RD);

                    B = new Border();
                    Grid.SetColumn(B, 1);
                    Grid.SetRow(B, I);
                    B.VerticalAlignment = VerticalAlignment.Stretch;
                    B.HorizontalAlignment = HorizontalAlignment.Stretch;
                    B.BorderThickness = new Thickness(1, 0, 1, 0);
                    B.BorderBrush = Brushes.Black;
                    B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                    B.Cursor = Cursors.Hand;
                    B.MouseDown += Border_MouseDown;
                    GLayoutRoot.Children.Add(B);

                    Sep = new Border();
                    Sep.Height = 1;
                    Sep.BorderBrush = Brushes.Black;
                    Sep.BorderThickness = new Thickness(1);
                    Sep.HorizontalAlignment = HorizontalAlignment.Stretch;
                    Sep.VerticalAlignment = VerticalAlignment.Center;
                    B.Child = Sep;

                    Separators.Add(B);

                    I++;
                }
                else NotFirst = true;

                {
                    RD = new RowDefinition();
                    GLayoutRoot.RowDefinitions.Add(RD);

                    P = new Parameter();

                    B = new Border();
                    Grid.SetColumn(B, 1);
                    Grid.SetRow(B, I);
                    B.VerticalAlignment = VerticalAlignment.Stretch;
                    B.HorizontalAlignment = HorizontalAlignment.Stretch;
                    if (J == 0 && J == Last) B.BorderThickness = new Thickness(1, 1, 1, 1);
                    else if (J == 0) B.BorderThickness = new Thickness(1, 1, 1, 0);
                    else if (J == Last) B.BorderThickness = new Thickness(1, 0, 1, 1);
                    else B.BorderThickness = new Thickness(1, 0, 1, 0);
                    B.BorderBrush = Brushes.Black;
                    B.Padding = new Thickness(5);
                    B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                    B.Cursor = Cursors.Hand;
                    B.MouseDown += Border_MouseDown;
                    GLayoutRoot.Children.Add(B);

                    P.B = B;

                    TB = new TextBlock();
                    TB.TextWrapping = TextWrapping.NoWrap;
                    TB.VerticalAlignment = VerticalAlignment.Center;
                    TB.Text = S;
                    TB.TextAlignment = TextAlignment.Center;
                    B.Child = TB;

                    EEJ = new ExpressionEditorJoin(EEC, this, Type);
                    Grid.SetColumn(EEJ, 2);
                    Grid.SetRow(EEJ, I);
                    GLayoutRoot.Children.Add(EEJ);

                    P.Join = EEJ;

                    RowParameters.Add(P);
                    I++;
                    J++;
                }
            }

            // Same row span as the other constructor: 2n-1 rows for n parameters.
            Grid.SetRowSpan(this.BDescription, Parameters.Length * 2 - 1);
        }

        public override string Description
        {
            get { return TBDescription.Text; }
            set { TBDescription.Text = value; }
        }

        /// <summary>
        /// Backing field for Starter; Border_MouseDown reads it directly to ignore clicks while it
        /// is set.
        /// </summary>
        private bool _Starter;
        public bool Starter
        {
            get { return this._Starter; }
            set 
            {
                // The recolouring runs only when the value actually changes.
                if (this._Starter != value)
                {
                    this._Starter = value;

                    if (value)
                    {
                        // As a starter the block gets rounded left corners, a blue-grey fill on
                        // every cell and no hand cursor. The else branch restores the grey fill
                        // and the hand cursor.
                        BDescription.CornerRadius = new CornerRadius(5, 0, 0, 5);
                        BDescription.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));

                        foreach (var B in Separators)
                        {
                            B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
                            B.Cursor = null;
                        }

                        foreach (var P in RowParameters)
                        {
                            P.B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));
                            P.B.Cursor = null;
                        }

                        BDescription.Cursor = null;
                    }
                    else
                    {
                        BDescription.CornerRadius = new CornerRadius(0);
                        BDescription.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

                        foreach (var B in Separators)
                        {
                            B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                            B.Cursor = Cursors.Hand;
                        }

                        foreach (var P in RowParameters)
                        {
                            P.B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                            P.B.Cursor = Cursors.Hand;
                        }

                        BDescription.Cursor = Cursors.Hand;
                    }
                }    
            }
        }

        /// <summary>
        /// Index is the parameter index, and the expression goes in row Index*2 because separators
        /// take the odd rows, e.g. index 2 goes to row 4. A non-null expression clears the join's
        /// Terminal flag, and null takes out the stored expression and sets Terminal again.
        /// </summary>
        public void SetParameter(int Index, ExpressionEditorElement Expression)
        {
            if (Expression != null)
            {
                RowParameters[Index].Join.Terminal = false;
                Grid.SetColumn(Expression, 3);
                Grid.SetRow(Expression, Index * 2);
                Expression.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this.GLayoutRoot.Children.Add(Expression);
                RowParameters[Index].Expression = Expression;
            }
            else
            {
                RowParameters[Index].Join.Terminal = true;
                // Removes the stored expression from the grid before the reference is cleared.
                this.GLayoutRoot.Children.Remove(RowParameters[Index].Expression);
                RowParameters[Index].Expression = null;
            }
        }

        public override void Set(ExpressionEditorJoin EEJ, ExpressionEditorElement Expression)
        {
            // Linear search by reference; the first match is used, and a join not found here
            // leaves the block unchanged.
            for (int C = this.RowParameters.Count, I = 0; I < C; I++)
                if (this.RowParameters[I].Join == EEJ) 
                {
                    this.SetParameter(I, Expression);
                    return;
                }
        }

        /// <summary>
        /// Matches by the attached expression rather than the join and then empties that parameter.
        /// </summary>
        internal override void Remove(ExpressionEditorElement EEE)
        {
            for (int C = this.RowParameters.Count, I = 0; I < C; I++)
                if (this.RowParameters[I].Expression == EEE)
                {
                    this.SetParameter(I, null);
                    return;
                }

        }

        internal override void Deselect()
        {
            // Acts only while selected, and puts every cell back to the unselected grey.
            if (IsSelected)
            {
                IsSelected = false;
                BDescription.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

                foreach (var P in RowParameters)
                {
                    P.B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                }

                foreach (var B in Separators)
                {
                    B.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                }
            }
        }

        /// <summary>
        /// AllowOptional is not consulted. The block passes only if every parameter has an
        /// expression and each expression passes its own check with false.
        /// </summary>
        public override bool CheckExpression(bool AllowOptional)
        {
            foreach (var P in RowParameters)
            {
                if (P.Expression == null || !P.Expression.CheckExpression(false)) 
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null for a parameter that has no expression yet.
        /// </summary>
        public override ExpressionEditorElement GetParameter(int Index)
        {
            return RowParameters[Index].Expression;
        }

        /// <summary>
        /// Yields in parameter order, including null for empty parameters, so positions match
        /// indexes.
        /// </summary>
        public override IEnumerable<ExpressionEditorElement> EnumerateParameters()
        {
            foreach (var P in RowParameters)
                yield return P.Expression;
        }

        /// <summary>
        /// While not a starter, the first click selects the block, highlights every cell and tells
        /// the canvas. A later multi-click on the selected block is reported as a repeat instead.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_Starter)
            {
                if (!IsSelected)
                {
                    IsSelected = true;
                    BDescription.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));

                    foreach (var P in RowParameters)
                    {
                        P.B.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
                    }

                    foreach (var B in Separators)
                    {
                        B.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
                    }

                    Canvas.Expression_MouseDown(this);
                }
                else if (e.ClickCount > 1)
                {
                    Canvas.Expression_MouseDownRepeated(this);
                }
            }

            // Marked handled even for a starter, so containers further up do not also treat the
            // click as their own.
            e.Handled = true;
        }

        /// <summary>
        /// Detaches the handler from every Border the constructor hooked, clears each parameter's
        /// references and drops both lists.
        /// </summary>
        private void ExpressionEditorWithParameters_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (Border B in Separators)
                B.MouseDown -= Border_MouseDown;
            Separators.Clear();
            Separators = null;

            foreach (Parameter P in RowParameters)
            {
                P.B.MouseDown -= Border_MouseDown;
                P.Clear();
            }
            RowParameters.Clear();
            RowParameters = null;
        }
    }
}
