/*
 * Lays out an if-instruction for the code editor as a label plus two stacked branch panels, SPTrue
 * and SPFalse, each holding instructions separated by join elements. The constructor seeds each
 * panel with one join, and AddTrue, AddFalse, Insert and Remove keep every instruction paired with
 * the join directly before it, with a join always last. The path enumerators hand the branch
 * contents back in panel order. Clicks on the label select the element and report to the shared
 * CodeEditorCanvas, and Deselect undoes the highlight.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
    public partial class CodeEditorIf:ContainerCodeEditorElement
    {
        //--------------------------------------------------------------------

        public override string Description
        {
            get
            {
                // The description has no field of its own; it lives only as the label's text, so
                // reading it returns whatever the label currently shows.
                return TBLabel.Text;
            }
            set
            {
                TBLabel.Text = value;
            }
        }

        //--------------------------------------------------------------------

        public CodeEditorIf(CodeEditorCanvas CEC,ContainerCodeEditorElement Container,XElement Instruction)
        {
            InitializeComponent();
            Canvas = CEC;
            this.Container=Container;
            this.Instruction = Instruction;
            // Each branch starts as a single join that stays last, so every later insertion keeps
            // the layout join, instruction, join, ..., join.
            SPTrue.Children.Add(new CodeEditorJoin(Canvas,this));
            SPFalse.Children.Add(new CodeEditorJoin(Canvas,this));
        }

        //--------------------------------------------------------------------

        public void AddTrue(CodeEditorElement Instruction)
        {
            // Both inserts target Count - 1, so the new join goes before the trailing join and the
            // instruction then goes between them; for example [J0] becomes [J1, J0] and then [J1,
            // I, J0].
            SPTrue.Children.Insert(SPTrue.Children.Count - 1, new CodeEditorJoin(Canvas, this));
            SPTrue.Children.Insert(SPTrue.Children.Count - 1, Instruction);
        }

        public void AddFalse(CodeEditorElement Instruction)
        {
            SPFalse.Children.Insert(SPFalse.Children.Count - 1, new CodeEditorJoin(Canvas, this));
            SPFalse.Children.Insert(SPFalse.Children.Count - 1, Instruction);
        }

        //--------------------------------------------------------------------

        public override void Insert(CodeEditorJoin CEJ, CodeEditorElement Instruction)
        {
            int X;
            // The join must belong to one of the two panels; the true panel is searched first and,
            // failing that, the false panel is used.
            X = SPTrue.Children.IndexOf(CEJ);
            if (X != -1)
            {
                // Inserting the instruction and then a new join at the same index pushes the
                // instruction right, giving newJoin, instruction, CEJ, so the clicked join ends up
                // after the new instruction.
                SPTrue.Children.Insert(X, Instruction);
                SPTrue.Children.Insert(X, new CodeEditorJoin(Canvas,this));
            }
            else
            {
                X = SPFalse.Children.IndexOf(CEJ);
                SPFalse.Children.Insert(X, Instruction);
                SPFalse.Children.Insert(X, new CodeEditorJoin(Canvas,this));
            }
        }

        internal override void Remove(CodeEditorElement CEE)
        {
            int X;
            X = SPTrue.Children.IndexOf(CEE);
            if (X != -1)
            {
                // Every instruction sits directly after its join, so removing twice at the join's
                // index drops the join and then the instruction that shifted into its place.
                X--;
                SPTrue.Children.RemoveAt(X);
                SPTrue.Children.RemoveAt(X);
            }
            else
            {
                X = SPFalse.Children.IndexOf(CEE) - 1;
                SPFalse.Children.RemoveAt(X);
                SPFalse.Children.RemoveAt(X);
            }
        }
        
        //--------------------------------------------------------------------

        public override IEnumerable<CodeEditorElement> EnumerateInstructions()
        {
            // An if-element has no plain or try/catch bodies; its children are reached only
            // through the true and false path enumerators.
            yield break;
        }

        public override IEnumerable<CodeEditorElement> EnumerateTryInstructions()
        {
            yield break;
        }

        public override IEnumerable<CodeEditorElement> EnumerateCatchInstructions()
        {
            yield break;
        }

        public override IEnumerable<CodeEditorElement> EnumerateTruePathInstructions()
        {
            // Yields lazily in panel order, skipping children that are not CodeEditorElement.
            foreach (UIElement X in SPTrue.Children)
            {
                CodeEditorElement CEE = X as CodeEditorElement;
                if (CEE != null)
                {
                    yield return CEE;
                }
            }
        }

        public override IEnumerable<CodeEditorElement> EnumerateFalsePathInstructions()
        {
            foreach (UIElement X in SPFalse.Children)
            {
                CodeEditorElement CEE = X as CodeEditorElement;
                if (CEE != null)
                {
                    yield return CEE;
                }
            }
        }

        internal override void Deselect()
        {
            if (IsSelected)
            {
                IsSelected = false;
                // Only a selected element changes, and the label returns to the same gray it is
                // given when a selection is cleared.
                BLabel.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));        
            }
        }

        //--------------------------------------------------------------------

        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A first click selects and notifies the canvas; once selected, only a double or later
            // click reaches the canvas again, so a single click on a selected element does
            // nothing.
            if (IsSelected == false)
            {
                IsSelected = true;
                BLabel.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
                Canvas.Instruction_MouseDown(this);
            }
            else
            {
                if (e.ClickCount > 1)
                {
                    Canvas.Instruction_MouseDownRepeated(this);
                }
            }
            // MouseDown bubbles, so marking it handled keeps enclosing container elements from
            // reacting to the same click.
            e.Handled = true;
        }
    }
}
