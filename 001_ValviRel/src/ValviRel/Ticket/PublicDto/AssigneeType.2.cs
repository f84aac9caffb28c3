/*
 * Kinds of assignee, with values 0, 1 and 2 in declaration order.
 */
namespace Valvirel.Ticket.PublicDto
{
	public enum AssigneeType
	{
		User,
		Team,
		SharedTeam
	}
}
