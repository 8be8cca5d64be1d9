/*
 * Carries the fields of a payment request.
 */
namespace Valmedex.Corelib.Helpers
{
    public class PaymentRequest
    {
        public string returnUrl { get; set; }
        public string Description { get; set; }
        public long Amount { get; set; }
        public int clientRefId { get; set; }
        public string payerIdentity { get; set; }
        public string payerName { get; set; }

        /// <summary>
        /// CallbackURL is stored as returnUrl, and payerIdentity fills both payerIdentity and
        /// payerName.
        /// </summary>
        public PaymentRequest(long Amount, string CallbackURL, string Description, string payerIdentity, int clientRefId)
        {
            this.Amount = Amount;
            this.returnUrl = CallbackURL;
            this.Description = Description;
            this.payerIdentity = payerIdentity;
            this.payerName = payerIdentity;
            this.clientRefId = clientRefId;
        }
    }
}
