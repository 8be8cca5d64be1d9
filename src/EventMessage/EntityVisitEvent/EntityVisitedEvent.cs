/*
 * Visit events share an empty abstract base. Each subclass declares its own byte-backed EntityType
 * enum with explicit values, so the two EntityType enums are distinct types despite sharing a
 * name.
 */
using Valmedex.Corelib.Domain;

namespace Valmedex.Corelib.EventMessage.EntityVisitEvent;

/// <summary>
/// Common base of the entity visit events.
/// </summary>
public abstract class BaseEntityVisitedEvent
{
}

public class ProductEntityVisitedEvent : BaseEntityVisitedEvent
{
    public EntityType Type { get; set; }

    public enum EntityType : byte
    {
        Product = 3
    }
}

public class RfqEntityVisitedEvent: BaseEntityVisitedEvent
{
    public EntityType Type { get; set; }

    public enum EntityType : byte
    {
        SamtRfq = 4,
        ValmedexRFQ = 6,
        VisitSetadLink = 140,
        ValmedexRFQDashboard = 160,
    }
}
