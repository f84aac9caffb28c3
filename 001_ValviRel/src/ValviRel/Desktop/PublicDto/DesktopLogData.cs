namespace Valvirel.Desktop.PublicDto
{
    using System;

    /// <summary>
    /// Log record sent from the desktop tool. Every member is settable so the record can be filled
    /// field by field.
    /// </summary>
    public class DesktopLogData
    {
        /// <summary>
        /// DesktopKey is not initialised from this constant, so it stays null unless the sender
        /// sets it.
        /// </summary>
        public const string DesktopKeyConst = "CF020699-B35D-4931-BE22-2EE6542ED06A";

        public string DesktopKey { get; set; }

        // e.g. 8965f7b1-c860-4f98-8fd4-322b01b6a9b0
        public string ProcessKey { get; set; }

        // e.g. 0.5.104.0
        public string ToolVersion { get; set; }

        public string ApplicationName { get; set; } // e.g The ValvirelPlus.Tool.Framework

        // Test1234
        public string ChainVersion { get; set; }

        // 3.54.1
        public string UpdaterVersion { get; set; }

        // For situations where a user is not logged in and there is no org/user id eg An error trying to download para templates
        public int? OrganisationId { get; set; }

        /// <summary>
        /// Nullable for the same reason as OrganisationId.
        /// </summary>
        public int? UserId { get; set; }

        public string Organisation { get; set; }

        public string User { get; set; }

        public string OrganisationKey { get; set; }

        public string UserKey { get; set; }

        public string
            MachineIdentifier { get; set; }

        public DesktopLogLevel? LogLevel { get; set; }

        // e.g. The users's message - User starting process for downloading remote content. 
        public string Message { get; set; }

        public string MessageTemplate { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Values for the placeholders in MessageTemplate, in order.
        /// </summary>
        public object[] MessageParameters { get; set; }
    }
}
