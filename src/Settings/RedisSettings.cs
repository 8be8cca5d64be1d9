/*
 * Connection string, password and instance name for a Redis connection.
 */
namespace Valmedex.Corelib.Settings;

public class RedisSettings
{
    public string ConnectionString { get; set; }

    public string Password { get; set; }
    public string InstanceName { get; set; }
}
