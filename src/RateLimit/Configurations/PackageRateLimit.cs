/*
 * A request ceiling and its window length in minutes.
 */
namespace Valmedex.Corelib.RateLimit.Configurations;

public class PackageRateLimit
{
    public int RequestsPerWindowSize { get; set; }
    public int WindowSizeMinutes { get; set; }
}
