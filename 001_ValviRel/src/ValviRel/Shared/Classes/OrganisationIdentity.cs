namespace valviRel.Shared.Classes
{
    /// <summary>
    /// ValviRelId is the key AuthorisedUserState uses to decide whether two organisations are the
    /// same one. The other fields only count through the serialized comparison.
    /// </summary>
    public class OrganisationIdentity
    {
        public static OrganisationIdentity Empty { get; } = new OrganisationIdentity(null, null, null, null, null, null);

        /// <summary>
        /// Id only; every other field is null.
        /// </summary>
        public static OrganisationIdentity FromId(int? id)
        {
            return new OrganisationIdentity(id, null, null, null, null, null);
        }

        public OrganisationIdentity(int? id, string nationalCode, string name, string phoneNumber, string addressDisplay, int? altatecCdb)
        {
            ValviRelId = id;
            NationalCode = nationalCode;
            Name = name;
            PhoneNumber = phoneNumber;
            AddressDisplay = addressDisplay;
            AltatecCdb = altatecCdb;
        }

        public int? ValviRelId { get; }
        public string NationalCode { get; }
        public string Name { get; }
        public string PhoneNumber { get; }
        public string AddressDisplay { get; }
        public int? AltatecCdb { get; }
    }
}
