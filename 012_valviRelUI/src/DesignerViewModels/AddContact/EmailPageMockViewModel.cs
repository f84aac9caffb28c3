/*
 * Email page view model with fixed data: an always-true predicate, a sample address and an
 * already-completed callback.
 */
using valviRel.UI.ExternalEmail.AddContact;
using System.Threading.Tasks;

namespace valviRel.UI.DesignerViewModels.AddContact
{
    public class EmailPageMockViewModel : EmailPageViewModel
    {
        public EmailPageMockViewModel() : base(_ => true, null, "test.user@mail.example", () => Task.CompletedTask, null) { }
    }

}
