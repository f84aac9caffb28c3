using System.Collections.Immutable;
using Valvirel.Account.PublicDto;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace valviRel.Account.Server.DTO {
	/// <summary>
	/// User response/ Logged in 
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public class UserResponse : IsLoggedInResponse
	{
		/// <summary>organisationExternalId</summary>
		[JsonPropertyName("organisationExternalId")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public string OrganisationExternalId { get; set; }
	
		[JsonPropertyName("messageSignature")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public string MessageSignature { get; set; }
	
		/// <summary>Organisations available</summary>
		[JsonPropertyName("organisations")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public ImmutableArray<Organisation>? Organisations { get; set; }
	
		/// <summary>intercom user</summary>
		[JsonPropertyName("intercom")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public IntercomUser Intercom { get; set; }
	
		/// <summary>Whether user is secure email</summary>
		[JsonPropertyName("isSecureEmail")]
		[JsonIgnore(Condition = JsonIgnoreCondition.Never)]
		public bool IsSecureEmail { get; set; }
	
		[JsonPropertyName("healthcareRole")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public string HealthcareRole { get; set; }
	
		[JsonPropertyName("specialistArea")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public string SpecialistArea { get; set; }

		[JsonPropertyName("is2FAed")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public bool Is2FAed { get; set; }

		[JsonPropertyName("isSetupFor2Fa")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public bool IsSetupFor2Fa { get; set; }
		
		[JsonPropertyName("onboarding")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public WebOnboardingResponse Onboarding { get; set; }
	}
}
