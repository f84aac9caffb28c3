/*
 * Code-behind for the record sections view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail.RecordView;

public partial class RecordSectionsView : UserControl
{
    public RecordSectionsView()
    {
        InitializeComponent();
    }
}
