using System;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.ViewModels;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared;

namespace valviRel.UI.Voip
{
    /// <summary>
    /// Calling panel: the patient open in the clinical system and a button per number, each
    /// starting the call in the web app. The identity service is taken as WindowFactory hands it
    /// in; the web app service signs in itself before the call page opens.
    /// </summary>
    public class VoipViewModel : ViewModelBase, IVoipViewModel, IDisposable
    {
        private readonly IChainWebAppService _chainWebAppService;
        private readonly IDisposable _subscription;
        private bool _hasPatientDetails;
        private string _patientName;
        private ButtonViewModel _mobile;
        private ButtonViewModel _home;
        private string _otherText;

        public VoipViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IClinicalSystemService clinicalSystemService,
            IChainWebAppService chainWebAppService,
            IIdentityProvider identityService)
        {
            _chainWebAppService = chainWebAppService;
            _mobile = _CreateCallButton(null);
            _home = _CreateCallButton(null);
            Other = ButtonFactory.CreateWithDisabledWhilePerform(
                () => _chainWebAppService.BeginVoipCall(VoipNumberSanitiser.SanitiseForVoipCall(OtherText)),
                true, "Call", "", false);

            _subscription = clinicalSystemService.GetObservableVoipDetails()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(x => _Update(x.Item1 ? x.Item2 : null));
        }

        public bool HasPatientDetails
        {
            get => _hasPatientDetails;
            private set => SetProperty(ref _hasPatientDetails, value);
        }

        public string PatientName
        {
            get => _patientName;
            private set => SetProperty(ref _patientName, value);
        }

        public ButtonViewModel Mobile
        {
            get => _mobile;
            private set => SetProperty(ref _mobile, value);
        }

        public ButtonViewModel Home
        {
            get => _home;
            private set => SetProperty(ref _home, value);
        }

        public string OtherText
        {
            get => _otherText;
            set => SetPropertyWithAction(ref _otherText, value, text => Other.Enabled = VoipNumberSanitiser.IsValidNumber(text));
        }

        public ButtonViewModel Other { get; }

        private void _Update(PatientVoipDetails details)
        {
            HasPatientDetails = details != null;
            PatientName = details?.Patient?.FullName;
            Mobile = _CreateCallButton(details?.MobileNumber);
            Home = _CreateCallButton(details?.HomeNumber);
        }

        /// <summary>
        /// The button shows the number as recorded; it is enabled only when the number can be
        /// dialled.
        /// </summary>
        private ButtonViewModel _CreateCallButton(string number) =>
            ButtonFactory.CreateWithDisabledWhilePerform(
                () => _chainWebAppService.BeginVoipCall(VoipNumberSanitiser.SanitiseForVoipCall(number)),
                true, number, "", VoipNumberSanitiser.IsValidNumber(number));

        public void Dispose() => _subscription.Dispose();
    }
}
