using System;
using valviRel.SystemProvider;


namespace valviRel.Host
{
    public class VisionPollSettings : IVisionPollSettings
    {
        /// <summary>
        /// Vision patients are polled every 3 seconds, matching the Altatec patient interval.
        /// </summary>
        public static IVisionPollSettings CreateDefault() =>
            new VisionPollSettings(TimeSpan.FromSeconds(3));


        public VisionPollSettings(TimeSpan patientPollInterval) => PatientPollInterval = patientPollInterval;
        public TimeSpan PatientPollInterval { get; }
    }
}
