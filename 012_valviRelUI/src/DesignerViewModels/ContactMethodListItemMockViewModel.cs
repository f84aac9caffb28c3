/*
 * Builds a contact-method item from fixed constructor values: a number string, a description, the
 * medical-record source and the pending delivery state.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;

#pragma warning disable 1591

namespace valviRel.UI.DesignerViewModels
{
	public class ContactMethodListItemMockViewModel : ContactMethodListItem
	{
		public ContactMethodListItemMockViewModel() : base(
			"07790000000", "Example description", ContactMethodSource.MedicalRecord, PatientAdviceMessageDelivery.Pending)
		{
		}
	}
}
