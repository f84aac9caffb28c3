/*
 * Pairs a destination name with optional parameters that default to null.
 */
using System.Collections.Generic;

namespace Valvirel.Account.PublicDto;

public record RemoteAuthDestination(RemoteAuthDestinationName Name, Dictionary<string, string> Params = null);
