/*
 * Subclasses EditGlobalContactDetailsViewModel with a parameterless constructor whose base
 * receives a design-time email service, scheduler and a SimpleEditableContact filled with fixed
 * text.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail.ContactCard;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels.AddContact
{
    internal class EditGlobalContactDetailsMockViewModel : EditGlobalContactDetailsViewModel
    {
        /// <summary>
        /// The service and institution both use id 0, the one-argument lambda returns true for any
        /// input, the boolean is false, and the last argument is an empty lambda.
        /// </summary>
        public EditGlobalContactDetailsMockViewModel() : base(
            new DesignTimeEmailService(),
            DesignTimeScheduler.Instance,
            new SimpleEditableContact(
                "Display name",
                new EmailContactService(0, "Service"),
                new EmailContactInstitution(0, "Institution"),
                "Notes",
                "012345 678900",
                "https://www.vendor.example",
                "email@address.example",
                _ => true,
                false,
                () => { }))
        {

        }
    }
}
