/*
 * Declares the window members that the view model needs to call back into.
 */
using System.Windows;

namespace ComtradeViewer
{
    public interface IMainWindow
    {
        Window Window { get; }
        void ResetChartScrollViewer();
    }
}
