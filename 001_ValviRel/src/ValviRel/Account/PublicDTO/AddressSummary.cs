using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    /// <summary>
    /// A request model describing an address summary.
    /// </summary>
    public class AddressSummary
    {
        /// <summary>
        /// Address line one, 
        /// </summary>
        [JsonPropertyName("addressLineOne"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string AddressLineOne { get; set; }
        /// <summary>
        /// address line two, 
        /// </summary>
        [JsonPropertyName("addressLineTwo"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string AddressLineTwo { get; set; }
    }
}
