using System.Collections.Immutable;
using System.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI;
using Valvirel.Library.Extensions;

namespace valviRel.Host.Services
{
    /// <summary>
    /// The principal system in use and the ids of its processes running for this user, by the
    /// process names the system providers detect them by.
    /// </summary>
    public class PrincipalSystemProcessDetector : IPrincipalSystemProcessDetector
    {
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly ISystemCalls _systemCalls;

        public PrincipalSystemProcessDetector(IClinicalSystemService clinicalSystemService, ISystemCalls systemCalls)
        {
            _clinicalSystemService = clinicalSystemService;
            _systemCalls = systemCalls;
        }

        public PrincipalSystemProcessInfo DetectInfoForAnalytics()
        {
            var type = _clinicalSystemService.DetectPrincipalSystemType();
            var processName = type switch
            {
                PrincipalSystemType.Altatec => "AltatecWeb",
                PrincipalSystemType.SystmOne => "java",
                PrincipalSystemType.Vision => "Vision32",
                _ => null
            };
            var processes = processName is null ? null : _systemCalls.GetProcessesByNameForUserSafe(processName);
            return new PrincipalSystemProcessInfo(type, processes?.Select(p => p.Id).ToImmutableArray() ?? ImmutableArray<int>.Empty);
        }
    }
}
