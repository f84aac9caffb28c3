using System;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The users viewing one conversation, each with the time they were last seen in it.
    /// </summary>
    public sealed class ActiveThread
    {
        private ActiveThread(TicketIdentity identity, ImmutableDictionary<PatientThreadUser, DateTime> activeTimes)
        {
            Identity = identity;
            ActiveTimes = activeTimes;
        }

        public static ActiveThread CreateNewThread(TicketIdentity identity, PatientThreadUser user, DateTime now)
            => new ActiveThread(identity, ImmutableDictionary<PatientThreadUser, DateTime>.Empty.SetItem(user, now));

        public TicketIdentity Identity { get; }
        public ImmutableDictionary<PatientThreadUser, DateTime> ActiveTimes { get; }
        public bool AnyActiveTimes => !ActiveTimes.IsEmpty;

        public ActiveThread WithRemovedUser(PatientThreadUser user)
            => user == null || !ActiveTimes.ContainsKey(user) ? this : new ActiveThread(Identity, ActiveTimes.Remove(user));

        /// <summary>
        /// A user is active in one conversation at a time: this thread refreshes the user's time
        /// when it is that conversation and drops the user otherwise.
        /// </summary>
        public ActiveThread WithUserActiveInTicket(TicketIdentity ticket, PatientThreadUser user, DateTime now)
            => Equals(Identity, ticket) ? new ActiveThread(Identity, ActiveTimes.SetItem(user, now)) : WithRemovedUser(user);

        public ActiveThread FilterToAfterDatum(DateTime datum)
            => new ActiveThread(Identity, ActiveTimes.Where(x => x.Value > datum).ToImmutableDictionary());

        public string GetEqualityKey()
            => $"{Identity}|{string.Join(";", ActiveTimes.OrderBy(x => x.Key.Id).Select(x => $"{x.Key.Id}={x.Value.Ticks}"))}";
    }
}
