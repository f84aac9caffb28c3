/*
 * Represents one selectable use case as display data plus a command, and can report whether that
 * use case's template carries medical codes. The constructor stores the supplied command, text,
 * icon and background brush unchanged. InitializeCommand separately asks the clinician messaging
 * service for the use case's template and sets HasSnomedTag from it.
 */
namespace valviRel.UI.ExternalEmail
{
    using System;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Media;

    using valviRel.ServiceLayer.Entities.ClinicianMessaging;
    using valviRel.ServiceLayer.Interfaces;

    using Valvirel.Library.Extensions;

    public class UseCaseOptionViewModel : ViewModelBase
    {
        private bool _hasSnomedTag;

        public UseCaseOptionViewModel(IExternalEmailService externalEmailService, UseCase useCase, ICommand command, string text, DrawingImage imageSource,
            SolidColorBrush imageBackgroundColour)
        {
            // The constructor does not run this command. HasSnomedTag stays false until a caller
            // executes InitializeCommand and the lookup completes.
            InitializeCommand = new AsyncRelayCommand(async () =>
            {
                var getTemplateResult = await externalEmailService.GetClinicianMessagingService().GetTemplateByUseCase(useCase);
                var template = getTemplateResult.Success ? getTemplateResult.Template : null;
                // A failed lookup gives a null template, so the lifted comparison null == true
                // yields false. Otherwise the flag is true only when the template has at least one
                // medical code.
                HasSnomedTag = template?.MedicalCodes.Any() == true;
            });

            Command = command;
            Text = text;
            ImageSource = imageSource;
            ImageBackgroundColour = imageBackgroundColour;
        }

        public ICommand InitializeCommand { get; }

        public ICommand Command { get; }

        public string Text { get; }

        public DrawingImage ImageSource { get; }

        public SolidColorBrush ImageBackgroundColour { get; }

        public bool HasSnomedTag
        {
            get => _hasSnomedTag;
            // SetProperty updates the backing field through ViewModelBase, so the value is
            // assigned after the awaited lookup rather than fixed at construction.
            set => SetProperty(ref _hasSnomedTag, value);
        }
    }
}
