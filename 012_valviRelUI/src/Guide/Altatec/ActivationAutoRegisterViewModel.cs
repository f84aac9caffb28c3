/*
 * View model for the Altatec auto-register step. It only carries the organisation id it was given,
 * which may be null, and has no other state or behaviour.
 */
using System.Reactive.Threading.Tasks;
using System.Timers;
using System.Windows;
using valviRel.Shared.AsyncHelpers;
using valviRel.UI.Shared;
using valviRel.WindowsForms;
using Serilog;

namespace valviRel.UI.Guide.Altatec
{
    public class ActivationAutoRegisterViewModel : ViewModelBase
    {
        public ActivationAutoRegisterViewModel(int? organisationId)
        {
            OrganisationId = organisationId;
        }

        public int? OrganisationId { get; }
    }
}
