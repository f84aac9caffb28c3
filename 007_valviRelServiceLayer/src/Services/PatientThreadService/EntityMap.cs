/*
 * Builds read-only lookup tables for a patient thread's users, user groups and referenced
 * patients, each keyed by a string id, and answers id lookups against them. Create pulls the three
 * optional lists from a ticket and hands them to a constructor that treats a missing list as empty
 * and builds every map once. The maps are never changed afterwards. Lookups return null for a null
 * id; on a miss they defer to protected virtual hooks, which this class leaves returning null or
 * doing nothing, so a derived class can supply fallback entities or report misses.
 */
using Valvirel.Library.Extensions;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using valviRel.Shared.DTO;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Classes;
using valviRel.Shared.Patient;
using Dto = valviRel.Shared.DTO;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;
using PatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public class EntityMap
    {
        /// <summary>
        /// Group entries are keyed by the dto Id, while user and patient entries from dtos are
        /// keyed by ValviRelId.
        /// </summary>
        private readonly ImmutableDictionary<string, PatientThreadUserGroup> _mapUserGroups;
        private readonly ImmutableDictionary<string, PatientThreadUser> _mapUsers;
        private readonly ImmutableDictionary<string, PatientIdentity> _mapPatients;

        public static EntityMap Create(PatientThreadTicket ticket)
        {
            return new EntityMap(
                ticket.Users,
                ticket.UserGroups,
                ticket.ReferencedPatients?.ToImmutableArray(x => (PatientThreadPatientId)x)
            );
        }

        protected EntityMap(
            ImmutableArray<Dto.PatientThreadUser>? dtoUsers,
            ImmutableArray<Dto.PatientThreadUserGroup>? dtoUserGroups,
            ImmutableArray<PatientThreadPatientId>? dtoPatients)
        {
            // Null arrays become empty so every map exists even when the ticket omits a list.
            _mapUsers = _MapUsers(dtoUsers ?? ImmutableArray<Dto.PatientThreadUser>.Empty);
            _mapUserGroups = _MapUserGroups(dtoUserGroups ?? ImmutableArray<Dto.PatientThreadUserGroup>.Empty);
            _mapPatients = _MapPatients(dtoPatients ?? ImmutableArray<PatientThreadPatientId>.Empty);
        }

        /// <summary>
        /// Builds a user map holding only the given current user, or an empty one when it is null;
        /// groups and patients are built as in the dto constructor.
        /// </summary>
        protected EntityMap(
            PatientThreadUser currentUser,
            ImmutableArray<Dto.PatientThreadUserGroup>? dtoUserGroups,
            ImmutableArray<PatientThreadPatientId>? dtoPatients)
        {
            _mapUsers = ImmutableDictionary<string, PatientThreadUser>.Empty;
            if (currentUser != null)
            {
                // Keyed by the entity's Id, whereas the dto constructor keys users by ValviRelId;
                // lookups must use the matching id.
                _mapUsers = _mapUsers.Add(currentUser.Id, currentUser);
            }

            _mapUserGroups = _MapUserGroups(dtoUserGroups ?? ImmutableArray<Dto.PatientThreadUserGroup>.Empty);
            _mapPatients = _MapPatients(dtoPatients ?? ImmutableArray<PatientThreadPatientId>.Empty);
        }

        private static ImmutableDictionary<string, PatientThreadUser> _MapUsers(IEnumerable<Dto.PatientThreadUser> users)
        {
            // ToImmutableDictionary throws on a repeated key, so repeated ValviRelIds are removed
            // first; which duplicate survives is up to DistinctByField.
            return users
                .DistinctByField(x => x.ValviRelId)
                .ToImmutableDictionary(
                    x => x.ValviRelId,
                    user => user.Map()
                );
        }

        private static ImmutableDictionary<string, PatientThreadUserGroup> _MapUserGroups(IEnumerable<Dto.PatientThreadUserGroup> userGroups)
        {
            return userGroups
                .DistinctByField(x => x.Id)
                .ToImmutableDictionary(
                    x => x.Id,
                    userGroup => userGroup.Map()
                );
        }

        private static ImmutableDictionary<string, PatientIdentity> _MapPatients(IEnumerable<PatientThreadPatientId> patients)
        {
            // Patients whose external identity maps to null are dropped, so TryGetPatient later
            // treats them as not found and calls OnPatientNotFound.
            return
                patients
                    .DistinctByField(x => x.ValviRelId)
                    .Select(x => (x.ValviRelId, PatientIdentity: PatientIdentityMapper.MapToPatientId(x.PatientExternalIdentity)))
                    .Where(x => x.PatientIdentity != null)
                    .ToImmutableDictionary(x => x.ValviRelId, x => x.PatientIdentity);
        }


        /// <summary>
        /// The base class answers false for every input.
        /// </summary>
        public virtual bool IsCurrentUserMemberForNote(PatientThreadUser currentUser,
            PatientThreadUserGroup userGroup, ImmutableArray<string>? userIdsInGroupAtNoteCreate)
        {
            return false;
        }
        public PatientThreadUser TryGetUser(string userId, string caller = null)
        {
            // A null id returns null without calling the fallback; a key absent from the map
            // yields null and falls through to GetUserFallback, which receives the caller.
            return
                userId is null
                ? null
                    : _mapUsers.TryGet(userId, null)
                        ?? GetUserFallback(userId, caller);
        }

        protected virtual PatientThreadUser GetUserFallback(string userId, string caller = null)
        {
            return null;
        }

        public PatientThreadUserGroup TryGetUserGroup(string userGroupId, string caller = null)
        {
            // Same pattern as TryGetUser: null id gives null, a miss goes to GetUserGroupFallback.
            return
                userGroupId is null
                ? null
                    : _mapUserGroups?.TryGet(userGroupId, null)
                        ?? GetUserGroupFallback(userGroupId, caller);
        }

        protected virtual PatientThreadUserGroup GetUserGroupFallback(string userGroupId, string caller = null)
        {
            return null;
        }

        public PatientIdentity TryGetPatient(string patientId, string caller = null)
        {
            if (patientId is null) return null;
            // Unlike users and groups, a patient miss gets no substitute value; the hook is only
            // notified and null is returned.
            var patientIdResponse = _mapPatients.TryGet(patientId, null);
            if (patientIdResponse == null)
            {
                OnPatientNotFound(patientId, caller);
            }
            return patientIdResponse;
        }

        protected virtual void OnPatientNotFound(string patientId, string caller)
        {
            //Do nothing
        }
    }
}
