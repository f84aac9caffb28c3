using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

#nullable enable

namespace Valvirel.Account.PublicDto
{
    /// <summary>
    /// A request model describing an address.
    /// </summary>
    public class Address
    {
        /// <summary>
        /// Line 1 of the address.
        /// This field is required.
        /// </summary>
        [JsonPropertyName("line1"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required(AllowEmptyStrings = true)]
        public string? Line1 { get; set; }

        /// <summary>
        /// Line 2 of the address.
        /// This field is not required.
        /// </summary>
        [JsonPropertyName("line2"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Line2 { get; set; }

        /// <summary>
        /// The town of the address, such as "London".
        /// This field is not required.
        /// </summary>
        [JsonPropertyName("town"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Town { get; set; }

        /// <summary>
        /// The county of the address, such as "City of London".
        /// This field is not required.
        /// </summary>
        [JsonPropertyName("county"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? County { get; set; }

        /// <summary>
        /// The post code of the address.
        /// This field is required.
        /// </summary>
        [JsonPropertyName("postCode"), JsonIgnore(Condition = JsonIgnoreCondition.Never), Required(AllowEmptyStrings = true)]
        public string? PostCode { get; set; }

        /// <summary>
        /// The country of the address, such as "UK".
        /// This field is not required.
        /// </summary>
        [JsonPropertyName("country"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Country { get; set; }
    }
}
