/*
 * Abstract base for editor elements that hold other elements: subclasses must place an element at
 * a join and remove one.
 */
using NorsaVia.UserControls ;

namespace NorsaVia.BaseClasses
{
    public abstract class ContainerExpressionEditorElement : ExpressionEditorElement
    {
        public abstract void Set( ExpressionEditorJoin EEJ, ExpressionEditorElement Expression ) ;

        internal abstract void Remove( ExpressionEditorElement EEE ) ;
    }
}
