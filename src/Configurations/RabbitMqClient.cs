/*
 * Declares RabbitMqClient, a public class with no members.
 */
namespace Valmedex.Corelib.Configurations;

public class RabbitMqClient
{
}
