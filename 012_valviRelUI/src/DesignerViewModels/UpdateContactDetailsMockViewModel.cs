/*
 * Builds an UpdateContactDetailsViewModel with null for its first two arguments and a fixed
 * EmailContact from _GetEmailContact. Its two callbacks are empty actions.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.UI.ExternalEmail;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    internal class UpdateContactDetailsMockViewModel : UpdateContactDetailsViewModel
    {
        public UpdateContactDetailsMockViewModel()
            : base(null, null, _GetEmailContact(), Actions.Empty, Actions.Empty) { }

        private static EmailContact _GetEmailContact()
        {
            return new EmailContact("1", "test@clinic.example");
        }
    }
}
