/*
 * Decides whether this machine may install a released upgrade yet, spreading installs over a ramp
 * period. A fraction derived from the machine identifier and the version text places each machine
 * in a three-part piecewise-linear schedule built by GetUpgradeFromTime. Install is allowed
 * immediately in three cases: ramp data is missing or not positive, the local clock is more than
 * 30 minutes before the release, or the ramp period has already ended.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public static class InstallUpgradeRampCalculator
    {
        public static bool IsAfterRampTimeForInstall(this IRampedUpgradeVersion webVersion, ISystemCalls systemCalls)
        {
            var releasedAt = webVersion.ReleasedAt;
            if (releasedAt == null || webVersion.UpgradeRampPeriodHours == null || webVersion.UpgradeRampPeriodHours <= 0)
            {
                return true;
            }
            var currentTimeOffset = systemCalls.DateTimeOffsetNow;
            var releaseTimeFilled = releasedAt.Value;
            var upgradeRampPeriodHoursFilled = webVersion.UpgradeRampPeriodHours.Value;
            var zeroConfidenceTime = releaseTimeFilled.AddHours(upgradeRampPeriodHoursFilled);
            // A clock more than 30 minutes before the release time is treated as unreliable, and
            // the install is allowed rather than waiting.
            if (currentTimeOffset < releaseTimeFilled.AddMinutes(-30))
            {
                Log.Information("Current Time less than Chain Release Time - suspected untrustworthy local clock time. {localNow} vs {releasedAt}",
                    currentTimeOffset, releasedAt);
                return true;
            }
            // Once the whole ramp period has passed, every machine qualifies.
            if (currentTimeOffset >= zeroConfidenceTime)
            {
                return true;
            }
            // Including the version in the hashed text gives a machine a different place in the
            // ramp for each release.
            var clientFrac = $"{systemCalls.GetMachineIdentifierSafe()} - {webVersion.Version}".GetFraction0To1FromHashCode();
            var upgradeFromTime = GetUpgradeFromTime(
                releaseTimeFilled,
                TimeSpan.FromHours(upgradeRampPeriodHoursFilled),
                clientFrac
            );
            return currentTimeOffset >= upgradeFromTime;
        }

        public static DateTimeOffset GetUpgradeFromTime(DateTimeOffset releasedAt, TimeSpan rampPeriod,
            double clientFrac)
        {
            // The first 10% of fractions spread over the first half of the period, the next 40%
            // over the third quarter, and the remaining 50% over the final quarter. With a 24h
            // ramp, fraction 0.05 starts at 6h, 0.3 at 15h (0.5 + 0.5 × 0.25 = 0.625) and 1.0 at
            // 24h.
            var ramp = new[]
            {
                (gatePropEnd: 0.1, gateTimeFrac: 0.5),
                (gatePropEnd: 0.5, gateTimeFrac: 0.25),
                (gatePropEnd: 1.0, gateTimeFrac: 0.25),
            };
            var gatePropStart = 0.0;
            var gateTimeFracInitialOffset = 0.0;
            foreach (var rampSection in ramp)
            {
                if (clientFrac <= rampSection.gatePropEnd)
                {
                    var fraction = _GetFraction(clientFrac, gatePropStart, rampSection.gatePropEnd, gateTimeFracInitialOffset, rampSection.gateTimeFrac);
                    return releasedAt.AddSeconds(fraction * rampPeriod.TotalSeconds);
                }

                gatePropStart = rampSection.gatePropEnd;
                gateTimeFracInitialOffset = gateTimeFracInitialOffset + rampSection.gateTimeFrac;
            }

            // Only a fraction above 1.0, or NaN, gets here. The fallback is the end of the ramp.
            Log.Error("Upgrade Ramp Calculation: should not have escaped loop! {clientFrac}", clientFrac);
            return releasedAt.AddSeconds(rampPeriod.TotalSeconds);
        }

        private static double _GetFraction(double clientProportion, double gatePropStart, double gatePropEnd, double gateTimeFracInitialOffset, double gateTimeFrac)
        {
            // This linearly maps the client's position inside its section onto that section's time
            // slice, shifted by the time taken by the earlier sections.
            var propInSection = (clientProportion - gatePropStart) / (gatePropEnd - gatePropStart);
            return gateTimeFracInitialOffset + (propInSection * gateTimeFrac);
        }
    }
}
