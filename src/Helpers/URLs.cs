/*
 * Holds fixed addresses: a backend URL for the SyncDataSqlWithElasticAll action, plus
 * payment-gateway endpoints for requesting a payment, redirecting to the gateway and verifying the
 * payment.
 */
namespace Valmedex.Corelib.Helpers;

using Core.Domain.SearchAggregate.Dto;

internal class URLs
{
    private static readonly string baseAddress = "https://sandbox-backend.example/";
    public static string SyncDataSqlWithElasticAll(long entityId, ElasticSearchAllModel.Type type){
        // For example, entityId 42 and an enum member whose value is 3 end the URL with
        // "?entityId=42&type=3".
        return baseAddress+ $"api/v1/TransferToElastic/SyncDataSqlWithElasticAll?entityId={entityId}&type={(int)type}";
    
    }
    private const string PAYMENT_REQ_URL = "https://api.payping.ir/v2/pay";

    public string GetPaymentRequestURL()
    {
        return PAYMENT_REQ_URL;
    }
    private const string PAYMENT_PG_URL = "https://api.payping.ir/v2/pay/gotoipg/{0}";
    public string GetPaymenGatewayURL(string Authority)
    {
        // The Authority value replaces the {0} placeholder in the gateway path.
        return string.Format(PAYMENT_PG_URL, Authority);
    }

    private const string PAYMENT_VERIFICATION_URL = "https://api.payping.ir/v1/pay/verify";

    public string GetVerificationURL()
    {
        return PAYMENT_VERIFICATION_URL;
    }
}
