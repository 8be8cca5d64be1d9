/*
 * Builds absolute endpoint URLs on one fixed base address; the company-detail URL carries the id
 * in its query string.
 */
namespace Valmedex.Corelib.Constants;

public static class UrlConfigs
{
    private const string BaseUrl = "https://ciback.example";

    public static string GetCompanyInfoDetailByCompanyId(long companyId) =>
        $"{BaseUrl}/api/CompanyInfo/Aggregator/GetCompanyInfoDetailByCompanyId?CompanyId={companyId}";

    public static string CreateMessage() =>
        $"{BaseUrl}/api/CompanyInfo/Message/CreateMessage";
}
