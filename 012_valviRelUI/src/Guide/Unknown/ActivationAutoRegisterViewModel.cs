/*
 * Empty view model for the auto-register step in the Unknown guide; it has no members beyond its
 * base class.
 */
using System.Reactive.Threading.Tasks;
using System.Timers;
using System.Windows;
using valviRel.Shared.AsyncHelpers;
using valviRel.UI.Shared;
using valviRel.WindowsForms;
using Serilog;

namespace valviRel.UI.Guide.Unknown
{
    public class ActivationAutoRegisterViewModel : ViewModelBase
    {
        public ActivationAutoRegisterViewModel()
        {
        }
    }
}
