/*
 * Adds a parameterless constructor passing null for both base arguments.
 */
using valviRel.UI.Login;

namespace valviRel.UI.DesignerViewModels
{
    public class EmailInputMockViewModel : EmailInputViewModel
    {
        public EmailInputMockViewModel()
            : base(null, null) { }
    }
}
