/*
 * Holds one folder's loaded ticket summaries, along with whether loading finished and whether more
 * can be requested. It gives the list value equality, so two snapshots with the same content
 * compare equal. Equals, GetHashCode and the operators all work from the same four parts.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities 
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class PatientThreadSelectedFolderList: System.IEquatable<PatientThreadSelectedFolderList>
    {    
        public string DebugDisplay => $"{Folder.DebugDisplay} - FL: {IsFullyLoaded} CRM: {CanRequestMore} Items: {Items.Length}";

        public bool Equals(PatientThreadSelectedFolderList other) 
        {
            if(other == null) return false;
            if(ReferenceEquals(this,other)) return true;

            // Items are compared in order with each item's Equals; TicketSummaryItem defines none,
            // so two lists match only if they hold the same item instances.
            return Folder.EqualsSafe(other.Folder) && IsFullyLoaded == other.IsFullyLoaded && CanRequestMore == other.CanRequestMore && Items.SequenceEqual(other.Items);
        }

        public override bool Equals(object obj) 
        {
            if (obj == null) return false;
            if (ReferenceEquals(this,obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals ((PatientThreadSelectedFolderList) obj);
        }

        public override int GetHashCode() 
        {
            unchecked {
                var hashCode = Folder.GetHashCodeSafe();
                hashCode = (hashCode * 397) ^ IsFullyLoaded.GetHashCode();
                hashCode = (hashCode * 397) ^ CanRequestMore.GetHashCode();
                // Items are folded in order with the same multiply-by-397 step, with null items
                // counting as 0; unchecked lets the products wrap on overflow instead of throwing.
                hashCode = (hashCode * 397) ^ Items.Aggregate(0, (h, x) => (h * 397) ^ (x?.GetHashCode() ?? 0));
                return hashCode;
            }
        }

        public static bool operator == (PatientThreadSelectedFolderList left, PatientThreadSelectedFolderList right) 
        {
            // object.Equals handles null on either side before calling the override, so comparing
            // against null does not throw.
            return Equals(left, right);
        }

        public static bool operator !=(PatientThreadSelectedFolderList left, PatientThreadSelectedFolderList right) 
        {
            return !Equals(left, right);
        }
   
        public static PatientThreadSelectedFolderList Empty(PatientThreadFolderIdentity folder) => new PatientThreadSelectedFolderList(folder,isFullyLoaded: false, canRequestMore: false, items: ImmutableArray<TicketSummaryItem>.Empty);
    
        public PatientThreadSelectedFolderList(PatientThreadFolderIdentity folder, bool isFullyLoaded, bool canRequestMore, ImmutableArray<TicketSummaryItem> items)
        {
            Folder = folder;
            IsFullyLoaded = isFullyLoaded;
            CanRequestMore = canRequestMore;
            Items = items;
        }

        public PatientThreadFolderIdentity Folder
        { get; }

        public bool IsFullyLoaded
        { get; }

        public bool CanRequestMore
        { get; }

        public ImmutableArray<TicketSummaryItem> Items
        { get; }

        /// <summary>
        /// True only when loading is finished, more can be requested, and the list is still short:
        /// 20 items qualify, 21 do not.
        /// </summary>
        public bool CanAutoRequestMoreTickets() => CanRequestMore && IsFullyLoaded && Items.Length <= 20;
    }
}
