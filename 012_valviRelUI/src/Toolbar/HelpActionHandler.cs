using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// Runs the help a connection message offers: its own action, the EMAS guide or the
    /// troubleshooting guide.
    /// </summary>
    public class HelpActionHandler : IHelpActionHandler
    {
        private readonly IWindowFactory _windowFactory;
        private readonly IUriOpenerService _uriOpenerService;

        public HelpActionHandler(IWindowFactory windowFactory, IUriOpenerService uriOpenerService)
        {
            _windowFactory = windowFactory;
            _uriOpenerService = uriOpenerService;
        }

        public void Handle(HelpAction help, bool openGetHelpIfNull = true)
        {
            switch (help)
            {
                case null:
                    if (openGetHelpIfNull)
                        _uriOpenerService.OpenGetHelpPage();
                    break;
                case BoundHelpAction bound:
                    bound.Launch();
                    break;
                case EmasGuideAction _:
                    _windowFactory.LaunchEmasHelpWindow();
                    break;
                case TroubleshootingAction _:
                    _windowFactory.LaunchToubleshooting();
                    break;
            }
        }
    }
}
