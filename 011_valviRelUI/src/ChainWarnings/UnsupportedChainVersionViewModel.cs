/*
 * View model for the two incompatibility warnings: an out-of-date toolbar or an invalid .NET
 * Framework version. Each public factory fixes the header and the IsChainVersionUpgrade flag, and
 * IsFrameworkUpgrade is always its inverse, so a view can show one branch. All four commands are
 * created in both cases. They reach the services only when executed, so the protected constructor
 * also accepts subclasses that pass no services.
 */
using System.Windows.Input;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ChainWarnings
{
    /// <summary>
    /// View model for when the version installed on the machine is out of date or incompatible.
    /// </summary>
    public class UnsupportedChainVersionViewModel : ViewModelBase
    {
        /// <summary>
        /// The headers are public constants so the factories and subclasses share the same text.
        /// </summary>
        public const string ChainVersionHeader = "Valvirel Toolbar Update Required";
        public const string FrameworkVersionHeader = ".NET Framework Version Invalid";

        public static UnsupportedChainVersionViewModel CreateChainInvalid(IUriOpenerService uriOpenerService, IApiConstants apiConstants)
        {
            return new UnsupportedChainVersionViewModel(uriOpenerService, apiConstants, ChainVersionHeader, true);
        }

        public static UnsupportedChainVersionViewModel CreateFrameworkInvalid(IUriOpenerService uriOpenerService, IApiConstants apiConstants)
        {
            return new UnsupportedChainVersionViewModel(uriOpenerService, apiConstants, FrameworkVersionHeader, false);
        }
  
        /// <summary>
        /// Protected so that creation goes through the factories or a subclass.
        /// </summary>
        protected UnsupportedChainVersionViewModel(IUriOpenerService uriOpenerService, IApiConstants apiConstants,
            string header, bool isChainVersionUpgrade)
        {
            Header = header;
            IsChainVersionUpgrade = isChainVersionUpgrade;

            // WebServerUrl is read when the command runs, and the download path is appended to it.
            RepairChain = new RelayCommand(() => uriOpenerService.Open(apiConstants.WebServerUrl + "/api/desktop/download/utilityexe"));
            UpgradeFramework = new RelayCommand(() => uriOpenerService.Open("https://dotnet.microsoft.com/en-us/download/dotnet-framework"));
            SupportWebsiteCommand = new RelayCommand(() => uriOpenerService.OpenGetHelpPage());
            // Drafts an email with a fixed recipient and subject and leaves the other arguments
            // null.
            SupportEmailCommand = new RelayCommand(() => uriOpenerService.OpenDraftEmail("support@toolbar-support.example", null, null, "Unsupported version of Valvirel toolbar", null));
        }

        public string Header { get; }
        public bool IsChainVersionUpgrade { get; }
        /// <summary>
        /// Derived rather than stored, so exactly one of the two flags is true.
        /// </summary>
        public bool IsFrameworkUpgrade => !IsChainVersionUpgrade;
        public ICommand RepairChain { get; }
        public ICommand UpgradeFramework { get; }
        public ICommand SupportWebsiteCommand { get; }
        public ICommand SupportEmailCommand { get; }
    }
}
