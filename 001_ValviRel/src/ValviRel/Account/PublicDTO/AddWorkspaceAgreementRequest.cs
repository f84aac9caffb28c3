using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto
{
    /// <summary>
    /// Request from valvirel workspace / admin portal to add workspace agreement
    /// </summary>
    public class AddWorkspaceAgreementRequest
    {
        /// <summary>
        /// The key is always written, and required forces callers to set it. An empty string still
        /// passes validation.
        /// </summary>
        [JsonPropertyName("agreementId"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required(AllowEmptyStrings = true)]
        public required string AgreementId { get; set; }
    }
}
