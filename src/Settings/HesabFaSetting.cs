/*
 * Groups an API key, user ID, password and login token.
 */
namespace Valmedex.Corelib.Settings;

public class HesabFaSetting
{
    public string apiKey { get; set; }
    public string userId { get; set; }
    public string password { get; set; }
    public string loginToken { get; set; }
}
