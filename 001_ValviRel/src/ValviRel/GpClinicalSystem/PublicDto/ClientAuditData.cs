using System;
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

/// <summary>
/// DTO used by the desktop/embedded clients to send audit events to the valviRel API.
///
/// Use-cases include:
/// 1. Tracking user behaviour (e.g. users still reliant on IE11)
/// 2. Gathering measurements for operations which are currently being added/removed from valviRel API.
/// </summary>
public class ClientAuditData
{
	/// <summary>
	/// The method of interfacing with the Clinical System that the client has used.
	/// E.g. "Partner Api", "G.P. Soc Proxy", "Vision Partner Api".
	/// </summary>
	public string PrincipalSystem{get;set;}

	/// <summary>
	/// General category of the event - e.g. 'GetCurrentPatient'
	/// </summary>
	public string EventType{get;set;}

	/// <summary>
	/// Time-stamp from the client.
	/// Used in conjunction with <see cref="IdempotencyToken"/>
	/// </summary>
	public DateTimeOffset? LocalTimestamp{get;set;}

	/// <summary>
	/// Version of the client e.g. '5.84.22912.0'
	/// </summary>
	public string ClientVersion { get; set; }

	/// <summary>
	/// An identifier for the machine the client is running on.
	/// Can be used to identify unwanted patterns e.g. if one machine is sending an unusual amount of events
	/// </summary>
	public string MachineId { get; set; }

	/// <summary>
	/// An identifier for an instance of the client app.
	/// Used to group together events from the same run of a desktop client.
	/// </summary>
	public string SessionId { get; set; }

	/// <summary>
	/// Token identifying this event, so that a resent event can be recognised.
	/// </summary>
	public string IdempotencyToken { get; set; }
	
	/// <summary>
	/// The valvirel organisation the user attempting the event belongs to.
    /// (this is null for some requests e.g. unsuccessful login attempts). 
	/// </summary>
	public int? ValviRelOrgId{get;set;}

	/// <summary>
	/// The valvirel user attempting the event.
    /// (this is null for some requests e.g. unsuccessful login attempts). 
	/// </summary>
	public string ValviRelUserId{get;set;}

	/// <summary>
	/// Whether the event attempt succeeded
	/// </summary>
	public bool? OperationSuccess{get;set;}

	/// <summary>
	/// The length of time taken by attempting the event.
	/// </summary>
	public double? OperationElapsedMs{get;set;}

	/// <summary>
	/// Any further details about the event
	/// e.g. the GP Soc proxy event type - "SearchPatients" vs "WriteToRecord"
	/// </summary>
	public string OperationDetails{get;set;}

	/// <summary>
	/// Identifier which groups together multiple operations done for one piece of work e.g.
	/// Searching for a patient allowing write to record, or GP Soc login
	/// </summary>
	public string WorkflowId{get;set;}
	
	/// <summary>
	/// Name-value pair parameters that can be used to group sessions to find common factors which may explain issues
	/// </summary>
	public ImmutableArray<NameValuePair>? SessionParameters {get;set;}
			
	
	/// <summary>
	/// Name-value pair parameters that can be used eventually for graphs
	/// </summary>
	public ImmutableArray<NameValuePair>? EventParameters {get;set;}
	
	/// <summary>
	/// Entry type for SessionParameters and EventParameters. Those arrays are nullable, so a null
	/// array means nothing was sent, which differs from an empty array.
	/// </summary>
	public class NameValuePair
	{
		/// <summary>
		/// Only the value is checked. A null or empty value gives null rather than a pair, so
		/// arrays built from these calls can hold nulls. An empty name still yields a pair.
		/// </summary>
		public static NameValuePair CreateIfHasValue(string name, string value)
		{
			if(string.IsNullOrEmpty(value))
				return null;
			return new NameValuePair()
			{
				Name = name,
				Value = value
			};
		}
		
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
