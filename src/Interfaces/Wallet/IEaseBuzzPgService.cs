/*
 * Declares a gateway contract with a read-only key, a PayUrl method that maps one string to
 * another, and an asynchronous InitiateLink that returns a payment response for a request.
 */
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Models.Wallet.EaseBuzz;
using System.Threading.Tasks;

namespace DorlaNia.Payment.Api.Services.Interfaces.Wallet
{
    public interface IEaseBuzzPgService
    {
          string eKey { get; }

          string PayUrl(string data);

          Task<EasebuzzPaymentResponseDto> InitiateLink(EasebuzzPaymentRequestDto model);
    }
}
