/*
 * Data classes for a batch of company ids with a batch id and timestamp, and for a single company
 * id.
 */
namespace Valmedex.Corelib.EventMessage.CompanyEvent;

public class CompanySearchSyncRequestedEvent
{
    public Guid BatchId { get; set; }
    public DateTimeOffset OccurredAt { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public IReadOnlyList<long> CompanyIds { get; set; } = Array.Empty<long>();
}

public class CompanyUpdatedEvent
{
    public long CompanyId { get; set; }
}
