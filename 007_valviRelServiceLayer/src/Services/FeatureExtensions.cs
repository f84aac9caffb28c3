/*
 * Reports a feature's enabled state from the settings' feature list, giving null when the list has
 * no entry for that feature.
 */
using System.Linq;
using valviRel.Domain;
using valviRel.Shared.Constants;

namespace valviRel.ServiceLayer.Services
{
    public static class FeatureExtensions
    {
        public static bool? IsFeatureEnabledTriState(this IReadAppSettings settings, FeatureName feature)
        {
            return settings.Features.FirstOrDefault(x => x.FeatureName == feature)?.IsEnabled;
        }
    }
}
