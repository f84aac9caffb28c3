using System.Collections.Immutable;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// One section of the thread list as built for an update: a header (shown or not) and its
    /// summaries. ThreadSummaryListSection.FromData turns it into the bindable section.
    /// </summary>
    public class ThreadSummaryListSectionData
    {
        /// <summary>
        /// A titled section, e.g. NEW, OPEN or DONE in a patient's folder.
        /// </summary>
        public static ThreadSummaryListSectionData ForHeaderSection(string header, ImmutableArray<ThreadSummaryViewModel> items) =>
            new ThreadSummaryListSectionData(header, true, items);

        /// <summary>
        /// The one flat section of every other folder: no header is shown.
        /// </summary>
        public static ThreadSummaryListSectionData ForSingleSection(ImmutableArray<ThreadSummaryViewModel> items) =>
            new ThreadSummaryListSectionData(string.Empty, false, items);

        private ThreadSummaryListSectionData(string header, bool headerIsVisible, ImmutableArray<ThreadSummaryViewModel> items)
        {
            Header = header;
            HeaderIsVisible = headerIsVisible;
            Items = items;
        }

        public string Header { get; }
        public bool HeaderIsVisible { get; }
        public ImmutableArray<ThreadSummaryViewModel> Items { get; }
    }
}
