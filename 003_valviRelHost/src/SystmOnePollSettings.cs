using System;
using valviRel.SystemProvider;


namespace valviRel.Host
{
    public class SystmOnePollSettings : ISystmOnePollSettings
    {
        /// <summary>
        /// SystmOne patients are polled every 15 seconds, five times less often than Altatec and
        /// Vision.
        /// </summary>
        public static ISystmOnePollSettings CreateDefault() =>
            new SystmOnePollSettings(TimeSpan.FromSeconds(15));


        public SystmOnePollSettings(TimeSpan patientPollInterval) => PatientPollInterval = patientPollInterval;
        public TimeSpan PatientPollInterval { get; }
    }
}
