/*
 * Named timing profiles for restarting hub connections. Each profile holds a window for the first
 * reconnect delay and an upper retry wait. GetInitialReconnectDelay picks a point inside that
 * window from a random fraction supplied by the caller.
 */
using System;

namespace valviRel.ServiceLayer.HubClients
{
    public class HubRestartParams
    {
        public static HubRestartParams OrganisationHub { get; } = new HubRestartParams(
                                                                                        TimeSpan.FromSeconds(30),
                                                                                        TimeSpan.FromMinutes(15),
                                                                                        TimeSpan.FromMinutes(60));

        public static HubRestartParams PatientThreadSummary { get; } = new HubRestartParams(
                                                                                            TimeSpan.FromSeconds(30),
                                                                                            TimeSpan.FromMinutes(15),
                                                                                            TimeSpan.FromMinutes(60));

        /// <summary>
        /// The thread-open profile uses the shortest window, 15 seconds to 5 minutes, so it
        /// reconnects sooner than the others.
        /// </summary>
        public static HubRestartParams PatientThreadOpen { get; } = new HubRestartParams(
                                                                                         TimeSpan.FromSeconds(15),
                                                                                         TimeSpan.FromMinutes(5),
                                                                                         TimeSpan.FromMinutes(60));

        public static HubRestartParams ExternalEmailOpen { get; } = new HubRestartParams(
                                                                                          TimeSpan.FromSeconds(30),
                                                                                          TimeSpan.FromMinutes(10),
                                                                                          TimeSpan.FromMinutes(60));

        /// <summary>
        /// The constructor is private, so the four static profiles are the only instances.
        /// </summary>
        private HubRestartParams(TimeSpan initialRestartDelayMin, TimeSpan initialRestartDelayMax, TimeSpan upperRetryWait)
        {
            InitialRestartDelayMin = initialRestartDelayMin;
            InitialRestartDelayMax = initialRestartDelayMax;
            UpperRetryWait = upperRetryWait;
        }

        /// <summary>
        /// Min and max bound only the first reconnect delay, not later retries.
        /// </summary>
        public TimeSpan InitialRestartDelayMin { get; }
        public TimeSpan InitialRestartDelayMax { get; }
        public TimeSpan UpperRetryWait { get; }

        /// <summary>
        /// Interpolates linearly as min plus randomSpan times the window width. With
        /// OrganisationHub and 0.5, the width is 870 seconds and half of it is 435, giving 30 + 435
        /// = 465 seconds. Nothing clamps randomSpan, so values outside 0 to 1 land outside the
        /// window.
        /// </summary>
        public TimeSpan GetInitialReconnectDelay(double randomSpan)
        {
            TimeSpan restartSpan = InitialRestartDelayMax - InitialRestartDelayMin;
            TimeSpan additional = TimeSpan.FromSeconds(randomSpan * restartSpan.TotalSeconds);
            return InitialRestartDelayMin.Add(additional);
        }
    }
}
