/*
 * Parameterless subclass for design-time data showing the toolbar-update variant; null services
 * matter only if a command runs.
 */
using valviRel.UI.ChainWarnings;

namespace valviRel.UI.DesignerViewModels
{
    public class UnsupportedChainVersionMockViewModel : UnsupportedChainVersionViewModel
    {
        public UnsupportedChainVersionMockViewModel() : base(null, null,
            UnsupportedChainVersionViewModel.ChainVersionHeader, true)
        {
        }
    }
}
