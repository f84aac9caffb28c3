/*
 * Declares the private nested types that the partial PatientThreadService shares: log category
 * names, a parameterless change-handler delegate and two state enums. It also declares the public
 * time intervals used for that service's throttling, sampling and staleness rules.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.MedicalRecord;
using Serilog;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    [DesktopSentryRoute(DesktopSentryAlertRoute.PatientThread)]
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        /// <summary>
        /// String names for log context categories. The attribute stops the analyzer from warning
        /// about unused members of this class.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "additional categories to be used overtime")]
        private static class LogContext
        {
            public const string Method = "PatientThreadMethod";
            public const string HubPush = "PatientThreadPush";
            public const string Subscribe = "PatientThreadSubscribe";
        }

        /// <summary>
        /// Takes no arguments, so a handler learns only that the model changed, not what changed.
        /// </summary>
        private delegate void PatientThreadModelChangeHandler();
        
        /// <summary>
        /// InitialEmpty is declared first, so it is the enum's default (zero) value.
        /// </summary>
        private enum SummaryModelLoadState
        {
            InitialEmpty,
            Stale,
            LoadInProgress,
            LoadComplete
        }
        
        /// <summary>
        /// NoAction is the default (zero) value, so an unset field reads as "no push attempted".
        /// </summary>
        private enum PushDemographicsState
        {
            NoAction,
            UpdateSucces,
            UpdateFailed
        }
    }

    /// <summary>
    /// These are static readonly rather than const because a TimeSpan cannot be a compile-time
    /// constant.
    /// </summary>
    public static class PatientThreadServiceTimeConstants
    {
        public static readonly TimeSpan SendTypingSample = TimeSpan.FromSeconds(2);
        public static readonly TimeSpan ThreadItemThrottle = TimeSpan.FromMilliseconds(500);
        public static readonly TimeSpan PatientDemographicLookupsThrottle = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan ItemChangeSample = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// Seven days, or 168 hours, after which demographics count as stale.
        /// </summary>
        public static readonly TimeSpan LookupStaleDemographicsAfter = TimeSpan.FromDays(7);
    }
}
