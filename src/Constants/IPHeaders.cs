/*
 * Holds four string constants naming HTTP headers.
 */
namespace Valmedex.Corelib.Constants;

public class IPHeaders
{
    public const string ValmedexIP = "X-VALMEDEX-IP";
    public const string CdnIP = "AR_REAL_IP";
    public const string ProxyIP = "x-forwarded-for";
    public const string FrontIP = "front-forwarded-for";
}
