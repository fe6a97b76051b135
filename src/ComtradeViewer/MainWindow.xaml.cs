using System.Windows;

namespace ComtradeViewer;
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window, IMainWindow
{
    /// <summary>
    /// Returns this instance, so code holding only IMainWindow can reach the underlying Window.
    /// </summary>
    public Window Window { get { return this; } }

    public MainWindow()
    {
        InitializeComponent();
    }

    public void ResetChartScrollViewer()
    {
        _ChartScrollViewer.ScrollToTop();
    }

    /// <summary>
    /// Requires DataContext to be a MainViewModel; Init runs first, so the view model already holds
    /// this window when the loaded command executes.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        ((MainViewModel)DataContext).Init(this);
        ((MainViewModel)DataContext).CmdWndLoaded.Execute(null);
    }
}
