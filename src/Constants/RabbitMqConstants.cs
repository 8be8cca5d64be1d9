/*
 * Names of the RabbitMQ exchanges and queues, in two pairs: one for data-consistency messages and
 * one for notifications.
 */
namespace Valmedex.Corelib.Constants;

public static class RabbitMqConstants
{
    public const string ConsistencyExchange = "Valmedex_DataConsistency";
    public const string ConsistencyQueue = "DataConsistencyQueue";
    public const string NotificationExchange = "NotificationExchange";
    public const string NotificationQueue = "NotificationQueue";
}
