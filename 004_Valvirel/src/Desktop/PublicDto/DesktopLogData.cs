using System;

namespace Valvirel.Desktop.PublicDto
{
	/// <summary>
	/// Plain data record for one log entry sent to the central store; every property is settable
	/// and none is checked here, so the sender owns filling and validating them.
	/// </summary>
	public class DesktopLogData
	{
		/// <summary>
		/// All uploads need to conform to the sslr json standard
		/// Every logged item does of course need this key: easily spotted in the EFK stack and only we know (and for now the same Elastic user is used each time)
		/// </summary>
		public const string DesktopKeyConst = "00000000-0000-0000-0000-000000000000";
		
		/// <summary>
		/// Needs to be populated by the log sender
		/// </summary>
		public string DesktopKey { get; set; }
		
		/// <summary>
		/// The name of the assembly that is running the process. Note: We have no reliable hardware or assembly keys to be populating from the launcher!
		/// </summary>
		public string ProcessKey { get; set; }
		
		/// <summary>
		/// The version of the tool currently running the update
		/// </summary>
		public string ToolVersion { get; set; }
		
		/// <summary>
		/// The process name so we know what the log was logging data for
		/// </summary>
		public string ApplicationName { get; set; }
		
		/// <summary>
		/// The version of the application running
		/// </summary>
		public string ChainVersion { get; set; }

		/// <summary>
		/// The version of the updater running
		/// </summary>
		public string UpdaterVersion { get; set; }

		/// <summary>
		/// The organisation ID attached to the session
		/// </summary>
		public int? OrganisationId { get; set; }
		
		/// <summary>
		/// The user ID attached to the session
		/// </summary>
		public int? UserId { get; set; }
		
		/// <summary>
		/// The organisation name attached to the session
		/// </summary>
		public string Organisation { get; set; }
		
		/// <summary>
		/// The user name attached to the session
		/// </summary>
		public string User { get; set; }
		
		/// <summary>
		/// The organisation key attached to the session
		/// </summary>
		public string OrganisationKey { get; set; }
		
		/// <summary>
		/// The user key attached to the session
		/// </summary>
		public string UserKey { get; set; }
		
		/// <summary>
		/// Uniquely identify the PC by MachineName. User may also help.
		/// </summary>
		public string MachineIdentifier { get; set; }
		
		/// <summary>
		/// The log level for this log item
		/// </summary>
		public DesktopLogLevel? LogLevel { get; set; }

		/// <summary>
		/// The message for this log item
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// The message template for this log item (same as Message)
		/// The reason Message and MessageTemplate live side by side is for backwards-compatibility
		/// It can be assumed that if MessageTemplate is populated that there are also MessageParameters
		/// </summary>
		public string MessageTemplate { get; set; }

		/// <summary>
		/// If there is an exception, this should be populated
		/// </summary>
		public Exception Exception { get; set; }

		/// <summary>
		/// If there are message parameters for the message template, this should be populated
		/// </summary>
		public object[] MessageParameters { get; set; }
	}
}
