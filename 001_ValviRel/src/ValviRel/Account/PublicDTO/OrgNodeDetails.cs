/*
 * Positional record of an id and an optional name, compared by value.
 */
namespace Valvirel.Account.PublicDto;

public record OrgNodeDetails(int Id, string? Name);
