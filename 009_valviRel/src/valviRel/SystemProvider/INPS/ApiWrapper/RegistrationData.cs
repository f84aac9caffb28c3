/*
 * Holds an organisation and user pair. OrganisationNationalCode reads Organisation on each access,
 * so a null organisation throws only when that code is read.
 */
using valviRel.Domain;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class RegistrationData
    {
        public RegistrationData(IPrincipalSystemOrganisation organisation, IPrincipalSystemUser user)
        {
            Organisation = organisation;
            User = user;
        }
        
        public IPrincipalSystemOrganisation Organisation { get; }
        public IPrincipalSystemUser User { get; }

        public string OrganisationNationalCode => Organisation.NationalCode;
    }
}
