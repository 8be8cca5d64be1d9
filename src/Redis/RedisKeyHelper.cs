/*
 * Builds the Redis key strings and match patterns for user sessions, user credit and per-company
 * dashboard caches, each by joining a fixed prefix and ids with colons.
 */
namespace Valmedex.Corelib.Redis;

public static class RedisKeyHelper
{
    /// <summary>
    /// The '*' is a Redis glob wildcard: user "u1" gives "Session:u1:*", which matches every
    /// per-session key from GetUserSessionInfoRedisKey but not "Session:u1" itself, since the colon
    /// is required.
    /// </summary>
    public static string GetUserSessionsRedisKey(string userName)
    {
        return $"Session:{userName}:*";
    }

    public static string GetUserSessionRedisKey(string userName)
    {
        return $"Session:{userName}";
    }
    
    /// <summary>
    /// "Session:*:*" needs two colons after the prefix, so it matches per-session keys of all users
    /// but not the "Session:{userName}" keys.
    /// </summary>
    public static string GetAllUserSessionRedisKey()
    {
        return "Session:*:*";
    }

    public static string GetUserSessionInfoRedisKey(string userName,string sessionId)
    {
        return $"Session:{userName}:{sessionId}";
    }

    /// <summary>
    /// Generates Redis key for user credit cache
    /// Format: User_Credit:{UserId}
    /// </summary>
    public static string GetUserCreditRedisKey(long userId)
    {
        // Example: userId 42 gives "User_Credit:42".
        return $"User_Credit:{userId}";
    }

    // Company Dashboard Cache Keys
    public static string GetCompanySummaryKey(long companyId) 
        => $"Company_Summary:{companyId}";

    public static string GetCompanyPersonKey(long companyId) 
        => $"Company_Person:{companyId}";

    public static string GetCompanyCertificateKey(long companyId) 
        => $"Company_Certificate:{companyId}";

    public static string GetCompanyTrademarkKey(long companyId) 
        => $"Company_Trademark:{companyId}";

    public static string GetCompanyNewsKey(long companyId) 
        => $"Company_News:{companyId}";

    public static string GetCompanyFinancialKey(long companyId) 
        => $"Company_Financial:{companyId}";

    public static string GetCompanyProductKey(long companyId) 
        => $"Company_Product:{companyId}";

    public static string GetCompanyTimelineKey(long companyId) 
        => $"Company_Timeline:{companyId}";

    public static string GetCompanyRegistrationTypesKey()
        => $"CompanyRegistrationTypes";

}
