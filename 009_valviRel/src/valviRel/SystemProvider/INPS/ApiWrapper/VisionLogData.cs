/*
 * Immutable pair of a Vision error message and a provider state; a null message is stored as an
 * empty string.
 */
namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class VisionLogData
    {
        public VisionLogData(string visionApiData, SystemProviderStateType state)
        {
            VisionErrorMessage = visionApiData ?? string.Empty;
            State = state;
        }

        public string VisionErrorMessage { get; }

        public SystemProviderStateType State { get; }
    }
}
