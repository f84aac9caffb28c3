using valviRel.ServiceLayer.Entities;
using static valviRel.ServiceLayer.Entities.CommunicationConsent;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// One row of the contact selector: a mobile number or an email address, with the patient's
    /// consent for that mode. A disabled row keeps the reason it cannot be chosen.
    /// </summary>
    public class ContactSelectorItem : ViewModelBase
    {
        private string _contactValue;
        private bool _isVisible = true;
        private bool _hasRoundedBottom;
        private bool _isSelected;
        private bool _isEnabled = true;
        private string _disabledReason;
        private ModeConsent _consent;

        public ContactSelectorItem(PatientAdviceMessageDelivery messageDeliveryMode, string value,
            ModeConsent modeConsent, PrincipalSystemType principalSystemType)
        {
            Type = messageDeliveryMode;
            _contactValue = value;
            _consent = modeConsent;
            PrincipalSystemType = principalSystemType;
        }

        public PatientAdviceMessageDelivery Type { get; }

        /// <summary>
        /// The clinical system the consent was read from.
        /// </summary>
        public PrincipalSystemType PrincipalSystemType { get; }

        public string ContactValue
        {
            get => _contactValue;
            set => SetProperty(ref _contactValue, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool HasRoundedBottom
        {
            get => _hasRoundedBottom;
            set => SetProperty(ref _hasRoundedBottom, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => SetProperty(ref _isEnabled, value);
        }

        public string DisabledReason
        {
            get => _disabledReason;
            private set => SetProperty(ref _disabledReason, value);
        }

        public ModeConsent Consent
        {
            get => _consent;
            private set => SetProperty(ref _consent, value);
        }

        public void UpdateToDisabled(string reason)
        {
            IsEnabled = false;
            DisabledReason = reason;
        }

        /// <summary>
        /// A row given fresh consent is one that may be chosen again.
        /// </summary>
        public void UpdateConsent(ModeConsent consent)
        {
            Consent = consent;
            IsEnabled = true;
            DisabledReason = null;
        }
    }
}
