using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.ReceptionStream
{
  /// <summary>
  /// Interaction logic for ReasonView.xaml
  /// </summary>
  public partial class ReasonView : UserControl
  {
    /// <summary>
    /// Only loads the XAML. There is no other logic here.
    /// </summary>
    public ReasonView()
    {
      InitializeComponent();
    }
  }
}
