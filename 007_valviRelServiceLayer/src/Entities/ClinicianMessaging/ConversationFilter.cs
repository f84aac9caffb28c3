namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    /// <summary>
    /// What the conversation list shows: a folder, one of its sub-folders, unread only, one
    /// patient. Compared by value: it keys the list's request states.
    /// </summary>
    public sealed record ConversationFilter
    {
        public ConversationFilter(string folderId, Subfolder subfolder = Subfolder.Open, bool excludeRead = false, PatientKey patient = null)
        {
            FolderId = folderId;
            Subfolder = subfolder;
            ExcludeRead = excludeRead;
            Patient = patient;
        }

        public string FolderId { get; init; }
        public Subfolder Subfolder { get; init; }
        public bool ExcludeRead { get; init; }
        public PatientKey Patient { get; init; }

        public ConversationFilter WithFolderId(string folderId) => this with { FolderId = folderId };
        public ConversationFilter WithSubFolder(Subfolder subfolder) => this with { Subfolder = subfolder };
        public ConversationFilter WithExcludeRead(bool excludeRead) => this with { ExcludeRead = excludeRead };
        public ConversationFilter WithPatient(PatientKey patient) => this with { Patient = patient };
    }

    /// <summary>
    /// How far back a filter's conversations are loaded, and whether older pages remain.
    /// </summary>
    public class ConversationRequestState
    {
        public ConversationRequestState(ConversationFilter filter) => Filter = filter;

        public ConversationFilter Filter { get; }
        public System.DateTimeOffset? MinLastUpdated { get; set; }
        public bool HasMore { get; set; }
    }
}
