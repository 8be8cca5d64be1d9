namespace Valmedex.Corelib.Constants;

/// <summary>
/// Absolute endpoint URLs for the company info service.
/// </summary>
public static class UrlConfigs
{
    private const string BaseUrl = "https://ciback.example";

    public static string GetCompanyInfoDetailByCompanyId(long companyId) =>
        $"{BaseUrl}/api/CompanyInfo/Aggregator/GetCompanyInfoDetailByCompanyId?CompanyId={companyId}";

    /// <summary>
    /// Repeats the host literally instead of using BaseUrl, so changing the host needs two edits.
    /// </summary>
    public static string CreateMessage() =>
        $"https://ciback.example/api/CompanyInfo/Message/CreateMessage";
}
