using System.Windows;
using System.Windows.Controls;
using Validation;
using Cyredor.Compute.DesktopUtils.Logging;
using Cyredor.Compute.DesktopUtils.WPF;


namespace Cyredor.Compute.Excel
{
  /// <summary>
  /// Interaction logic for status.xaml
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
