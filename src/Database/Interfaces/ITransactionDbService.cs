/*
 * Contract for the transactions table: status lookup, an insert that debits the partner, an
 * update, and a refund that credits back.
 */
using DorlaNia.Payment.Api.Models.TransactionVm;

namespace DorlaNia.Payment.Api.Database.Interfaces
{
    public interface ITransactionDbService
    {
        Task<TransactionStatusResponse> GetStatusAsync(TransactionStatusRequest model);
        Task<long> SubmitTransactionRequest(TransactionDbModel model);
        Task TransactionUpdate(TransactionDbModel model);
        Task TransactionRefund(TransactionDbModel model);
    }
}
