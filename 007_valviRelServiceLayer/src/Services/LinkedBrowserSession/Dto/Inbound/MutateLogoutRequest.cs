/*
 * Inbound logout payload with a reason and an optional status code.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class MutateLogoutRequest
{
    public string Reason { get; set; }

    public int? StatusCode { get; set; }
}
