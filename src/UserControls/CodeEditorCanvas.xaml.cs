/*
 * Visual code editor surface whose StackPanel holds instructions, each directly preceded by a
 * CodeEditorJoin that marks an insertion point. Add, Insert and Remove keep that
 * join-then-instruction pairing. Child elements report clicks back through the internal methods,
 * which track a single selected instruction and raise the public events.
 */
namespace NorsaVia.UserControls
{
    using NorsaVia.BaseClasses;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public partial class CodeEditorCanvas : UserControl
    {
        public event CodeEditorCanvasEvent OnInstructionDoubleClicked;
        public event CodeEditorCanvasEvent OnInstructionSelected;
        public event CodeEditorCanvasExtendedEvent OnJoinDoubleClicked;
        private CodeEditorElement SelectedInstruction;

        public CodeEditorCanvas()
        {
            this.InitializeComponent();
            // The layout root must already hold at least one child from the markup; this first
            // join goes right after it.
            this.SPLayoutRoot.Children.Insert(1, new CodeEditorJoin(this));
        }

        public void Add(CodeEditorElement Instruction)
        {
            // Both inserts target Count - 2, so the last two children stay at the end; the join
            // lands first and the instruction right after it.
            this.SPLayoutRoot.Children.Insert(this.SPLayoutRoot.Children.Count - 2, new CodeEditorJoin(this));
            this.SPLayoutRoot.Children.Insert(this.SPLayoutRoot.Children.Count - 2, Instruction);
        }

        /// <summary>
        /// Yields only instruction elements in layout order, skipping joins and other children.
        /// </summary>
        public IEnumerable<CodeEditorElement> EnumerateInstructions()
        {
            foreach (UIElement element in this.SPLayoutRoot.Children)
            {
                CodeEditorElement instruction = element as CodeEditorElement;
                if (instruction != null)
                {
                    yield return instruction;
                }
            }
        }

        /// <summary>
        /// Only one instruction is selected at a time: the previous one is told to deselect before
        /// the new one is stored and announced.
        /// </summary>
        internal void Instruction_MouseDown(CodeEditorElement CEE)
        {
            if (this.SelectedInstruction != null)
            {
                this.SelectedInstruction.Deselect();
            }
            this.SelectedInstruction = CEE;
            if (this.OnInstructionSelected != null)
            {
                this.OnInstructionSelected(CEE);
            }
        }

        internal void Instruction_MouseDownRepeated(CodeEditorElement CEE)
        {
            if (this.OnInstructionDoubleClicked != null)
            {
                this.OnInstructionDoubleClicked(CEE);
            }
        }

        internal void Instruction_Removed(CodeEditorElement CEE)
        {
            if (this.SelectedInstruction == CEE)
            {
                this.SelectedInstruction = null;
            }
        }

        internal void Join_MouseDownRepeated(ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ)
        {
            if (this.OnJoinDoubleClicked != null)
            {
                this.OnJoinDoubleClicked(CCEE, CEJ);
            }
        }

        public void Insert(CodeEditorJoin CEJ, CodeEditorElement Instruction)
        {
            // Inserting the instruction and then a new join at the same index gives new join,
            // instruction, CEJ, so the new instruction sits just before the clicked join.
            int index = this.SPLayoutRoot.Children.IndexOf(CEJ);
            this.SPLayoutRoot.Children.Insert(index, Instruction);
            this.SPLayoutRoot.Children.Insert(index, new CodeEditorJoin(this));
        }

        public void Remove(CodeEditorElement CEE)
        {
            // Clears the selection first if it points at the instruction being removed.
            this.Instruction_Removed(CEE);
            // The join paired with an instruction sits just before it, so removing at index - 1
            // twice drops the join and then the instruction that shifted into its place.
            int index = this.SPLayoutRoot.Children.IndexOf(CEE) - 1;
            this.SPLayoutRoot.Children.RemoveAt(index);
            this.SPLayoutRoot.Children.RemoveAt(index);
        }

        private void SZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A slider value of 1.254, for example, shows as 125%; marking the event handled stops
            // it from bubbling further.
            this.TBZoom.Text = Math.Floor(e.NewValue * 100.0).ToString() + "%";
            e.Handled = true;
        }

        public delegate void CodeEditorCanvasEvent(CodeEditorElement CEE);

        public delegate void CodeEditorCanvasExtendedEvent(ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ);
    }
}
