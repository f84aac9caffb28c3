/*
 * Holds the state of a fake patient thread model: settings access, the current user and all users,
 * named inbox groups with their members, feature switches, per-feature usage counters and a set of
 * disposable handles. Group membership is kept in two maps of the same shape keyed by group name,
 * with the solveLin inboxes held apart from the others.
 */
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using valviRel.Shared.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>
    /// Stub / static / fake data Patient Thread model
    /// </summary>
    public partial class StubPatientThreadModel : IDisposable
    {
        private readonly IReadAppSettings _appSettings;
        private readonly PatientThreadUser _currentUser;
        /// <summary>
        /// ImmutableArray is a struct, so if this field is never assigned it stays default and
        /// IsDefault is true.
        /// </summary>
        private readonly ImmutableArray<PatientThreadUser> _allUsers;

        private const string _patientResponsesGroupName = "Patient Responses";
        private const string _toAssignGroupName = "To Assign";
        private const string _floreyGroupName = "Asthma";
        private const string _solveLinToAssignGroupName = "solveLin To Assign";

        /// <summary>
        /// Each value pairs a group with its members, and both the map and the member arrays are
        /// immutable, so neither can change once assigned.
        /// </summary>
        private readonly ImmutableDictionary<string, (
            PatientThreadUserGroup Group,
            ImmutableArray<PatientThreadUser> Members
        )> _userGroupMap;

        /// <summary>
        /// Same shape as the thread group map, holding the solveLin inboxes separately.
        /// </summary>
        private readonly ImmutableDictionary<string, (
            PatientThreadUserGroup Group,
            ImmutableArray<PatientThreadUser> Members
        )> _solveLinUserGroupMap;
        
        private readonly ImmutableArray<PatientThreadUserGroup> _allUserGroups;
        private readonly ImmutableArray<PatientThreadUserGroup> _currentUserUserGroups;
        /// <summary>
        /// Lazy runs its factory only when Value is first read, and its default mode is
        /// thread-safe, so the factory runs once.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyGenerateInitialThreads;

        /// <summary>
        /// Each switch returns a literal on every read, so turning one on or off means editing its
        /// value here.
        /// </summary>
        private static bool _enableAnyWorkGeneration => true;
        private static bool _enableGenerateThreadItems => true;
        private static bool _enableGenerateEmailItems => true;
        private static bool _enableAutoMatchingUnmatchedTickets => false;
        private static bool _enableAutoUnmatchingMatchedTickets => false;

        /// <summary>
        /// Nullable with no initializer, so it starts as null.
        /// </summary>
        private int? _organisationId;

        private bool _hasDisposed;

        // Remaining uses the usage timers count down per limited feature.
        private int _attachmentsUsageRemaining = 20;
        private int _responsesUsageRemaining = 20;

        // Set by the constructor; the send simulation starts from and disposes them.
        private readonly IIdentityProvider identityProvider;
        private readonly IClinicalSystemProvider clinicalSystemProvider;
        private readonly IPatientProvider patientProvider;
        /// <summary>
        /// These fields are not readonly, so they can be reassigned after construction, and each
        /// starts as null.
        /// </summary>
        private IDisposable obsSms, obsAttachmentsUsage, obsResponsesUsage, obsPatientTriage, obsPatientAppointment, obsMarkEmailAsWritten, obsSoftDelete, baseDispose;

        private IIdentityProvider _identityProvider;
    }
}
