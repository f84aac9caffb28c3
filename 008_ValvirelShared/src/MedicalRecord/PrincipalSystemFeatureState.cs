/*
 * Three states of a principal system feature: unsupported, supported but disabled with a message,
 * or enabled. The private constructor rules out any other flag combination.
 */
namespace valviRel.Shared.MedicalRecord
{
    public class PrincipalSystemFeatureState
    {
        /// <summary>
        /// Creates a new instance on each call, unlike the shared UnSupported and Enabled, so
        /// compare by the flags rather than by reference.
        /// </summary>
        public static PrincipalSystemFeatureState Disabled(string message) => new PrincipalSystemFeatureState(isSupportedByIntegration: true, isEnabled: false, disabledMessage: message);
        public static PrincipalSystemFeatureState UnSupported { get; } = new PrincipalSystemFeatureState(isSupportedByIntegration: false, isEnabled: false);
        public static PrincipalSystemFeatureState Enabled { get; } = new PrincipalSystemFeatureState(isSupportedByIntegration: true, isEnabled: true);
        private PrincipalSystemFeatureState(bool isSupportedByIntegration, bool isEnabled, string disabledMessage = null)
        {
            IsSupportedByIntegration = isSupportedByIntegration;
            IsEnabled = isEnabled;
            DisabledMessage = disabledMessage;
        }

        public bool IsSupportedByIntegration { get; }
        public bool IsEnabled { get; }
        public string DisabledMessage { get; }
    }
}
