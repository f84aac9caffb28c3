/*
 * Implements IExternalEmailSentConfirmationViewModel with a fixed success message and the assign
 * message shown. CurrentDisplay is null and the test-flow banner flag is false.
 */
using valviRel.UI.ExternalEmail;

namespace valviRel.UI.DesignerViewModels
{
    public class ExternalEmailSentConfirmationMockViewModel : IExternalEmailSentConfirmationViewModel
    {
        public object CurrentDisplay { get; }
        public bool DisplayTestFlowBanner { get;  }

        public string SuccessMessage { get; } =
            "Great! Your email to [email] about Jane Doe has been sent!";

        public bool DisplayAssignMessage { get; } = true;
    }
}
