/*
 * Looks up stored payment-initiation details by id, passing the string straight to the wallet
 * database service and returning its result unchanged.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using System;
using System.Threading.Tasks;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class PaymentGatewayService : IPaymentGatewayService
    {
        private readonly IWalletDbServices _walletDbServices;
        public PaymentGatewayService(
            IWalletDbServices walletDbServices)
        {
            this._walletDbServices = walletDbServices;
        }


        /// <summary>
        /// No parsing or validation of the id happens here.
        /// </summary>
        public async Task<InitiatePaymentInfoVM> GetPgInitiateInfo(string initiateId)
        {
            return await _walletDbServices.GetPgInitiateInfo(initiateId);
        }
    }
}
