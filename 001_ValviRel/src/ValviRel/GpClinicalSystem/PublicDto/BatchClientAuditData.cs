using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

/// <summary>
/// DTO used by the client to send one attempt at a batch of audit events to the valviRel Shared API.
/// </summary>
public class BatchClientAuditData
{
	/// <summary>
	/// Upper bound on Items per batch; nothing in this class enforces it.
	/// </summary>
	public const int MaxBatchSize = 10;

	/// <summary>
	/// The actual audit events in the batch
	/// </summary>
	public required ImmutableArray<ClientAuditData> Items { get; init; }
}
