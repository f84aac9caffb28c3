/*
 * Code-behind for the contact activity view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail.ContactCard;

public partial class ContactActivityView : UserControl
{
    public ContactActivityView()
    {
        InitializeComponent();
    }
}
