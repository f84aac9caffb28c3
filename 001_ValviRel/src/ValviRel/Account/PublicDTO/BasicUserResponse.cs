using System.Text.Json.Serialization;

#nullable enable

namespace Valvirel.Account.PublicDto
{
    /// <summary>
    /// Represents the basic user response when operating with users in the account api
    /// </summary>
	public class BasicUserResponse
    {
        /// <summary>
        /// The database id of the user
        /// </summary>
		[JsonPropertyName("id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int Id { get; set; }

        /// <summary>
        /// The unique identity for the user
        /// </summary>
		[JsonPropertyName("applicationUserId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? ApplicationUserId { get; set; }

        /// <summary>
        /// The email of the user
        /// </summary>
		[JsonPropertyName("email"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Email { get; set; }

        /// <summary>
        /// The users full name
        /// </summary>
        [JsonPropertyName("fullName"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? FullName { get; set; }

        /// <summary>
        /// The status of the user
        /// </summary>
        [JsonPropertyName("status"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public BasicUserStatus Status { get; set; }
    }

}
