/*
 * A leaf block of the graphical code editor: it shows its instruction's description in a label,
 * keeps the XElement it stands for and the container block that holds it, and passes clicks on to
 * the canvas. Its selection lives in IsSelected and shows as the label's background, grey when
 * unselected and blue when selected. The canvas hears of the first click and of a double click on
 * the selected block.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using NorsaVia.BaseClasses;

namespace NorsaVia.UserControls
{
    /// <summary>
    /// A block without nested instructions: Set Variable, Call Function, Exit Function, Next Step
    /// Loop and Exit Loop.
    /// </summary>
    public partial class CodeEditorInstruction : CodeEditorElement
    {
        //--------------------------------------------------------------------

        public override string Description
        {
            get
            {
                // Description reads and writes the label text itself, so what is shown and what is
                // stored never drift apart.
                return TBLabel.Text;
            }
            set
            {
                TBLabel.Text = value;
            }
        }

        //--------------------------------------------------------------------

        public CodeEditorInstruction(CodeEditorCanvas CEC, ContainerCodeEditorElement Container, XElement Instruction)
        {
            // InitializeComponent has to run first, because TBLabel and BLabel exist only after
            // it.
            InitializeComponent();
            Canvas = CEC;
            this.Container = Container;
            this.Instruction = Instruction;
        }

        //--------------------------------------------------------------------

        public override IEnumerable<CodeEditorElement> EnumerateInstructions()
        {
            // A leaf holds no instructions, so every enumeration of nested code yields nothing
            // here.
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
            yield break;
        }

        public override IEnumerable<CodeEditorElement> EnumerateFalsePathInstructions()
        {
            yield break;
        }

        internal override void Deselect()
        {
            // Calling Deselect on a block that is not selected changes nothing.
            if (IsSelected)
            {
                IsSelected = false;
                BLabel.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            }
        }

        //--------------------------------------------------------------------

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // As in CodeEditorIf: the first click selects, a double click on the selected block
            // asks for its editor.
            if (IsSelected == false)
            {
                IsSelected = true;
                BLabel.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
                Canvas.Instruction_MouseDown(this);
            }
            else
            {
                // A single click on an already selected block does nothing; only the second click
                // of a double click reaches the canvas.
                if (e.ClickCount > 1)
                {
                    Canvas.Instruction_MouseDownRepeated(this);
                }
            }
            // Marking the event handled keeps it from bubbling to the enclosing container block,
            // whose own handler would otherwise select that block as well.
            e.Handled = true;
        }
    }
}
