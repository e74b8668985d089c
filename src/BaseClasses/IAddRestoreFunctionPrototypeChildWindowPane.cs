/*
 * Callbacks an owner gives a prototype editor: add a new element, or restore a backup.
 */
using System.Xml.Linq;

namespace NorsaVia.BaseClasses
{
    public interface IAddRestoreFunctionPrototypeChildWindowPane
    {
        void AddFunctionPrototype(XElement Function);
        void RestoreFunctionPrototype(XElement Function);
    }
}
