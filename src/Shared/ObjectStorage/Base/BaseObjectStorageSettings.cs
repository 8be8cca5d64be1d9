/*
 * Holds the access keys, endpoint URL and region for an S3-compatible connection.
 */
namespace Valmedex.Corelib.Shared.ObjectStorage.Base;

public class BaseObjectStorageSettings
{
    public string AccessKey { get; set; }
    public string SecretKey { get; set; }
    public string ServiceURL { get; set; }
    public string Region { get; set; }
}
