/*
 * Declares the wallet contract: one asynchronous call starts a gateway transaction from a payment
 * request, and another returns request details for a filter model.
 */
using DorlaNia.Payment.Api.Models.Wallet.EaseBuzz;
using System.Threading.Tasks;
using DorlaNia.Payment.Api.Models.Wallet;

namespace DorlaNia.Payment.Api.Services.Interfaces.Wallet
{
    public interface IWalletService
    {

        Task<PgResponseModel> InitEasebuzzPGTransaction(EasebuzzPaymentRequestDto model);

        Task<PgRequestDetailModel> GetTransactionStatus(PgRequestFilterModel model);
    }
}
