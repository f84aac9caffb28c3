/*
 * Pages local command entries through the shared paginating base with fixed settings.
 */
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class LocalCommandsViewModel : PaginatingViewModel<ContentCommandDisplayViewModel>
    {
        public LocalCommandsViewModel() : base(100, 0.05) { }
    }
}
