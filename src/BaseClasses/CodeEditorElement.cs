/*
 * Base class for visual code-editor elements that sit on a canvas, may be nested in a container,
 * and are tied to an XML instruction element. Subclasses supply deselection, a description and the
 * enumerations of child instructions for each branch.
 */
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Generic;
using NorsaVia.UserControls;

namespace NorsaVia.BaseClasses
{
    public abstract class CodeEditorElement : UserControl
    {
        internal CodeEditorCanvas Canvas;
        internal ContainerCodeEditorElement Container;
        internal XElement Instruction;
        protected bool IsSelected;

        internal abstract void Deselect();

        public abstract IEnumerable<CodeEditorElement> EnumerateInstructions();
        public abstract IEnumerable<CodeEditorElement> EnumerateTryInstructions();
        public abstract IEnumerable<CodeEditorElement> EnumerateCatchInstructions();
        public abstract IEnumerable<CodeEditorElement> EnumerateTruePathInstructions();
        public abstract IEnumerable<CodeEditorElement> EnumerateFalsePathInstructions();
        public abstract string Description { get; set; }

        /// <summary>
        /// A nested element is first detached from its container, and then the canvas is told it
        /// was removed. An element with no container is removed by the canvas itself.
        /// </summary>
        public void Remove()
        {
            if (Container != null)
            {
                Container.Remove(this);
                Canvas.Instruction_Removed(this);
            }
            else
            {
                Canvas.Remove(this);
            }
        }       
    }
}
