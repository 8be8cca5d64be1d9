namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

/// <summary>
/// Settings shared by every SMTP provider.
/// </summary>
public abstract class SmtpOptionsBase
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = 587;
    public bool EnableSsl { get; set; } = true;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string FromEmail { get; set; } = string.Empty;
    public string FromName { get; set; } = string.Empty;
    public bool IgnoreCertificateErrors { get; set; }
    public int TimeoutSeconds { get; set; } = 30;
    public int MaxAttempts { get; set; } = 3;
    public int RetryDelayMilliseconds { get; set; } = 500;
}

public sealed class SmtpOptions : SmtpOptionsBase
{
}

public sealed class LiaraSmtpOptions : SmtpOptionsBase
{
}

/// <summary>
/// One named SMTP account; its Name is the provider's name.
/// </summary>
public sealed class SmtpAccountOptions : SmtpOptionsBase
{
    public string Name { get; set; } = string.Empty;
}

public sealed class SendGridOptions
{
    public string ApiKey { get; set; } = string.Empty;
    public string FromEmail { get; set; } = string.Empty;
    public string FromName { get; set; } = string.Empty;
}

public sealed class BrevoOptions
{
    public string ApiKey { get; set; } = string.Empty;
    public string FromName { get; set; } = string.Empty;
    public string FromEmail { get; set; } = string.Empty;
    public int TimeoutMilliseconds { get; set; } = 30000;
}
