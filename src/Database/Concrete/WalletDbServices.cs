using Dapper;
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.RazorPay;
using DorlaNia.Payment.Api.Models.Wallet;

namespace DorlaNia.Payment.Api.Database.Concrete
{
    /// <summary>
    /// Wallet top-ups paid through the payment gateways.
    /// </summary>
    public class WalletDbServices : DbRepositoryBase, IWalletDbServices
    {
        public WalletDbServices(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Null also when initiateId is not a Guid.
        /// </summary>
        public async Task<InitiatePaymentInfoVM> GetPgInitiateInfo(string initiateId)
        {
            if (!Guid.TryParse(initiateId, out var id))
            {
                return null!;
            }
            return await FirstOrNull<InitiatePaymentInfoVM>(@"
                SELECT initiate_id, topup_id, amount, order_id, payment_link, redirect_uri, status
                FROM partner_topups WHERE initiate_id = @id", new { id });
        }

        public Task<long> PartnerTopupRequest(PgRequestModel model) => InsertTopup(model, DateTime.Now);

        /// <summary>
        /// topupId is not stored: the database numbers every new top-up.
        /// </summary>
        public Task<long> PartnerTopupRequest(long? topupId, long partnerId, decimal amount, short topupMode, string beneAccount, string beneBank, string depBank, string depBankBranch, DateTime requestDate, string tranRef, string remarks, string status, string filePath, string userBy, int serviceId, string orderId) =>
            InsertTopup(new PgRequestModel
            {
                PartnerId = partnerId,
                Amount = amount,
                Topupmode = topupMode,
                BeneAccount = beneAccount,
                BeneBank = beneBank,
                DepBank = depBank,
                DepBankBranch = depBankBranch,
                TranRef = tranRef,
                Remarks = remarks,
                Status = status,
                FilePath = filePath,
                UserBy = userBy,
                ServiceId = serviceId,
                OrderId = orderId
            }, requestDate);

        /// <summary>
        /// An empty InitiateId is stored as null (top-ups without a redirect page).
        /// </summary>
        private Task<long> InsertTopup(PgRequestModel model, DateTime requestDate)
        {
            var parameters = new DynamicParameters(model);
            parameters.Add("RequestDate", requestDate);
            return Scalar<long>(@"
                INSERT INTO partner_topups (partner_id, parent_id, topup_type, amount, topup_mode, bene_account, bene_bank,
                    dep_bank, dep_bank_branch, deposite_date, tran_ref, remarks, status, file_path, user_by, service_id,
                    order_id, initiate_id, payment_link, redirect_uri, request_date)
                VALUES (@PartnerId, @ParentId, @TopupType, @Amount, @Topupmode, @BeneAccount, @BeneBank,
                    @DepBank, @DepBankBranch, @DepositeDate, @TranRef, @Remarks, COALESCE(@Status, 'P'), @FilePath, @UserBy, @ServiceId,
                    @OrderId, NULLIF(@InitiateId, '00000000-0000-0000-0000-000000000000'::uuid), @PaymentLink, @RedirectUri, @RequestDate)
                RETURNING topup_id", parameters);
        }

        /// <summary>
        /// Filters on each of TopupId, OrderId, Status and AgencyId (the agency of the top-up's
        /// service) that is given; null, blank and 0 mean "not given".
        /// </summary>
        public Task<IEnumerable<PartnerTopListRespone>> GetPartnerTopupAsync(PartnerTopupFilterRequest filter) =>
            List<PartnerTopListRespone>(@"
                SELECT t.topup_id, t.amount, t.order_id
                FROM partner_topups t JOIN services s ON s.service_id = t.service_id
                WHERE (@TopupId IS NULL OR t.topup_id = @TopupId)
                  AND (@OrderId IS NULL OR t.order_id = @OrderId)
                  AND (@Status IS NULL OR t.status = @Status)
                  AND (@AgencyId IS NULL OR s.agency_id = @AgencyId)
                ORDER BY t.topup_id", new
            {
                TopupId = filter.TopupId is > 0 ? filter.TopupId : null,
                OrderId = Given(filter.OrderId),
                Status = Given(filter.Status),
                AgencyId = filter.AgencyId > 0 ? filter.AgencyId : (int?)null
            });

        /// <summary>
        /// Stores the gateway's answer on a top-up that is still pending, and nowhere else. Status
        /// "A" also credits the stored amount (not model.Amount) to the partner in the same
        /// statement; as the top-up is then no longer pending, a repeated "A" credits nothing.
        /// </summary>
        public Task PartnerTopupAutoUpdate(PartnerTopupAutoUpdateModel model) => Execute(@"
            WITH topup AS (
                UPDATE partner_topups SET topup_mode = @TopupMode, bene_account = @BeneAccount, bene_bank_name = @BeneBankName,
                    deposite_bank = @DepositeBank, dep_bank_branch = @DepBankBranch, deposite_date = @DepositeDate,
                    tran_ref = @TranRef, bank_txn_no = @BankTxnNo, remarks = @Remarks, status = @Status,
                    updated_by = @UserBy, action = @Action, updated_at = now()
                WHERE topup_id = @TopupId AND status = 'P'
                RETURNING partner_id, amount, status
            )
            UPDATE partners SET avail_balance = avail_balance + topup.amount
            FROM topup WHERE partners.id = topup.partner_id AND topup.status = 'A'", model);

        public Task<RazorpayTransactionVM> GetPartnerTopupByOrderId(string orderId) => FirstOrNull<RazorpayTransactionVM>(@"
            SELECT topup_id, partner_id, amount, order_id, status FROM partner_topups
            WHERE order_id = @orderId ORDER BY topup_id DESC", new { orderId });

        /// <summary>
        /// The partner's top-ups, narrowed by topupId and by tranRef each only when given.
        /// </summary>
        public Task<IEnumerable<PgRequestDetailModel>> PartnerTopupRequests(long? topupId, long partnerId, string tranRef) =>
            List<PgRequestDetailModel>(@"
                SELECT topup_id, amount, tran_ref, order_id, remarks, status FROM partner_topups
                WHERE partner_id = @partnerId
                  AND (@topupId IS NULL OR topup_id = @topupId)
                  AND (@tranRef IS NULL OR tran_ref = @tranRef)
                ORDER BY topup_id DESC", new { partnerId, topupId = topupId is > 0 ? topupId : null, tranRef = Given(tranRef) });
    }
}
