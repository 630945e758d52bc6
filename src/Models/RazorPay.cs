/*
 * Data shapes for Razorpay payments: order and initiate requests, a manual update request, the
 * result of a verification, and the card details a payment may carry. The Razorpay routes bind
 * RazorpayInitiatePaymentRequest and ManualUpdateRPGTransactionRequest from JSON bodies.
 * RazorpayCardModel is nested in both the transaction view and the verify result.
 */
namespace DorlaNia.Payment.Api.Models.RazorPay
{
    public class ManualUpdateRPGTransactionRequest
    {
        public long TopupId { get; set; }
        /// <summary>
        /// TransactionId is text, unlike the numeric TopupId beside it.
        /// </summary>
        public string TransactionId { get; set; }
        public string OrderId { get; set; }
    }

    public class RazorpayInitiatePaymentRequest
    {
        public decimal Amount { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
    }

    public class RazorpayOrderRequest
    {
        public decimal Amount { get; set; }
        public long UserId { get; set; }
    }

    public class RazorpayOrderResponse
    {
        public string OrderId { get; set; }
        public decimal Amount { get; set; }
    }

    public class RazorpayPGModel
    {
        public string OrderId { get; set; }
        public long TopupId { get; set; }
        public string RazorpayKey { get; set; }
    }

    /// <summary>
    /// A stored top-up found by its gateway order id, with the gateway's payment state beside it.
    /// </summary>
    public class RazorpayTransactionVM
    {
        public long TopupId { get; set; }
        public long PartnerId { get; set; }
        public decimal Amount { get; set; }
        public string OrderId { get; set; }
        public string Status { get; set; }
        public bool Captured { get; set; }
        public string RazorpayTxnStatus { get; set; }
        public string PaymentMethod { get; set; }
        public string ContactNo { get; set; }
        public string TransactionId { get; set; }
        /// <summary>
        /// Starts as an empty card rather than null. Reading Card.Last4 therefore works even when
        /// the payment carried no card, unless something later assigns null.
        /// </summary>
        public RazorpayCardModel Card { get; set; } = new RazorpayCardModel();
    }

    public class VerifyRazorpayResponse
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        public long TopupId { get; set; }
        public string PaymentMethod { get; set; }
        /// <summary>
        /// Not nullable: if it is never set it holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime TxnDate { get; set; }
        /// <summary>
        /// Also starts as an empty card, so a verify result built without card data still exposes a
        /// non-null Card.
        /// </summary>
        public RazorpayCardModel Card { get; set; } = new RazorpayCardModel();
    }

    public class RazorpayCardModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Entity { get; set; }
        public string Last4 { get; set; }
        public string Network { get; set; }
        public string Type { get; set; }
        public string SubType { get; set; }
        public string Issuer { get; set; }
    }
}
