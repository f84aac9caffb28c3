/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail.AddContact;

public partial class EditContactDetailsView : UserControl
{
    public EditContactDetailsView()
    {
        InitializeComponent();
    }
}
