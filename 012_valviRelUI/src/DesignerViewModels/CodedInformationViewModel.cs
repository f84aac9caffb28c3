/*
 * Wraps a coded-information entity as a described list item. It copies the entity's description
 * and code, and keeps the entity itself in Item.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class CodedInformationViewModel : DescribedItem
	{
		private CodedInformationViewModel(CodedInformation codedInfo)
		{
			Description = codedInfo.Description;
			Code = codedInfo.Code;
			Item = codedInfo;
		}

		/// <summary>
		/// Null maps to null, so callers can convert an optional entity without checking it first.
		/// </summary>
		public static CodedInformationViewModel FromCodedInformation(CodedInformation codedInformation)
		{
			return codedInformation == null ? null : new CodedInformationViewModel(codedInformation);
		}

		public override string Description { get; }

		public MedicalCode Code { get; }
		
		public CodedInformation Item { get; }
	}
}
