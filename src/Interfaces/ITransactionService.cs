/*
 * Declares a transaction status lookup whose result is wrapped in the shared response model.
 */
using Nexus.Models;
using DorlaNia.Payment.Api.Models.TransactionVm;

namespace DorlaNia.Payment.Api.Services.Interfaces
{
    public interface ITransactionService
    {
        Task<ResponseModel<TransactionStatusResponse>> GetStatusAsync(TransactionStatusRequest model);
    }
}
