/*
 * Holds an access key and secret key pair for storage access.
 */
namespace Valmedex.Corelib.Settings;

public class ArvanStorageSettings
{
    public string AccessKey { get; set; }
    public string SecretKey { get; set; }
}
