/*
 * Nullable flag with Required, so a missing cookie choice fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;

public class UserCookiesRequest
{
    [Required]
    public bool? HasAcceptedCookies { get; set; }
}
