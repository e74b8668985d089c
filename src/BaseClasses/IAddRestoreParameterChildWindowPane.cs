/*
 * Callbacks an owner gives a parameter editor: add one, or restore a backup.
 */
using System.Xml.Linq;

namespace NorsaVia.BaseClasses
{
    public interface IAddRestoreParameterChildWindowPane
    {
        void AddParameter(XElement Parameter);
        void RestoreParameter(XElement Parameter);
    }
}
