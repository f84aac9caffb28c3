/*
 * Label kinds; None is 0 and Outcome is 1, set explicitly so the numbers stay fixed.
 */
namespace Valvirel.Ticket.PublicDto
{
    public enum LabelType
    {
        None = 0,
        Outcome = 1,
    }
}
