/*
 * Derives from AttachPatientRecordSummaryButtonViewModel, and its parameterless constructor passes
 * null for all three base arguments.
 */
using System.Collections.Immutable;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.DesignerViewModels
{
  public class AttachPatientRecordSummaryButtonMockViewModel : AttachPatientRecordSummaryButtonViewModel
  {
    public AttachPatientRecordSummaryButtonMockViewModel() : base( null, null, null ) {}
  }
}
