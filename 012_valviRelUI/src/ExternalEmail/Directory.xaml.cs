using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// The contact directory a DirectoryViewModel shows: the matching contacts, each chosen by a
    /// click, and the option to send to an address that is no contact.
    /// </summary>
    public partial class Directory : UserControl
    {
        public Directory()
        {
            InitializeComponent();
        }
    }
}
