/*
 * The three string ids must be non-blank to validate; the destination may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;
public record RemoteAuthRequest(
    [property: Required] string SessionId, 
    [property: Required] string Token, 
    [property: Required] string LoginCorrelationId,
    RemoteAuthDestination Destination);
