/*
 * Callbacks an owner gives function editors: add a new function and get its list item, restore a
 * backup, or open an item in the function editor.
 */
using System.Xml.Linq;
using NorsaVia.UserControls;

namespace NorsaVia.BaseClasses
{
    public interface IAddRestoreOpenFunctionCodeChildWindowPane
    {
        OneColumnListItem AddFunctionCode(XElement Function);
        void RestoreFunctionCode(XElement Function);
        void OpenFunctionCode(OneColumnListItem OCLI);
    }
}
