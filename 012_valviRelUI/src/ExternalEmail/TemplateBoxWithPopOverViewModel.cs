using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// The compose window's template box: the clinician templates, narrowed to those whose title
    /// holds the typed text; picking one hands it to the compose window, which also writes its
    /// title back into the box.
    /// </summary>
    public class TemplateBoxWithPopOverViewModel : ViewModelBase
    {
        private readonly IChainWebAppService _chainWebAppService;
        private ImmutableArray<Template> _allTemplates = ImmutableArray<Template>.Empty;
        private ImmutableArray<Template> _templates = ImmutableArray<Template>.Empty;
        private string _text;

        public TemplateBoxWithPopOverViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IExternalEmailService externalEmailService,
            IChainWebAppService chainWebAppService,
            Action<Template> onTemplateSelected)
        {
            _chainWebAppService = chainWebAppService;
            SelectTemplateCommand = new RelayCommand<Template>(onTemplateSelected);
            ManageTemplatesCommand = new AsyncRelayCommand(() => _chainWebAppService?.OpenManageSolvelinTemplates() ?? Task.CompletedTask);
            // The designer passes no service: the box then stays empty.
            LoadTemplatesCommand = new AsyncRelayCommand(async () =>
            {
                var result = await (externalEmailService?.GetClinicianMessagingService()?.GetTemplates() ?? Task.FromResult<GetTemplatesResult>(null));
                _allTemplates = result?.Success == true ? result.Templates.ToImmutableArray() : ImmutableArray<Template>.Empty;
                _Filter();
            });
        }

        public string Text
        {
            get => _text;
            set => SetPropertyWithAction(ref _text, value, _ => _Filter());
        }

        public ImmutableArray<Template> Templates
        {
            get => _templates;
            private set => SetProperty(ref _templates, value);
        }

        public ICommand LoadTemplatesCommand { get; }

        public ICommand SelectTemplateCommand { get; }

        public ICommand ManageTemplatesCommand { get; }

        private void _Filter() =>
            Templates = _text.IsNullEmptyOrWhiteSpace()
                ? _allTemplates
                : _allTemplates.Where(t => t.Title?.IndexOf(_text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToImmutableArray();
    }
}
