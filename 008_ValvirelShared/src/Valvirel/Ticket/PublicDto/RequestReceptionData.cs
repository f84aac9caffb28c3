/*
 * Carries a single user id and nothing else.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class RequestReceptionData
    {
        public string UserId { get; set; }
    }
}
