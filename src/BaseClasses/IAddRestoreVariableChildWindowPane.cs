/*
 * Callbacks an owner gives a variable editor: add one, or restore a backup.
 */
using System.Xml.Linq;

namespace NorsaVia.BaseClasses
{
    public interface IAddRestoreVariableChildWindowPane
    {
        void AddVariable(XElement Variable);
        void RestoreVariable(XElement Variable);
    }
}
