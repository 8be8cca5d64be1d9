/*
 * Exchange type names as RabbitMQ expects them; note Header maps to the plural "headers".
 */
namespace Valmedex.Corelib.Constants;

public static class ExchangeTypes
{
    public const string Direct = "direct";
    public const string Fanout = "fanout";
    public const string Topic = "topic";
    public const string Header = "headers";
}
