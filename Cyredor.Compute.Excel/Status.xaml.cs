using System.Windows;
using System.Windows.Controls;
using static Cyredor.Compute.DesktopUtils.Logging;


namespace Cyredor.Compute.Excel
{
  /// <summary>
  /// Interaction logic for Status.xaml
  /// </summary>
  public partial class Status : Window
  {
    /// <summary>
    /// Empty status window.
    /// </summary>
    public Status()
    {
      InitializeComponent();
    }
  }
}
