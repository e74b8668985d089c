using NorsaVia.UserControls;

namespace NorsaVia.BaseClasses
{
    /// <summary>
    /// Base for code editor blocks that hold nested instructions, with placing and removal left to
    /// subclasses.
    /// </summary>
    public abstract class ContainerCodeEditorElement : CodeEditorElement
    {
        public abstract void Insert(CodeEditorJoin CEJ, CodeEditorElement Instruction);

        internal abstract void Remove(CodeEditorElement Instruction);
    }
}
