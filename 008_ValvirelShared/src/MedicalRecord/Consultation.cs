/*
 * Immutable snapshot of one recorded consultation: an id, an optional date and author, and its
 * ordered items.
 */
using System;
using System.Diagnostics;
using System.Collections.Immutable;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class Consultation
    {
        /// <summary>
        /// A null Date renders as nothing before " Items:". Items must not be a default
        /// ImmutableArray, since reading Length on one throws.
        /// </summary>
        public string DebugDisplay => $"{Date:yyyy-MM-dd HH:mm} Items: {Items.Length}";        

        public Consultation(Guid id, DateTime? date, int? userId, string userFullName, ImmutableArray<ConsultationItem> items)
        {
            Id = id;
            Date = date;
            UserId = userId;
            UserFullName = userFullName;
            Items = items;
        }

        public Guid Id { get; }
        public DateTime? Date { get; }
        public int? UserId { get; }
        public string UserFullName { get; }
        public ImmutableArray<ConsultationItem> Items { get; }
    }
}
