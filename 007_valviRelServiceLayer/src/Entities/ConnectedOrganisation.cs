namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The organisation the clinical system is connected to, with the clinical-system user shown
    /// in the organisation-connected window.
    /// </summary>
    public class ConnectedOrganisation
    {
        public ConnectedOrganisation(string organisationName, string nationalCode, string systemUsername, bool hasLocalSystemConnection)
        {
            OrganisationName = organisationName;
            NationalCode = nationalCode;
            SystemUsername = systemUsername;
            HasLocalSystemConnection = hasLocalSystemConnection;
        }

        public string OrganisationName { get; }
        public string NationalCode { get; }
        public string SystemUsername { get; }
        /// <summary>
        /// False when the organisation was chosen by the user rather than read from a running
        /// clinical system.
        /// </summary>
        public bool HasLocalSystemConnection { get; }
    }
}
