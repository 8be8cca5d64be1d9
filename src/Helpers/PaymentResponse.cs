/*
 * Holds a payment Code and PaymentURL, both settable and unset until assigned.
 */
namespace Valmedex.Corelib.Helpers
{
    public class PaymentResponse
    {
        public string Code { get; set; }
        public string PaymentURL { get; set; }
        public PaymentResponse()
        {

        }
    }
}
