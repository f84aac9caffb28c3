/*
 * Builds one fixed EmailContact for design-time previews. Named arguments tie each value to its
 * intended constructor parameter.
 */
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.DesignerViewModels
{
    public class EmailContactMock : EmailContact
    {
        /// <summary>
        /// The service and the institution both carry id 1 and match the ones
        /// DesignTimeEmailService returns, so the two mocks agree in a designer. The contact is not
        /// hidden and has a long placeholder description that stops mid-word. Street, city, county
        /// and postcode are all null.
        /// </summary>
        public EmailContactMock() : base(contactIdentity: "contactid",
                                emailAddress: "haemo.stjude@nhs.net",
                                title: "Dr Hale and Co.",
                                nickname: "valviRel Surgery",
                                service: new EmailContactService(1, "Haematology"),
                                institution: new EmailContactInstitution(1, "St Jude's Hospital, Manchester"),
                                sourceType: EmailContactSourceType.ValviRel,
                                hidden: false,
                                description: "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in volupt",
                                street: null,
                                city: null,
                                county: null,
                                postcode: null)
        { }
    }
}
