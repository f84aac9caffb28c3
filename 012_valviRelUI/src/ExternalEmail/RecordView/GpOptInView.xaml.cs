using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail.RecordView;

public partial class GpOptInView : UserControl
{
    /// <summary>
    /// Only loads the XAML. The constructor adds no behaviour of its own.
    /// </summary>
    public GpOptInView()
    {
        InitializeComponent();
    }
}
