/*
 * Broker URL, plus the user name and password used to connect.
 */
namespace Valmedex.Corelib.Settings;


public class RabbitMQSettings
{
    public string Url { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
}
