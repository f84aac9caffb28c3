using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Domain;

namespace valviRel.SystemProvider
{
    public partial class PrincipalSystemApiProvider
    {
        private partial class ConnectedSystemManager
        {
            /// <summary>
            /// A manual selection stands in for detection (Manual, no detector runs). Otherwise a
            /// running system wins over one that is only installed, in the detectors' order; with
            /// neither, the type is Unknown.
            /// </summary>
            private PrincipalSystemInfo _DetectPrincipalSystemInfo(bool respectUserSelection)
            {
                if (respectUserSelection && _userSelectedOrganisation != null)
                    return new PrincipalSystemInfo(PrincipalSystemType.Manual, PrincipalSystemInstances.NoneRunning);

                // The detectors return (running, installed or running, instances).
                var detected = _orderedDetectors.ToImmutableArray(x => (x.type, found: x.detector.DetectSystemOnMachine()));
                var best = detected.Where(x => x.found.detectedAnyInstances)
                    .Concat(detected.Where(x => x.found.detectedInstancesForCurrentUser))
                    .Select(x => new PrincipalSystemInfo(x.type, x.found.instances))
                    .FirstOrDefault();

                return best ?? new PrincipalSystemInfo(PrincipalSystemType.Unknown, PrincipalSystemInstances.NoneRunning);
            }
        }
    }
}
