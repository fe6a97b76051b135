using System.Windows;

namespace ComtradeViewer;
/// <summary>
/// Shows the program's version and the licence. The button is the dialog's cancel button, so it
/// closes it.
/// </summary>
public partial class AboutDlg : Window
{
    public AboutDlg(LcnsMngr.Params a_lcnsParams)
    {
        InitializeComponent();
        _Version.Text = $"Версия {ThisAssembly.Git.SemVer.Major}.{ThisAssembly.Git.SemVer.Minor}.{ThisAssembly.Git.SemVer.Patch}";
        _Commit.Text = $"Коммит {ThisAssembly.Git.Commit} от {ThisAssembly.Git.CommitDate}";
        _License.Text = $"Лицензия: {a_lcnsParams.LicenseType}, действует до {a_lcnsParams.EndData:dd.MM.yyyy}";
    }
}
