/*
 * The Loop block of the graphical editor: a selectable label, handled as in the plain instruction
 * block, above a stack panel that holds the loop body. The panel always alternates join and
 * instruction and starts and ends with a join, so a body with n instructions has 2n + 1 children.
 * Add, Insert and Remove each change two children at once to keep that shape.
 * EnumerateInstructions yields the panel's children that are CodeEditorElements, and the other
 * enumerations are empty since a loop has only one body.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
    /// <summary>
    /// The Loop block: a label above the body, whose instructions alternate with joins as in the
    /// branches of CodeEditorIf.
    /// </summary>
    public partial class CodeEditorIterator : ContainerCodeEditorElement
    {
        //--------------------------------------------------------------------

        public override string Description
        {
            get
            {
                return TBLabel.Text;
            }
            set
            {
                TBLabel.Text = value;
            }
        }

        //--------------------------------------------------------------------

        public CodeEditorIterator(CodeEditorCanvas CEC, ContainerCodeEditorElement Container, XElement Instruction)
        {
            InitializeComponent();
            Canvas = CEC;
            this.Container = Container;
            this.Instruction = Instruction;
            // The body always ends with a join, so new instructions go before that last element.
            SPInstructions.Children.Add(new CodeEditorJoin(Canvas, this));
        }

        //--------------------------------------------------------------------

        public void Add(CodeEditorElement Instruction)
        {
            // Example: from [J0], the new join goes to index 0, giving [J1, J0], then the
            // instruction goes to Count - 1 = 1, giving [J1, A, J0].
            SPInstructions.Children.Insert(SPInstructions.Children.Count - 1, new CodeEditorJoin(Canvas, this));
            SPInstructions.Children.Insert(SPInstructions.Children.Count - 1, Instruction);
        }

        //--------------------------------------------------------------------

        public override void Insert(CodeEditorJoin CEJ, CodeEditorElement Instruction)
        {
            // The clicked join stays after the new instruction, with a new join before it.
            int X = SPInstructions.Children.IndexOf(CEJ);
            // Example: in [J1, A, J0] with J0 clicked, X = 2; the instruction goes to 2, giving
            // [J1, A, I, J0], and the new join to 2 as well, giving [J1, A, J2, I, J0]. The join
            // must be a child of this panel.
            SPInstructions.Children.Insert(X, Instruction);
            SPInstructions.Children.Insert(X, new CodeEditorJoin(Canvas, this));
        }

        internal override void Remove(CodeEditorElement CEE)
        {
            // The join before the instruction goes with it.
            int X = SPInstructions.Children.IndexOf(CEE) - 1;
            SPInstructions.Children.RemoveAt(X);
            SPInstructions.Children.RemoveAt(X);
        }

        //--------------------------------------------------------------------

        public override IEnumerable<CodeEditorElement> EnumerateInstructions()
        {
            // Only direct children are walked, so instructions inside a nested block are not
            // yielded here.
            foreach (UIElement X in SPInstructions.Children)
            {
                CodeEditorElement CEE = X as CodeEditorElement;
                if (CEE != null)
                {
                    yield return CEE;
                }
            }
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
            yield break;
        }

        public override IEnumerable<CodeEditorElement> EnumerateFalsePathInstructions()
        {
            yield break;
        }

        internal override void Deselect()
        {
            if (IsSelected)
            {
                IsSelected = false;
                BLabel.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            }
        }

        //--------------------------------------------------------------------

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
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
            e.Handled = true;
        }
    }
}
