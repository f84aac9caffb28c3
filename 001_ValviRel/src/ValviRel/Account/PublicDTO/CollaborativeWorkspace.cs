using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

#nullable enable

namespace Valvirel.Account.PublicDto
{
    /// <summary>
    /// POST request model to create a collaborative workspace
    /// </summary>
	public class CollaborativeWorkspaceCreationRequest
    {
        /// <summary>
        /// The organisation to create the collaborative workspace with.
        /// If not provided, this request will create a practice locked in
        /// workspace for the provided user.
        /// This field is not required.
        /// </summary>
        [JsonPropertyName("organisationId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? OrganisationId { get; set; }

        /// <summary>
        /// The name of the workspace to create.
        /// If not provided, this will default to the name of the practice in ODS.
        /// This field is required.
        /// </summary>
        [JsonPropertyName("workspaceName"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required(AllowEmptyStrings = true)]
        public string? WorkspaceName { get; set; }

        /// <summary>
        /// The description of the workspace to create.
        /// This became optional as it can be provided elsewhere in 
        /// onboarding wizard.
        /// There is a risk it won't be in the generic onboarding wizard in 
        /// the future but for now auto-create stale workspaces at point after
        /// description is given.
        /// </summary>
        [JsonPropertyName("description"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Description { get; set; }

        /// <summary>
        /// A non empty list of specialty ids which correspond to the specialties
        /// for the workspace
        /// This can be empty
        /// </summary>
        [JsonPropertyName("specialties"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public ImmutableArray<int>? Specialties { get; set; }

        /// <summary>
        /// Whether this workspace is marked as an example
        /// </summary>
        [JsonPropertyName("isExample"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? IsExample { get; set; }

        /// <summary>
        /// Whether the workspace is recommended by admin role
        /// </summary>
        [JsonPropertyName("isRecommended"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? IsRecommended { get; set; }
    }

    /// <summary>
    /// 201: Result of creating collaborative workspace
    /// If this responds 201 it is considered success, though check Workspace is not null
    /// to actually know something was created.
    /// </summary>
    public class CollaborativeWorkspaceCreationResponse
    {
        /// <summary>
        /// The workspace created, will only have WorkspaceCreationSummary fields, not
        /// the full details of the workspace. Check this is not null to infer success.
        /// </summary>
        [JsonPropertyName("workspaceId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? WorkspaceId { get; set; }

        /// <summary>
        /// The name of the workspace created
        /// </summary>
        [JsonPropertyName("workspaceName"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? WorkspaceName { get; set; }

        /// <summary>
        /// The description of the workspace created
        /// </summary>
        [JsonPropertyName("description"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Description { get; set; }

        /// <summary>
        /// The cause of failing to create a workspace
        /// </summary>
        [JsonPropertyName("failedWorkspaceCreation"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public FailedWorkspaceCreation? FailedWorkspaceCreation { get; set; }

        /// <summary>
        /// WhenWritingDefault drops this key when it is null, so a reader sees the key missing
        /// rather than an explicit null. A response may carry the flat WorkspaceId, WorkspaceName
        /// and Description fields, FailedWorkspaceCreation, or this object, and each of them can be
        /// absent on its own.
        /// </summary>
        [JsonPropertyName("workspace"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public Organisation? Workspace { get; set; }
    }

    /// <summary>
    /// GET response model to get a collaborative workspace
    /// </summary>
	public class CollaborativeWorkspaceResponse
    {
        /// <summary>
        /// The ID of the collaborative workspace.
        /// </summary>
        [JsonPropertyName("id"), JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public int Id { get; set; }

        /// <summary>
        /// The name of the collaborative workspace.
        /// </summary>
        [JsonPropertyName("name"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        /// <summary>
        /// The description of the collaborative workspace.
        /// This is not required.
        /// </summary>
        [JsonPropertyName("description"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Description { get; set; }

        /// <summary>
        /// The users in the collaborative workspace.
        /// </summary>
        [JsonPropertyName("users"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required]
        public ImmutableArray<BasicUserResponse> Users { get; set; }

        /// <summary>
        /// The specialties in the collaborative workspace.
        /// </summary>
        [JsonPropertyName("specialties"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required]
        public ImmutableArray<string> Specialties { get; set; }

        /// <summary>
        /// Whether the workspace is recommended by admin role
        /// </summary>
        [JsonPropertyName("isRecommended"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool IsRecommended { get; set; }
    }

    /// <summary>
    /// PUT request model to update a collaborative workspace
    /// </summary>
    public class CollaborativeWorkspaceUpdateRequest
    {
        /// <summary>
        /// The name of the collaborative workspace.
        /// </summary>
        [JsonPropertyName("name"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required(AllowEmptyStrings = true)]
        public string? Name { get; set; }

        /// <summary>
        /// The description of the collaborative workspace.
        /// </summary>
        [JsonPropertyName("description"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required(AllowEmptyStrings = true)]
        public string? Description { get; set; }

        /// <summary>
        /// A non empty list of specialty ids which correspond to the specialties
        /// for the workspace.
        /// This can be empty.
        /// </summary>
        [JsonPropertyName("specialties"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public ImmutableArray<int>? Specialties { get; set; }
    }
}
