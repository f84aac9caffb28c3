/*
 * Builds a SimpleEditableContact by passing fixed sample values straight to the base constructor.
 * These are a name, a service and an institution each with id 1, a long filler description, a
 * phone number, a web address and an email. It also passes a predicate that accepts any value,
 * true and null.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail.ContactCard;

namespace valviRel.UI.DesignerViewModels
{
    public class SimpleEditableContactMock : SimpleEditableContact
    {
        public SimpleEditableContactMock()
        : base(
            "Dr Green and Co.",
            new EmailContactService(1, "Haematology"),
            new EmailContactInstitution(1, "Riverside Hospital, Northtown"),
            "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in volupt",
            "012345 678900",
            "https://clinic-portal.example",
            "haemo.riverside@clinic.example",
            _ => true, 
            true,
            null)
        {
        }
    }
}
