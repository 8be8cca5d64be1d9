/*
 * Holds the amount, reference id and merchant id used to verify a payment. The values are fixed
 * once constructed, and MerchantID is null when it is omitted.
 */
namespace Valmedex.Corelib.Helpers
{
    public class PaymentVerification
    {
        public long Amount { get; private set; }
        public string MerchantID { get; private set; }
        public string RefId { get; private set; }

        public PaymentVerification(long Amount, string RefId, string MerchantID = null)
        {
            this.Amount = Amount;
            this.MerchantID = MerchantID;
            this.RefId = RefId;
        }
    }
}
