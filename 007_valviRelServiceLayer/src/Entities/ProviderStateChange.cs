/*
 * Describes a change in provider connection state, with header and description text, the patient
 * involved and a help action.
 */
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Entities
{
    public class ProviderStateChange
    {
        /// <summary>
        /// Shared closed state with empty texts and no patient or help action, so consumers must
        /// handle a null Patient and a null OpenHelp.
        /// </summary>
        public static ProviderStateChange Closed { get; } = new ProviderStateChange(ConnectionType.Closed, "", "", null, null);

        public ProviderStateChange(ConnectionType connectionType, string headerText, string descriptionText, PatientIdentity patient, HelpAction openHelp)
        {
            ConnectionType = connectionType;
            HeaderText = headerText;
            DescriptionText = descriptionText;
            Patient = patient;
            OpenHelp = openHelp;
        }

        public ConnectionType ConnectionType { get; }
        public string HeaderText { get; }
        public string DescriptionText { get; }
        public HelpAction OpenHelp { get; }
        public PatientIdentity Patient { get; }
    }
}
