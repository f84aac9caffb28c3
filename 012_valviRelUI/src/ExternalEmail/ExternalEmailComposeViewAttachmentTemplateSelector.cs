/*
 * Chooses between the referral and default attachment templates for the compose view.
 */
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail
{
    internal class ExternalEmailComposeViewAttachmentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate ReferralTemplate { get; set; }

        /// <summary>
        /// A null item gets DefaultTemplate. Any other non-null item is cast, so an object that is
        /// not an ExternalEmailComposeViewModel throws InvalidCastException.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) => item != null && ((ExternalEmailComposeViewModel)item).UseReferralView ? ReferralTemplate : DefaultTemplate;
    }
}
