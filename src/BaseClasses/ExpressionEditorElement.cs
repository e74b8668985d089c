/*
 * Abstract base for the user controls that make up an expression editor. Each element keeps its
 * canvas, its enclosing container and the XML expression it edits. Subclasses supply validation,
 * selection clearing, parameter access and a description.
 */
using System;
using System.Collections.Generic;
using NorsaVia.UserControls;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NorsaVia.BaseClasses
{
    public abstract class ExpressionEditorElement : UserControl
    {
        internal ExpressionEditorCanvas Canvas;
        internal ContainerExpressionEditorElement Container;
        internal XElement Expression;

        protected bool IsSelected;
        internal abstract void Deselect();

        public abstract bool CheckExpression(bool AllowOptional);
        /// <summary>
        /// An element with no container is left untouched. Otherwise the container drops it first,
        /// then the canvas is notified, so Canvas must be set whenever Container is.
        /// </summary>
        public void Remove()
        {
            if (Container != null)
            {
                Container.Remove(this);
                Canvas.Expression_Removed(this);
            }
        }
        public abstract ExpressionEditorElement GetParameter(int Index);
        public abstract IEnumerable<ExpressionEditorElement> EnumerateParameters();
        public abstract string Description { get;set;}
    }
}
