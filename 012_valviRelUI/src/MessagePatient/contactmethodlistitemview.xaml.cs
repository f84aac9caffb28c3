/*
 * Code-behind for the contact method list item view; it only loads its markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.MessagePatient
{
    public partial class ContactMethodListItemView : UserControl 
    {
        public ContactMethodListItemView()
        {
            InitializeComponent();
        }
    }
}
