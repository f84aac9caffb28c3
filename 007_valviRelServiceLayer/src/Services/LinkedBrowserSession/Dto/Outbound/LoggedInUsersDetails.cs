using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    /// <summary>
    /// The user names from both systems, as sent to the page.
    /// </summary>
    public class LoggedInUsersDetails
    {
        public LoggedInUsersDetails(string valviRelUserName, string medicalRecordUserName)
        {
            ValviRelUserName = valviRelUserName;
            MedicalRecordUserName = medicalRecordUserName;
        }

        public string ValviRelUserName { get; }
        public string MedicalRecordUserName { get; }

        /// <summary>
        /// ValviRelUser and PrincipalSystemUser are copied as they are, with no null check on the
        /// context.
        /// </summary>
        public static LoggedInUsersDetails MapToDto(LoggedInUserContext loggedInUserContext) =>
            new LoggedInUsersDetails(loggedInUserContext.ValviRelUser, loggedInUserContext.PrincipalSystemUser);
    }
}
