/*
 * Calls TransactionDbService and WalletDbServices directly on a database of their own, without the
 * API process, and checks partner balances after each step. Each test inserts a partner with its
 * own usercode, so no two tests share a balance. The refund and approval tests repeat the same
 * call to show that a second call changes nothing.
 */
using Dapper;
using DorlaNia.Payment.Api.Database.Concrete;
using DorlaNia.Payment.Api.Models.TransactionVm;
using DorlaNia.Payment.Api.Models.Wallet;
using Npgsql;
using Xunit;

namespace DorlaNia.Payment.Api.Tests
{
    /// <summary>
    /// The money rules of the repositories, on one fresh database; every test has its own partner
    /// starting with a balance of 1000.
    /// </summary>
    public class DatabaseRuleTests
    {
        /// <summary>
        /// Static so that every test instance, which xUnit creates anew for each test, uses the
        /// same database, and it is created only once.
        /// </summary>
        static readonly string Cs = TestDatabase.Create("dorlania_rules");
        readonly TransactionDbService transactions = new(TestDatabase.Configuration(Cs));
        readonly WalletDbServices wallet = new(TestDatabase.Configuration(Cs));

        static long NewPartner(string usercode)
        {
            using var db = new NpgsqlConnection(Cs);
            return db.ExecuteScalar<long>(
                "INSERT INTO partners (usercode, name, avail_balance) VALUES (@usercode, @usercode, 1000) RETURNING id", new { usercode });
        }

        static decimal Balance(long partnerId)
        {
            using var db = new NpgsqlConnection(Cs);
            return db.ExecuteScalar<decimal>("SELECT avail_balance FROM partners WHERE id = @partnerId", new { partnerId });
        }

        /// <summary>
        /// The order id is built from the partner id, so each partner's pending top-up has its own
        /// order id.
        /// </summary>
        Task<long> PendingTopup(long partnerId, int serviceId) => wallet.PartnerTopupRequest(new PgRequestModel
        {
            PartnerId = partnerId, Amount = 250, Topupmode = 5, Status = "P", ServiceId = serviceId, OrderId = "order-" + partnerId
        });

        [Fact]
        public async Task Debit_takes_amount_and_fee_and_refund_gives_it_back_once()
        {
            var partner = NewPartner("debit");
            var tran = new TransactionDbModel { PartnerId = partner, ServiceId = 40, AgencyId = 30, TranType = "D", TranAmount = 100, TranFee = 25, Status = "P" };

            // Submitting debits the amount and the fee together: 1000 - 100 - 25 = 875. The
            // returned id is stored on the model so the refund can name the transaction.
            tran.TranId = await transactions.SubmitTransactionRequest(tran);
            Assert.Equal(875m, Balance(partner));

            await transactions.TransactionRefund(tran);
            Assert.Equal(1000m, Balance(partner));
            // A second refund of the same transaction adds nothing.
            await transactions.TransactionRefund(tran);
            Assert.Equal(1000m, Balance(partner));
        }

        [Fact]
        public async Task Approved_topup_credits_its_amount_once()
        {
            var partner = NewPartner("topup");
            // Approving the pending top-up of 250 raises the balance to 1250.
            var approve = new PartnerTopupAutoUpdateModel { TopupId = await PendingTopup(partner, 42), TopupMode = 5, Status = "A", UserBy = "AUTO", Action = "U" };

            await wallet.PartnerTopupAutoUpdate(approve);
            Assert.Equal(1250m, Balance(partner));
            // Approving it a second time adds nothing.
            await wallet.PartnerTopupAutoUpdate(approve);
            Assert.Equal(1250m, Balance(partner));
        }

        [Fact]
        public async Task Agency_filter_finds_a_topup_only_under_its_own_service_agency()
        {
            var topupId = await PendingTopup(NewPartner("agency"), 44);

            // A top-up for service 44 is found when filtering by agency 34 but not by agency 32.
            Assert.Contains(await wallet.GetPartnerTopupAsync(new PartnerTopupFilterRequest { TopupId = topupId, AgencyId = 34 }), t => t.TopupId == topupId);
            Assert.Empty(await wallet.GetPartnerTopupAsync(new PartnerTopupFilterRequest { TopupId = topupId, AgencyId = 32 }));
        }
    }
}
