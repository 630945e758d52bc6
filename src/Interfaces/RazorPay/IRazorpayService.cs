/*
 * Declares starting a Razorpay transaction, reading one transaction's details by id wrapped in the
 * shared response model, and updating a transaction manually from a request.
 */
using DorlaNia.Payment.Api.Models.RazorPay;
using Nexus.Models;

namespace DorlaNia.Payment.Api.Services.Interfaces.RazorPay
{
    public interface IRazorpayService
    {
        Task<RazorpayPGModel> InitiateTransaction(RazorpayInitiatePaymentRequest model);

        Task<ResponseModel<RazorpayTransactionVM>> GetRazorpayTransactionDetail(string transactionId);

        Task<VerifyRazorpayResponse> ManualUpdateRazorpayTransaction(ManualUpdateRPGTransactionRequest model);


    }
}
