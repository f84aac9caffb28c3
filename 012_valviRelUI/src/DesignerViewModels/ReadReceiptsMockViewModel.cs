/*
 * Passes the base class a list of two fixed receipts, one read and one unread, plus true as its
 * second argument.
 */
using System.Collections.Immutable;
using valviRel.UI.PatientThread;

namespace valviRel.UI.DesignerViewModels
{
	public class ReadReceiptsMockViewModel : ReadReceiptsViewModel
	{
		public ReadReceiptsMockViewModel() : base(ImmutableArray.Create(
			new ReadReceiptViewModel(true, "Read by Dr Barry Biggins (09:23am)"),
			new ReadReceiptViewModel(false, "Nurse Brenda Brondings (unread)")), true)
		{ }
	}
}
