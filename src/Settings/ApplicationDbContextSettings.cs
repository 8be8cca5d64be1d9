namespace Valmedex.Corelib.Settings;

/// <summary>
/// Connection strings per database. Nothing here validates them, so an unset one stays null.
/// </summary>
public class ApplicationDbContextSettings
{
    /// <summary>
    /// Database Consistency connection string.
    /// </summary>
    public string ConsistencyDbConnectionString { get; set; }


    /// <summary>
    /// Database Lilak connection string.
    /// </summary>
    public string LilakDbConnectionString { get; set; }



    /// <summary>
    /// Database HangFire connection string.
    /// </summary>
    public string HangFireDbConnectionString { get; set; }

    /// <summary>
    /// Database IPM connection string.
    /// </summary>
    public string IPMConnectionString { get; set; }
}

/// <summary>
/// Property names are the configuration keys, so renaming one leaves the bound value null without
/// any error.
/// </summary>
public class ConnectionStringsSettings
{
    public string Order { get; set; }
    public string Domain { get; set; }
    public string Notification { get; set; }
    public string Trade { get; set; }
    public string Trademark { get; set; }
    public string Identity { get; set; }
    public string TokenStore { get; set; }
    public string LogRequest { get; set; }
    public string Log { get; set; }
    public string Hangfire { get; set; }
    public string Verification { get; set; }
}
