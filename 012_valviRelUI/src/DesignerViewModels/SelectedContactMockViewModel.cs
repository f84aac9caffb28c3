/*
 * Derives from the selected contact view model with null services and one sample email contact, so
 * the contact card has data to show.
 */
using Valvirel.Library.Extensions;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Commands;
using valviRel.UI.ExternalEmail;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Shared.Services.Email;

namespace valviRel.UI.DesignerViewModels
{
    public class SelectedContactMockViewModel : SelectedContactViewModel
    {
        /// <summary>
        /// The contact has a service with id 1 and is marked as user-created; the two callbacks
        /// come from Actions.Empty, and the predicate returns true for any contact.
        /// </summary>
        public SelectedContactMockViewModel()
            : base(
            null,
            null,
            null,
            null,
            new EmailContact(
                "id",
                "joe.bloggs@hospital.example",
                "Joe Bloggs",
                "The Local Hospital",
                new EmailContactService(1, "Some Service"),
                null,
                EmailContactSourceType.UserCreatedEmailContact,
                false,
                null,
                null,
                null,
                null,
                null
            ),
            Actions.Empty,
            Actions.Empty<EmailContact>,
            _ => true
            )
        { }
    }
}
