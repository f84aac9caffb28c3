/*
 * Holds whether the toolbar is connecting and derives button opacity from it: 0.6 while connecting
 * and 1.0 otherwise.
 */
namespace valviRel.UI.Toolbar
{
    public class ToolbarLoadState
    {
        public ToolbarLoadState(bool isToolbarConnecting)
        {
            IsToolbarConnecting = isToolbarConnecting;
        }

        public bool IsToolbarConnecting { get; }

        public double ButtonOpacity => IsToolbarConnecting
            ? 0.6
            : 1.0;
    }
}
