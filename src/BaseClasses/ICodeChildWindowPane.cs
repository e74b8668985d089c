using NorsaVia.UserControls;

namespace NorsaVia.BaseClasses
{
    /// <summary>
    /// A pane with a CodeEditorCanvas; NorsaViaWindow.AddInstruction calls it back with the chosen
    /// instruction.
    /// </summary>
    public interface ICodeChildWindowPane
    {
        void AddInstruction(string Instruction, ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ);
    }
}
