namespace Valmedex.Corelib.Shared.Notifications.Providers.Sms;

public sealed class AsiatechOptions
{
    public string BaseAddress { get; set; } = "https://smsapi.asiatech.ir";
    public string SourceAddress { get; set; } = string.Empty;
    public string AuthorizationHeader { get; set; } = string.Empty;
}

public sealed class KavenegarOptions
{
    public string BaseAddress { get; set; } = "https://api.kavenegar.com";
    public string ApiKey { get; set; } = string.Empty;
    public string Sender { get; set; } = string.Empty;
}
