using System.Windows;

namespace NorsaVia.Manager
{
    /// <summary>
    /// Opens NorsaViaWindow on the project folder given as the first argument.
    /// </summary>
    public partial class App : Application
    {
    }
}
