namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// Assignees are top-level members of a ticket and can be one of these types.
    ///
    /// This helps with clarity when refactoring some Ticket.Domain business logic,
    /// for example around logic that handles assigned and/or shared tickets.
    /// </summary>
    public enum AssigneeType
    {
        /// <summary>
        /// No explicit values, so inserting a member shifts every later numeric value.
        /// </summary>
        User,
        Team,
        SharedTeam
    }
}
