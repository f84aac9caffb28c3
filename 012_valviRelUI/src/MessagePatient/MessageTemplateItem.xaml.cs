/*
 * Code-behind for a XAML view that only loads its markup when constructed.
 */
namespace valviRel.UI.MessagePatient
{
    public partial class MessageTemplateItem
    {
        public MessageTemplateItem()
        {
            this.InitializeComponent();
        }
    }
}
