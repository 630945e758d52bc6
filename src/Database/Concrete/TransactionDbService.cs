using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.TransactionVm;

namespace DorlaNia.Payment.Api.Database.Concrete
{
    /// <summary>
    /// Wallet debits (payouts, bill payments). A debit and its balance change, or a refund and its
    /// credit, are one SQL statement each, so they commit or fail together.
    /// </summary>
    public class TransactionDbService : DbRepositoryBase, ITransactionDbService
    {
        private const string StatusColumns =
            "SELECT tran_id, tran_reference, tran_reference1, tran_desc, tran_amount, tran_fee, status FROM transactions";

        public TransactionDbService(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// By TransactionId when given, else by TransactionReference matching either stored
        /// reference; null when nothing matches.
        /// </summary>
        public Task<TransactionStatusResponse> GetStatusAsync(TransactionStatusRequest model) => model.TransactionId is > 0
            ? FirstOrNull<TransactionStatusResponse>(StatusColumns + " WHERE tran_id = @Id", new { Id = model.TransactionId })
            : FirstOrNull<TransactionStatusResponse>(
                StatusColumns + " WHERE tran_reference = @Reference OR tran_reference1 = @Reference ORDER BY tran_id DESC",
                new { Reference = Given(model.TransactionReference) });

        /// <summary>
        /// Stores the transaction and takes TranAmount + TranFee from the partner's balance.
        /// </summary>
        public Task<long> SubmitTransactionRequest(TransactionDbModel model) => Scalar<long>(@"
            WITH tran AS (
                INSERT INTO transactions (partner_id, service_id, agency_id, tran_reference, tran_reference1, tran_type,
                    tran_desc, tran_amount, tran_fee, agency_comm, status, udf1, udf2, udf3, udf4, udf5, udf6, user_by, is_comm)
                VALUES (@PartnerId, @ServiceId, @AgencyId, @TranReference, @TranReference1, @TranType,
                    @TranDesc, @TranAmount, @TranFee, @AgencyComm, @Status, @Udf1, @Udf2, @Udf3, @Udf4, @Udf5, @Udf6, @UserBy, @IsComm)
                RETURNING tran_id, partner_id, tran_amount + tran_fee AS total
            ), debit AS (
                UPDATE partners SET avail_balance = avail_balance - tran.total FROM tran WHERE partners.id = tran.partner_id
            )
            SELECT tran_id FROM tran", model);

        public Task TransactionUpdate(TransactionDbModel model) => Execute(@"
            UPDATE transactions SET status = @Status, tran_reference = @TranReference, tran_reference1 = @TranReference1,
                tran_desc = @TranDesc, is_comm = @IsComm
            WHERE tran_id = @TranId", model);

        /// <summary>
        /// Marks the transaction failed and gives TranAmount + TranFee back, only if it is not
        /// failed already, so a repeated refund credits nothing.
        /// </summary>
        public Task TransactionRefund(TransactionDbModel model) => Execute(@"
            WITH tran AS (
                UPDATE transactions SET status = 'F', tran_reference = @TranReference, tran_reference1 = @TranReference1,
                    tran_desc = @TranDesc
                WHERE tran_id = @TranId AND status <> 'F'
                RETURNING partner_id, tran_amount + tran_fee AS total
            )
            UPDATE partners SET avail_balance = avail_balance + tran.total FROM tran WHERE partners.id = tran.partner_id", model);
    }
}
