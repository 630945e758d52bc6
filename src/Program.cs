/*
 * Starts the payment API as an ASP.NET Core minimal-API host. It binds each gateway's settings
 * section, registers HTTP client providers, database services and gateway services, then maps the
 * routes and runs. Routes sit in two groups under /api/v1: gateway callbacks and initiate-info
 * lookups need no credentials, while every partner route first passes a filter that checks the
 * usercode and x-api-key headers and stores the caller in HttpContext.Items. Most handlers go
 * through Answer, which wraps the service result or its exception in a ResponseModel. Webhooks use
 * AnswerDone, which only reports completion.
 */
using DorlaNia.Payment.Api.Database.Concrete;
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AepsInstantPay;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.Base;
using DorlaNia.Payment.Api.Models.BharatConnect;
using DorlaNia.Payment.Api.Models.BxPayout;
using DorlaNia.Payment.Api.Models.InstantPay;
using DorlaNia.Payment.Api.Models.InstantPay.Payout;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.AutoPe;
using DorlaNia.Payment.Api.Models.PG.Cashfree;
using DorlaNia.Payment.Api.Models.PG.OpenMoney;
using DorlaNia.Payment.Api.Models.PG.UnlimitFt;
using DorlaNia.Payment.Api.Models.PG.Worldline;
using DorlaNia.Payment.Api.Models.RazorPay;
using DorlaNia.Payment.Api.Models.Transaction;
using DorlaNia.Payment.Api.Models.TransactionVm;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Models.Wallet.EaseBuzz;
using DorlaNia.Payment.Api.Services.Concrete;
using DorlaNia.Payment.Api.Services.Concrete.AepsInstantPay;
using DorlaNia.Payment.Api.Services.Concrete.BharatConnect;
using DorlaNia.Payment.Api.Services.Concrete.BXPayout;
using DorlaNia.Payment.Api.Services.Concrete.Http;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Concrete.InstantPay;
using DorlaNia.Payment.Api.Services.Concrete.PG;
using DorlaNia.Payment.Api.Services.Concrete.RazorPay;
using DorlaNia.Payment.Api.Services.Concrete.Wallet;
using DorlaNia.Payment.Api.Services.Concrete.Wallet.EaseBuzz;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.AepsInstantPay;
using DorlaNia.Payment.Api.Services.Interfaces.BharatConnect;
using DorlaNia.Payment.Api.Services.Interfaces.BXPayout;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.InstantPay;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using DorlaNia.Payment.Api.Services.Interfaces.RazorPay;
using DorlaNia.Payment.Api.Services.Interfaces.Wallet;
using Nexus.Models;
using Nexus.Models.Settings;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

// Each settings class is bound from the section named like it and shared as a singleton.
void AddSettings<T>() where T : class, new() => services.AddSingleton(builder.Configuration.GetSection(typeof(T).Name).Get<T>() ?? new T());
// Get<T> runs once here at startup, so the instance stays fixed for the app's lifetime. A missing
// section gives a default-constructed T instead of null, so injection never fails for want of a
// section. For example, an absent RazorpayConfig section yields a RazorpayConfig with every
// property at its default.
AddSettings<AppSettings>();
AddSettings<AutoPeConfig>();
AddSettings<BXPayoutConfig>();
AddSettings<BharatConnectConfig>();
AddSettings<CashfreeConfig>();
AddSettings<DorlaNiaClientConfig>();
AddSettings<DorlaNiaPortalConfig>();
AddSettings<EaseBuzzConfigModel>();
AddSettings<EasebuzzEduPgConfig>();
AddSettings<InstantPayConfigModel>();
AddSettings<NorlaVikClientConfig>();
AddSettings<OpenMoneyConfig>();
AddSettings<RazorpayConfig>();
AddSettings<UnlimitFtPgConfig>();
AddSettings<WorldlinePgConfig>();

services.AddHttpContextAccessor();
// Registers IHttpClientFactory. The provider classes below are singletons, so one instance of each
// is shared by all requests.
services.AddHttpClient();
services.AddSingleton<AutoPeHttpClientProvider>();
services.AddSingleton<BXPayoutHttpClientProvider>();
services.AddSingleton<BharatConnectHttpClientProvider>();
services.AddSingleton<CashfreeFtPgHttpClientProvider>();
services.AddSingleton<DorlaNiaHttpClientProvider>();
services.AddSingleton<DorlaNiaPortalHttpClientProvider>();
services.AddSingleton<EaseBuzzHttpClientProvider>();
services.AddSingleton<EasebuzzEduPgHttpClientProvider>();
services.AddSingleton<InstantPayHttpClientProvider>();
services.AddSingleton<NorlaVikHttpClientProvider>();
services.AddSingleton<OpenMoneyFtPgHttpClientProvider>();
services.AddSingleton<UnlimitFtPgHttpClientProvider>();
// Open generic registration: asking for IHttpServiceFactory of any type argument builds
// HttpServiceFactory of that same type, a new one for each request scope.
services.AddScoped(typeof(IHttpServiceFactory<>), typeof(HttpServiceFactory<>));

// Scoped: each request gets its own instance, disposed when the request ends if it implements
// IDisposable.
services.AddScoped<IWalletDbServices, WalletDbServices>();
services.AddScoped<IUserDbServices, UserDbServices>();
services.AddScoped<ITransactionDbService, TransactionDbService>();
services.AddScoped<IClientConfigRepository, ClientConfigRepository>();
services.AddScoped<IInstantPayRepo, InstantPayRepo>();

// Services are scoped: one set for each request.
services.AddSingleton<ILoggingService, LoggingService>();
// Every registration from here to the end of this list is scoped. The singleton logging service
// above must not take any of them as a constructor dependency, since a singleton cannot depend on
// a scoped service.
services.AddScoped<IHttpContextHelper, HttpContextHelper>();
services.AddScoped<IClientConfigService, ClientConfigService>();
services.AddScoped<IUserService, UserService>();
services.AddScoped<ITransactionService, TransactionService>();
services.AddScoped<IEaseBuzzPgService, EaseBuzzPgService>();
services.AddScoped<IWalletService, WalletService>();
services.AddScoped<IRazorpayService, RazorpayService>();
services.AddScoped<IAutoPePgService, AutoPePgService>();
services.AddScoped<ICashfreeFtPgService, CashfreeFtPgService>();
services.AddScoped<IDorlaNiaPgService, DorlaNiaPgService>();
services.AddScoped<IEasebuzzEduPgService, EasebuzzEduPgService>();
services.AddScoped<INorlaVikPgService, NorlaVikPgService>();
services.AddScoped<IOpenMoneyPgService, OpenMoneyPgService>();
services.AddScoped<IPaymentGatewayService, PaymentGatewayService>();
services.AddScoped<IUnlimitFtPgService, UnlimitFtPgService>();
services.AddScoped<IWorldlinePgService, WorldlinePgService>();
services.AddScoped<IDorlaNiaPortalService, DorlaNiaPortalService>();
services.AddScoped<IBharatConnectService, BharatConnectService>();
services.AddScoped<IInstantPayService, InstantPayService>();
services.AddScoped<IAepsInstantPayService, AepsInstantPayService>();
services.AddScoped<IBXPayout, BXPayoutService>();

// Build freezes the service collection, so every registration has to come before this line.
var app = builder.Build();

// Gateways and the payer's browser call these without partner sign-in.
var open = app.MapGroup("/api/v1");
// Once the service finishes, the gateway gets 200 with Data set to "Done". If the service throws,
// it gets 400 with the exception message.
open.MapPost("CashfreeFtPg/TxnNotify", (ICashfreeFtPgService s, CashfreeWebhookVM m) => AnswerDone(() => s.TxnNotify(m)));
// This gateway posts form fields rather than JSON, so the handler reads the request form and
// passes the whole collection on.
open.MapPost("EasebuzzEduPg/TxnNotify", (IEasebuzzEduPgService s, HttpRequest r) => AnswerDone(async () => await s.TxnNotify(await r.ReadFormAsync())));
open.MapPost("OpenMoneyPg/TxnNotify", (IOpenMoneyPgService s, OpenMoneyWebhookPayload m) => AnswerDone(() => s.TxnNotify(m)));
open.MapPost("UnlimitFtPg/TxnNotify", (IUnlimitFtPgService s, UnlimitPgCallbackModel m) => AnswerDone(() => s.TxnNotify(m)));
// [AsParameters] binds each property of WebhookQueryParams as its own parameter, so simple
// properties come from the query string. Answer returns whatever the service yields instead of
// "Done".
open.MapPost("WorldlinePg/TxnNotify", (IWorldlinePgService s, [AsParameters] WebhookQueryParams m) => Answer(() => s.TxnNotify(m)));
// initiateId is read from the query string.
open.MapGet("PaymentGateway/GetPgInitiateInfo", (IPaymentGatewayService s, string initiateId) => Answer(() => s.GetPgInitiateInfo(initiateId)));
open.MapGet("UnlimitFtPg/GetPgInitiateInfo", (IUnlimitFtPgService s, string initiateId) => Answer(() => s.GetPgInitiateInfo(initiateId)));

// Partner routes: the usercode and x-api-key headers must match a client configuration, and the
// partner's session data is stored where HttpContextHelper reads it.
var api = app.MapGroup("/api/v1").AddEndpointFilter(async (context, next) =>
{
    var http = context.HttpContext;
    var usercode = http.Request.Headers["usercode"].ToString();
    // A missing or empty usercode skips the lookup and leaves config null, which ends in the 401
    // below.
    var config = string.IsNullOrEmpty(usercode) ? null : await http.RequestServices.GetRequiredService<IClientConfigService>().GetClientConfigByUsercode(usercode);
    // The key is compared with ==, an exact case-sensitive match, and a missing x-api-key header
    // reads as an empty string. The user is looked up only when the key matches.
    var user = config != null && config.ApiKey == http.Request.Headers["x-api-key"].ToString()
        ? await http.RequestServices.GetRequiredService<IUserService>().GetUserByUsercode(usercode) : null;
    // An unknown usercode, a wrong key and a missing user all return the same 401 body. next is
    // never called, so no handler runs.
    if (user == null)
        return Results.Json(new ResponseModel<object> { Status = false, Message = "Unauthorized" }, statusCode: 401);
    // Items lives only for this request. The AEPS handlers below take UserId from
    // IHttpContextHelper.UserData, which relies on this entry being written before next runs.
    http.Items["user-data"] = new SessionDataModel { UserId = user.UserId, Usercode = user.Usercode };
    return await next(context);
});

// Not wrapped in Answer: the service's return value is written as it stands, and any exception it
// throws is not turned into a 400 ResponseModel.
api.MapPost("Transaction/GetStatusAsync", (ITransactionService s, TransactionStatusRequest m) => s.GetStatusAsync(m));
api.MapPost("Wallet/InitEasebuzzPGTransaction", (IWalletService s, EasebuzzPaymentRequestDto m) => Answer(() => s.InitEasebuzzPGTransaction(m)));
api.MapPost("Wallet/GetTransactionStatus", (IWalletService s, PgRequestFilterModel m) => Answer(() => s.GetTransactionStatus(m)));
api.MapPost("Razorpay/InitiateTransaction", (IRazorpayService s, RazorpayInitiatePaymentRequest m) => Answer(() => s.InitiateTransaction(m)));
// Also unwrapped, like Transaction/GetStatusAsync. transactionId is a query-string value.
api.MapGet("Razorpay/GetRazorpayTransactionDetail", (IRazorpayService s, string transactionId) => s.GetRazorpayTransactionDetail(transactionId));
api.MapPost("Razorpay/ManualUpdateRazorpayTransaction", (IRazorpayService s, ManualUpdateRPGTransactionRequest m) => Answer(() => s.ManualUpdateRazorpayTransaction(m)));

api.MapPost("AutoPePg/InitiatePayment", (IAutoPePgService s, AutoPePaymentRequest m) => Answer(() => s.InitiatePayment(m)));
api.MapPost("CashfreeFtPg/InitiatePayment", (ICashfreeFtPgService s, CashfreeInitiatePaymentRequest m) => Answer(() => s.InitiatePayment(m)));
api.MapPost("EasebuzzEduPg/InitiatePayment", (IEasebuzzEduPgService s, InitiatePaymentBaseRequest m) => Answer(() => s.InitiatePayment(m)));
api.MapPost("OpenMoneyPg/InitiatePayment", (IOpenMoneyPgService s, InitiatePaymentBaseRequest m) => Answer(() => s.InitiatePayment(m)));
api.MapPost("UnlimitFtPg/InitiatePayment", (IUnlimitFtPgService s, UnlimitFtPaymentRequest m) => Answer(() => s.InitiatePayment(m)));
api.MapPost("WorldlinePg/InitiatePayment", (IWorldlinePgService s, InitiatePaymentBaseRequest m) => Answer(() => s.InitiatePayment(m)));
api.MapPost("DorlaNiaPg/CreateOpenMoneyPayment", (IDorlaNiaPgService s, AutoPePaymentRequest m) => Answer(() => s.CreateOpenMoneyPayment(m)));
api.MapPost("DorlaNiaPg/CreateUnlimitFtPayment", (IDorlaNiaPgService s, PgInitiateRequest m) => Answer(() => s.CreateUnlimitFtPayment(m)));
api.MapPost("DorlaNiaPg/CreateCashfreeFtPayment", (IDorlaNiaPgService s, PgInitiateRequest m) => Answer(() => s.CreateCashfreeFtPayment(m)));
api.MapPost("DorlaNiaPg/CreateWorldlineFtPayment", (IDorlaNiaPgService s, PgInitiateRequest m) => Answer(() => s.CreateWorldlineFtPayment(m)));
api.MapPost("NorlaVikPg/InitiateEasebuzzPayment", (INorlaVikPgService s, PgInitiateRequest m) => Answer(() => s.InitiateEasebuzzPayment(m)));
api.MapPost("NorlaVikPg/InitiateOpenMoneyPayment", (INorlaVikPgService s, PgInitiateRequest m) => Answer(() => s.InitiateOpenMoneyPayment(m)));
api.MapPost("DorlaNiaPortal/CreateUnlimit3Payment", (IDorlaNiaPortalService s, PgInitiateRequest m) => Answer(() => s.CreateUnlimit3Payment(m)));

api.MapGet("BharatConnect/BillerCategory", (IBharatConnectService s) => Answer(() => s.BillerCategory()));
api.MapPost("BharatConnect/GetBillerInfoAsync", (IBharatConnectService s, BillerInfoRequest m) => Answer(() => s.GetBillerInfoAsync(m)));
api.MapGet("InstantPay/GetBillerCategoryAsync", (IInstantPayService s) => Answer(() => s.GetBillerCategoryAsync()));
// categoryKey here and billerId on the next route come from the query string.
api.MapGet("InstantPay/GetBillerListAsync", (IInstantPayService s, string categoryKey) => Answer(() => s.GetBillerListAsync(categoryKey)));
api.MapGet("InstantPay/GetBillerDetailsAsync", (IInstantPayService s, string billerId) => Answer(() => s.GetBillerDetailsAsync(billerId)));
api.MapPost("InstantPay/FetchBillDetailsAsync", (IInstantPayService s, BillFetchRequest m) => Answer(() => s.FetchBillDetailsAsync(m)));
api.MapPost("InstantPay/BillPayAsync", (IInstantPayService s, InstantPayBillPayRequest m) => Answer(() => s.BillPayAsync(m)));
api.MapPost("InstantPay/PayoutPayment", (IInstantPayService s, IPayPayoutRequest m) => Answer(() => s.PayoutPayment(m)));

api.MapPost("AepsInstantPay/AgentOutletEkycInitiate", (IAepsInstantPayService s, InstantPayModel m) => Answer(() => s.AgentOutletEkycInitiate(m)));
// The partner id comes from the filter's session data, not the request body, and is passed as a
// second argument.
api.MapPost("AepsInstantPay/AgentOutletOTPSubmit", (IAepsInstantPayService s, IHttpContextHelper h, InstantPayEkycOTPValidateModel m) => Answer(() => s.AgentOutletOTPSubmit(m, h.UserData.UserId)));
api.MapPost("AepsInstantPay/ListPartnerOutletId", (IAepsInstantPayService s, IHttpContextHelper h, InstantPayOutletAddModel m) =>
{
    // Overwrites any PartnerId the client sent with the signed-in partner's id before the service
    // runs.
    m.PartnerId = h.UserData.UserId;
    return Answer(() => s.ListPartnerOutletId(m));
});
api.MapPost("AepsInstantPay/MerchanList", (IAepsInstantPayService s, MerchantRequest m) => Answer(() => s.MerchanList(m)));
api.MapPost("AepsInstantPay/OutletLoginStatus", (IAepsInstantPayService s, OutletLoginStatusReq m) => Answer(() => s.OutletLoginStatus(m)));
api.MapPost("AepsInstantPay/OutletLogin", (IAepsInstantPayService s, OutletLoginReq m) => Answer(() => s.OutletLogin(m)));
api.MapPost("AepsInstantPay/CashWithdrawal", (IAepsInstantPayService s, CashWithdrawalReq m) => Answer(() => s.CashWithdrawal(m)));
api.MapPost("AepsInstantPay/CashDeposit", (IAepsInstantPayService s, CashDepositReq m) => Answer(() => s.CashDeposit(m)));
api.MapPost("AepsInstantPay/BalanceInquiry", (IAepsInstantPayService s, BalanceInquiryReq m) => Answer(() => s.BalanceInquiry(m)));
api.MapPost("AepsInstantPay/MiniStatement", (IAepsInstantPayService s, BalanceInquiryReq m) => Answer(() => s.MiniStatement(m)));
api.MapGet("AepsInstantPay/BankList", (IAepsInstantPayService s) => Answer(() => s.BankList()));

api.MapPost("BXPayout/Transaction", (IBXPayout s, BxPayoutRequest m) => Answer(() => s.Transaction(m)));
// tranId is a query-string text value, unlike the numeric TranId on BxPayoutResponse.
api.MapGet("BXPayout/GetStatus", (IBXPayout s, string tranId) => Answer(() => s.GetStatus(tranId)));
api.MapGet("BXPayout/GetBalance", (IBXPayout s) => Answer(() => s.GetBalance()));

// Run blocks until the host shuts down. The local functions below still serve the handlers,
// because C# lets a local function be declared after its use.
app.Run();

// Every answer is a ResponseModel: Status tells whether the service gave data, and an exception
// answers 400 with its message.
static async Task<IResult> Answer<T>(Func<Task<T>> call)
{
    // call() is invoked inside the try, so the catch handles exceptions thrown before its first
    // await as well as faults of the awaited task.
    try
    {
        var data = await call();
        // Status depends only on null. A service returning null gives 200 with Status false and
        // Message "No data", while an empty list still counts as Success. For a non-nullable value
        // type such as bool, Status is always true, even when Data is false.
        return Results.Ok(new ResponseModel<T> { Status = data != null, Message = data != null ? "Success" : "No data", Data = data });
    }
    catch (Exception ex)
    {
        // Every exception type lands here, so a gateway timeout and a bad argument both answer 400
        // with only ex.Message, and Data left at its default.
        return Results.BadRequest(new ResponseModel<T> { Status = false, Message = ex.Message });
    }
}

// Turns a call with no result into one returning the string "Done", so Answer always sees non-null
// data. Success is therefore 200 with Status true and Data "Done".
static Task<IResult> AnswerDone(Func<Task> call) => Answer(async () => { await call(); return "Done"; });
