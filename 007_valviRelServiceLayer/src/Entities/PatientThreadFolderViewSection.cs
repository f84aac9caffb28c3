/*
 * Sections that group folder views, including user, team, triage, practice and people sections.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum PatientThreadFolderViewSection
    {
        None,
        User,
        MyTeams,
        OtherTeams,
        Teams,
        Floreys,
        ToAssign,
        PracticeInbox,
        SentScheduledDone,
        Patients,
        Colleagues,
        PracticeGroupTeams
    }
}
