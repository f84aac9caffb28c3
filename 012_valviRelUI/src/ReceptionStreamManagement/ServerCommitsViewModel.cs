/*
 * Pages server commit entries through the shared paginating base with fixed settings.
 */
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class ServerCommitsViewModel : PaginatingViewModel<ContentCommitDisplayViewModel>
    {
        public ServerCommitsViewModel() : base(100, 0.05) { }
    }
}
