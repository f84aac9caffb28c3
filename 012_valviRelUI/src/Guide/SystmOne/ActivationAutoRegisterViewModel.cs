/*
 * Empty SystmOne auto-register view model: it takes no arguments and exposes no state or commands.
 */
using System.Reactive.Threading.Tasks;
using System.Timers;
using System.Windows;
using valviRel.Shared.AsyncHelpers;
using valviRel.UI.Shared;
using valviRel.WindowsForms;
using Serilog;

namespace valviRel.UI.Guide.SystmOne
{
    public class ActivationAutoRegisterViewModel : ViewModelBase
    {
        public ActivationAutoRegisterViewModel()
        {
        }
    }
}
