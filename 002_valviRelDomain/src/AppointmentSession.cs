/*
 * Describes appointment sessions as immutable data: id, name, start and end times, the site, the
 * assigned holders and per-slot-type counts. Each value is stored as given, with no check that
 * Start comes before End.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Domain
{
    public class AppointmentSession
    {
        public AppointmentSession(
            int id,
            string name,
            DateTime start,
            DateTime end,
            OrganisationSite site,
            ImmutableArray<AppointmentHolder> holders, ImmutableArray<SessionSlotType> slotTypes)
        {
            Id = id;
            Name = name;
            Start = start;
            End = end;
            Site = site;
            Holders = holders;
            SlotTypes = slotTypes;
        }

        public int Id { get; }
        public string Name { get; }
        public DateTime Start { get; }
        public DateTime End { get; }
        public OrganisationSite Site { get; }
        public ImmutableArray<AppointmentHolder> Holders { get; }
        public ImmutableArray<SessionSlotType> SlotTypes { get; }
    }

    public class OrganisationSite
    {
        public OrganisationSite(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Being a record, this compares by value, unlike the three classes here, which compare by
    /// reference. Total, Blocked, Embargoed and Booked are stored unchecked, so nothing ensures the
    /// parts fit within Total.
    /// </summary>
    public record SessionSlotType(string SlotTypeId, string Description, int Total, int Blocked, int Embargoed, int Booked);

    public class AppointmentHolder
    {
        public AppointmentHolder(int id, int userId, string name)
        {
            Id = id;
            UserId = userId;
            Name = name;
        }

        public int Id { get; }
        public int UserId { get; }
        public string Name { get; }
    }
}
