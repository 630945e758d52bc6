// Stand-in for the outside payment gateways and aggregators that DorlaNia.Payment.Api calls
// (Razorpay, EaseBuzz, Easebuzz Edu, AutoPe, Cashfree, OpenMoney, Unlimit, the DorlaNia portal,
// BharatConnect, InstantPay, BX payout, Worldline). It answers their HTTP endpoints from in-memory
// state, for development and tests. Orders and links start unpaid; only an explicit "pay" call
// captures. It sends no webhooks. Credentials are in appsettings.json, equal to the API's.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

// JSON bodies bind as JsonObject with the web defaults, so member names match case-insensitively.
var app = WebApplication.CreateBuilder(args).Build();
string C(string key) => app.Configuration[key] ?? throw new InvalidOperationException("Missing setting " + key);
var tokenLifetime = app.Configuration.GetValue("TokenLifetimeSeconds", 3600);

var held = new ConcurrentDictionary<string, JsonObject>();   // "<kind>:<id>" -> order, link, payment, transfer
var tokens = new ConcurrentDictionary<string, (string Issuer, DateTime Expires)>();
long seq = 0, outletSeq = 10000;

RouteGroupBuilder Group(string prefix, Func<HttpRequest, bool>? allowed = null)
{
    var g = app.MapGroup(prefix);
    if (allowed != null)
        g.AddEndpointFilter(async (ctx, next) => allowed(ctx.HttpContext.Request) ? await next(ctx) : Denied());
    return g;
}
bool HasToken(HttpRequest r, string issuer) =>
    Hdr(r, "Authorization") is var a && a.StartsWith("Bearer ") && tokens.TryGetValue(a[7..].Trim(), out var t) && t.Issuer == issuer && t.Expires > DateTime.UtcNow;
IResult Issue(string issuer)
{
    var token = Rnd(40);
    tokens[token] = (issuer, DateTime.UtcNow.AddSeconds(tokenLifetime));
    return J(new { access_token = token, token_type = "bearer", expires_in = tokenLifetime });
}
// Portal and BharatConnect log in with a form carrying api_token; their other routes need the bearer token.
RouteGroupBuilder TokenGroup(string prefix, string apiToken)
{
    app.MapPost(prefix + "/token", async (HttpRequest r) => (await Form(r))["api_token"] == apiToken ? Issue(prefix) : Denied());
    return Group(prefix, r => HasToken(r, prefix));
}

// ---- Razorpay: Basic auth with key:secret. Orders start "created"; /orders/{id}/pay captures by card.
var rzp = Group("razorpay", r => Hdr(r, "Authorization") == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(C("Razorpay:Key") + ":" + C("Razorpay:Secret"))));
// Any positive whole number of paise is accepted here, while Razorpay itself rejects orders under
// 100 paise. The order holds only id, entity, amount, currency, receipt and status, without
// Razorpay's amount_paid, amount_due, attempts and created_at.
rzp.MapPost("/orders", (JsonObject? b) =>
{
    if (Dec(S(b, "amount")) is not { } amount || amount <= 0 || amount % 1 != 0)
        return RzpError("amount must be a positive whole number of paise");
    var id = "order_" + Rnd(14);
    return J(held["rzp-order:" + id] = new JsonObject
        { ["id"] = id, ["entity"] = "order", ["amount"] = (long)amount, ["currency"] = Or(S(b, "currency"), "INR"), ["receipt"] = S(b, "receipt"), ["status"] = "created" });
});
// Razorpay has no such route, because there the payer pays through Checkout. Here one call marks
// the order paid and returns a captured card payment. The card fields come from the body where
// given, and fixed fallbacks fill the rest.
rzp.MapPost("/orders/{id}/pay", async (string id, HttpRequest r) =>
{
    if (!held.TryGetValue("rzp-order:" + id, out var order))
        return RzpError("The id provided does not exist", 404);
    JsonObject? b;   // the card used: optional JSON, read whatever the content type
    try { b = (await new StreamReader(r.Body).ReadToEndAsync()).Trim() is { Length: > 0 } text ? JsonNode.Parse(text, new() { PropertyNameCaseInsensitive = true }) as JsonObject : null; }
    catch (System.Text.Json.JsonException) { return RzpError("The body must be JSON"); }
    lock (order)
    {
        if ((string?)order["status"] == "paid")
            return RzpError("Order is already paid");
        order["status"] = "paid";
    }
    var card = new JsonObject { ["id"] = "card_" + Rnd(14), ["entity"] = "card" };
    foreach (var (k, fallback) in new[] { ("name", "Test Payer"), ("last4", "1111"), ("network", "Visa"), ("type", "credit"), ("issuer", "HDFC") })
        card[k] = Or(S(b, k), fallback);
    var payId = "pay_" + Rnd(14);
    return J(held["rzp-pay:" + payId] = new JsonObject
    {
        ["id"] = payId, ["entity"] = "payment", ["amount"] = Copy(order, "amount"), ["currency"] = Copy(order, "currency"), ["status"] = "captured",
        ["captured"] = true, ["method"] = "card", ["order_id"] = id, ["contact"] = Or(S(b, "contact"), "+919000000000"), ["card"] = card,
    });
});
rzp.MapGet("/payments/{id}", (string id) => held.TryGetValue("rzp-pay:" + id, out var p) ? J(p) : RzpError("The id provided does not exist", 404));

// ---- EaseBuzz (wallet) and Easebuzz Edu: form posts signed with a SHA-512 hash; links start unpaid.
string[] udfs = [.. Enumerable.Range(1, 10).Select(i => "udf" + i)];
Easebuzz("easebuzz", C("EaseBuzz:Key"), C("EaseBuzz:Salt"), ["key", "txnid", "amount", "productinfo", "firstname", "email", .. udfs]);
Easebuzz("easebuzzedu", C("EasebuzzEdu:Key"), C("EasebuzzEdu:Salt"), ["key", "txnid", "amount", "productinfo", "firstname", "email", .. udfs]);
void Easebuzz(string prefix, string key, string salt, string[] hashFields)
{
    // Only key, txnid, amount and hash are checked. Easebuzz also requires productinfo, firstname,
    // email, phone, surl and furl, and this accepts any of them missing.
    app.MapPost(prefix + "/payment/initiateLink", async (HttpRequest r) =>
    {
        var f = await Form(r);
        string F(string k) => f[k].ToString();
        var error = F("key") != key ? "Invalid key"
            : F("txnid") == "" || Dec(F("amount")) is not > 0 ? "txnid and a positive amount are required"
            : F("hash") != Sha512(string.Join('|', hashFields.Select(F)) + "|" + salt) ? "Invalid hash" : null;
        if (error != null)
            return J(new { status = 0, data = error });
        var accessKey = Rnd(40);
        held[prefix + ":" + accessKey] = new JsonObject { ["txnid"] = F("txnid"), ["amount"] = F("amount"), ["email"] = F("email"), ["status"] = "unpaid" };
        return J(new { status = 1, data = accessKey });
    });
    app.MapGet(prefix + "/pay/{accessKey}", (string accessKey) =>
        held.TryGetValue(prefix + ":" + accessKey, out var link) ? J(link) : Results.NotFound());
}

// ---- AutoPe (x-client-id / x-client-secret) and Cashfree (the same plus x-api-version): orders start ACTIVE.
var autope = Group("autope", r => Hdr(r, "x-client-id") == C("AutoPe:ClientId") && Hdr(r, "x-client-secret") == C("AutoPe:ClientSecret"));
autope.MapPost("/payment", (JsonObject? b, HttpRequest r) => Order("autope", b, new JsonObject
{
    ["order_status"] = "ACTIVE", ["order_id"] = S(b, "order_id"), ["project_id"] = "proj_" + Rnd(16),
    ["checkout_url"] = $"{Base(r)}autope/checkout/{Uri.EscapeDataString(S(b, "order_id"))}", ["order_amount"] = Copy(b, "order_amount"),
}));
// Any non-empty x-api-version passes, whereas Cashfree rejects a version it does not know.
var cashfree = Group("cashfree", r => Hdr(r, "x-client-id") == C("Cashfree:ClientId") && Hdr(r, "x-client-secret") == C("Cashfree:ClientSecret") && Hdr(r, "x-api-version") != "");
// Cashfree requires customer_details on a new order, but this does not check for it.
cashfree.MapPost("/pg/orders", (JsonObject? b) => Order("cashfree", b, new JsonObject
{
    ["cf_order_id"] = Interlocked.Increment(ref seq).ToString(), ["order_id"] = S(b, "order_id"), ["order_amount"] = Copy(b, "order_amount"),
    ["order_currency"] = Or(S(b, "order_currency"), "INR"), ["order_status"] = "ACTIVE", ["payment_session_id"] = "session_" + Rnd(40),
}));
IResult Order(string gateway, JsonObject? b, JsonObject order) =>
    S(b, "order_id") == "" || !Pos(b, "order_amount") ? Bad("order_id and a positive order_amount are required")
    : held.TryAdd(gateway + ":" + S(b, "order_id"), order) ? J(order) : Results.Conflict(new { message = "order_id already exists" });

// ---- OpenMoney: "Authorization: Bearer key:secret".
var openmoney = Group("openmoney", r => Hdr(r, "Authorization") == $"Bearer {C("OpenMoney:ApiKey")}:{C("OpenMoney:ApiSecret")}");
openmoney.MapPost("/payment_token", (JsonObject? b) =>
{
    if (S(b, "mtx") == "" || !Pos(b, "amount"))
        return Bad("mtx and a positive amount are required");
    var id = "tok_" + Rnd(16);
    return J(held["openmoney:" + id] = new JsonObject { ["id"] = id, ["status"] = "created", ["amount"] = Copy(b, "amount"), ["mtx"] = S(b, "mtx") });
});

// ---- Unlimit: form login for a bearer token, then payments with it.
app.MapPost("unlimit/auth/token", async (HttpRequest r) => await Form(r) is var f && f["grant_type"] == C("Unlimit:GrantType")
    && f["terminal_code"] == C("Unlimit:TerminalCode") && f["password"] == C("Unlimit:Password") ? Issue("unlimit") : Denied());
Group("unlimit", r => HasToken(r, "unlimit")).MapPost("/payments", (JsonObject? b, HttpRequest r) =>
{
    var data = N(b, "payment_data");
    if (S(N(b, "merchant_order"), "id") == "" || !Pos(data, "amount"))
        return Bad("merchant_order.id and a positive payment_data.amount are required");
    var id = Interlocked.Increment(ref seq).ToString();
    return J(held["unlimit:" + id] = new JsonObject
    {
        ["redirect_url"] = $"{Base(r)}unlimit/pay/{id}", ["merchant_order"] = Copy(b, "merchant_order"),
        ["payment_data"] = new JsonObject { ["id"] = id, ["amount"] = Copy(data, "amount"), ["currency"] = Or(S(data, "currency"), "INR"), ["status"] = "NEW" },
    });
});

// ---- DorlaNia portal: the Unlimit3 checkout.
TokenGroup("portal", C("Portal:ApiToken")).MapPost("/pg/unlimit3", (JsonObject? b, HttpRequest r) =>
{
    if (!Pos(b, "Amount"))
        return Bad("A positive Amount is required");
    var orderId = Guid.NewGuid().ToString("N");
    return J(held["portal:" + orderId] = new JsonObject { ["orderId"] = orderId, ["checkoutUrl"] = $"{Base(r)}portal/checkout/{orderId}", ["amount"] = Copy(b, "Amount") });
});

// ---- Billers held in memory, shared by BharatConnect (category names) and InstantPay (category keys).
Biller[] billers =
[
    new("AIRT00000NAT01", "Airtel Prepaid", "Mobile Prepaid", "C00"),
    new("BESCOM000KAR01", "BESCOM", "Electricity", "C04"),
    new("TATAPWR00MUM01", "Tata Power Mumbai", "Electricity", "C04"),
    new("IGL000000DEL01", "Indraprastha Gas", "Gas", "C05"),
    new("DJB000000DEL01", "Delhi Jal Board", "Water", "C07"),
    new("HDFCCC000NAT01", "HDFC Bank Credit Card", "Credit Card", "C15"),
];
Biller? FindBiller(string id) => billers.FirstOrDefault(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

var bharat = TokenGroup("bharatconnect", C("BharatConnect:ApiToken"));
bharat.MapGet("/bbps/billerCategory", () => J(new { status = "SUCCESS", data = billers.Select(x => x.Category).Distinct() }));
bharat.MapPost("/bbps/billerInfo", (JsonObject? b) => FindBiller(S(b, "BillerId")) is { } x
    ? J(new { status = "SUCCESS", data = new { billerId = x.Id, billerName = x.Name, category = x.Category } }) : J(new { status = "FAILED", message = "Biller not found" }));

// ---- InstantPay: X-Ipay-Client-Id / X-Ipay-Client-Secret headers; every answer uses its envelope.
var ip = Group("instantpay", r => Hdr(r, "X-Ipay-Client-Id") == C("InstantPay:ClientId") && Hdr(r, "X-Ipay-Client-Secret") == C("InstantPay:ClientSecret"));
IResult Ip(string code, string status, object? data = null) =>
    J(new { statuscode = code, actcode = (string?)null, status, data, timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), orderid = Ref() });
IResult Txn(object data) => Ip("TXN", "Transaction Successful", data);
IResult Err(string status) => Ip("ERR", status);
var outlets = new ConcurrentDictionary<long, JsonObject>();
var loggedIn = new ConcurrentDictionary<string, bool>();       // "<X-Ipay-Outlet-Id>|<type>" -> logged in
var accounts = new ConcurrentDictionary<string, Account>();    // "<aadhaar>|<bankiin>"

ip.MapPost("/user/outlet/signup/initiate", (JsonObject? b) =>
{
    if (new[] { "mobile", "pan", "email", "aadhaar", "latitude", "longitude" }.FirstOrDefault(k => S(b, k) == "") is { } missing)
        return Err($"Parameter {missing} is required");
    if (S(b, "consent").ToUpperInvariant() != "Y")
        return Err("Consent is required");
    string reference = Rnd(24), hash = Rnd(40);
    held["ipay-signup:" + reference] = new JsonObject { ["mobile"] = S(b, "mobile"), ["pan"] = S(b, "pan"), ["email"] = S(b, "email"), ["hash"] = hash };
    return Ip("TXN", "OTP sent to the registered mobile", new { otpReferenceID = reference, hash });
});
ip.MapPost("/user/outlet/signup/validate", (JsonObject? b) =>
{
    var key = "ipay-signup:" + S(b, "otpReferenceID");
    if (!held.TryGetValue(key, out var p) || S(p, "hash") != S(b, "hash"))
        return Err("Invalid OTP reference or hash");
    if (S(b, "otp") is not { Length: 6 } otp || !otp.All(char.IsAsciiDigit) || !held.TryRemove(key, out _))
        return Err("Invalid OTP");
    var outletId = Interlocked.Increment(ref outletSeq);
    return Ip("TXN", "Outlet registered", outlets[outletId] = new JsonObject { ["outletId"] = outletId, ["name"] = S(p, "email").Split('@')[0], ["mobile"] = S(p, "mobile") });
});
ip.MapPost("/user/outlet/list", (JsonObject? b) =>
    Txn(new { records = outlets.Values.Where(o => S(b, "mobile") is "" || S(o, "mobile") == S(b, "mobile")).OrderBy(o => (long)o["outletId"]!).ToList() }));
ip.MapPost("/fi/aeps/outletLoginStatus", (JsonObject? b, HttpRequest r) => Txn(new { loginStatus = loggedIn.ContainsKey(Hdr(r, "X-Ipay-Outlet-Id") + "|" + S(b, "type")) }));
ip.MapPost("/fi/aeps/outletLogin", (JsonObject? b, HttpRequest r) => Txn(new { loginStatus = loggedIn[Hdr(r, "X-Ipay-Outlet-Id") + "|" + S(b, "type")] = true }));
foreach (var (path, sign) in new[] { ("cashWithdrawal", -1), ("cashDeposit", 1), ("balanceInquiry", 0), ("miniStatement", 0) })
    ip.MapPost("/fi/aeps/" + path, (JsonObject? b) => Aeps(b, sign, path == "miniStatement"));
IResult Aeps(JsonObject? b, int sign, bool statement)
{
    string aadhaar = S(b, "aadhaar"), bankiin = S(b, "bankiin"), externalRef = S(b, "externalRef");
    if (aadhaar == "" || bankiin == "")
        return Err("aadhaar and bankiin are required");
    // The opening balance is derived from the aadhaar, so an account always starts the same.
    var account = accounts.GetOrAdd(aadhaar + "|" + bankiin, _ => new Account { Balance = 10000 + Hash(aadhaar) % 40000 });
    lock (account)
    {
        if (sign == 0)
            return statement ? Txn(new { externalRef, bankAccountBalance = account.Balance, miniStatement = account.Entries.TakeLast(10).ToList() })
                : Txn(new { externalRef, bankAccountBalance = account.Balance });
        if (Dec(S(b, "amount")) is not { } amount || amount <= 0)
            return Err("A positive amount is required");
        if (sign < 0 && amount > account.Balance)
            return Err("Insufficient balance");
        account.Balance += sign * amount;
        account.Entries.Add(new JsonObject
            { ["date"] = DateTime.Now.ToString("dd/MM/yyyy"), ["txnType"] = sign < 0 ? "Dr" : "Cr", ["amount"] = amount, ["narration"] = "AEPS " + externalRef });
        return Txn(new { externalRef, poolReferenceId = Ref(), txnValue = amount, bankAccountBalance = account.Balance });
    }
}

string[] banks = ["State Bank of India:SBIN", "HDFC Bank:HDFC", "ICICI Bank:ICIC", "Axis Bank:UTIB", "Punjab National Bank:PUNB"];
ip.MapGet("/fi/remit/out/domestic/banks", () => Txn(banks.Select((x, i) => new { bankId = i + 1, name = x.Split(':')[0], ifscAlias = x.Split(':')[1] })));

ip.MapPost("/marketplace/utilityPayments/billers", (JsonObject? b) =>
{
    var paging = N(b, "pagination");
    var category = S(N(b, "filters"), "categoryKey");
    int page = Math.Max(1, int.TryParse(S(paging, "pageNumber"), out var pn) ? pn : 1);
    int size = Math.Clamp(int.TryParse(S(paging, "recordsPerPage"), out var rp) ? rp : 50, 1, 500);
    var all = billers.Where(x => category == "" || x.CategoryKey.Equals(category, StringComparison.OrdinalIgnoreCase)).ToList();
    var records = all.Skip((page - 1) * size).Take(size).Select(x => new { billerId = x.Id, billerName = x.Name, categoryKey = x.CategoryKey });
    return Txn(new { records, meta = new { pageNumber = page, recordsPerPage = size, totalRecords = all.Count, totalPages = (all.Count + size - 1) / size } });
});
ip.MapPost("/marketplace/utilityPayments/billerDetails", (JsonObject? b) => FindBiller(S(b, "billerId")) is { } x
    ? Txn(new { billerId = x.Id, billerName = x.Name, categoryKey = x.CategoryKey }) : Err("Biller not found"));
ip.MapPost("/marketplace/utilityPayments/prePaymentEnquiry", (JsonObject? b) =>
{
    if (FindBiller(S(b, "billerId")) is not { } x)
        return Err("Biller not found");
    if (N(b, "inputParameters") is not JsonObject inputs || inputs.Count == 0)
        return Err("inputParameters are required");
    // The bill is a pure function of the biller and the customer's input parameters.
    var h = Hash(x.Id + "|" + string.Join("|", inputs.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase).Select(p => p.Key + "=" + p.Value)));
    var billAmount = (100 + h % 490000 / 100m).ToString("0.00", CultureInfo.InvariantCulture);
    return Txn(new { customerName = "Customer " + inputs.First().Value, billAmount, dueDate = DateTime.Today.AddDays(5 + h % 25).ToString("yyyy-MM-dd") });
});
ip.MapPost("/marketplace/utilityPayments/payment", (JsonObject? b) =>
{
    string billerId = S(b, "billerId"), externalRef = S(b, "externalRef");
    if (billerId == "" || S(b, "transactionAmount") == "" || externalRef == "")
        return Err("billerId, transactionAmount and externalRef are required");
    if (FindBiller(billerId) is null)
        return Err("Biller not found");
    if (!Pos(b, "transactionAmount"))
        return Err("Invalid transactionAmount");
    var payment = new JsonObject { ["txnReferenceId"] = Ref(), ["externalRef"] = externalRef, ["txnValue"] = Copy(b, "transactionAmount") };
    return held.TryAdd("ipay-bill:" + externalRef, payment) ? Txn(payment) : Err("Duplicate externalRef");
});
ip.MapPost("/payments/payout", (JsonObject? b) =>
{
    var externalRef = S(b, "ExternalRef");
    if (S(N(b, "Payee"), "AccountNumber") == "" || S(N(b, "Payee"), "BankIfsc") == "")
        return Err("Payee account number and IFSC are required");
    if (externalRef == "" || !Pos(b, "TransferAmount"))
        return Err("ExternalRef and a positive TransferAmount are required");
    var payout = new JsonObject { ["txnReferenceId"] = Ref(), ["externalRef"] = externalRef, ["payableValue"] = Copy(b, "TransferAmount"), ["poolReferenceId"] = Ref() };
    return held.TryAdd("ipay-payout:" + externalRef, payout) ? Txn(payout) : Err("Duplicate ExternalRef");
});

// ---- BX payout: apiToken header; transfers draw on a provider balance held here.
var bx = Group("bx", r => Hdr(r, "apiToken") == C("BX:ApiToken"));
var bxBalance = app.Configuration.GetValue<decimal>("BX:ProviderBalance");
var bxLock = new object();
bx.MapPost("/payout", (JsonObject? b) =>
{
    var requestId = S(b, "requestId");
    var apiTxnId = Ref();
    IResult Failed(string message) => J(new { status = "FAILED", message, data = new { apiTxnId } });
    if (requestId == "" || Dec(S(b, "amount")) is not { } amount || amount <= 0 || S(b, "accountNumber") == "" || S(b, "ifscCode") == "")
        return Failed("requestId, a positive amount, accountNumber and ifscCode are required");
    lock (bxLock)
    {
        if (held.ContainsKey("bx:" + requestId))
            return Failed("Duplicate requestId");
        if (amount > bxBalance)
            return Failed("Insufficient balance with provider");
        bxBalance -= amount;
        var utr = string.Concat(Enumerable.Range(0, 12).Select(_ => RandomNumberGenerator.GetInt32(10)));
        held["bx:" + requestId] = new JsonObject { ["requestId"] = requestId, ["utr"] = utr, ["apiTxnId"] = apiTxnId, ["amount"] = amount, ["status"] = "SUCCESS" };
        return J(new { status = "SUCCESS", message = "Transfer successful", data = new { utr, apiTxnId, requestId } });
    }
});
bx.MapPost("/status_check", (JsonObject? b) => held.TryGetValue("bx:" + S(b, "requestId"), out var t)
    ? J(new { status = S(t, "status"), message = "Transaction found", data = t }) : J(new { status = "FAILED", message = "Transaction not found" }));
bx.MapPost("/get_balance", () => { lock (bxLock) return J(new { status = "SUCCESS", message = "Balance fetched", data = new { balance = bxBalance } }); });

// ---- Worldline: the API only builds a payment URL; this decrypts its msg (AES-256-CBC, hex).
app.MapGet("/worldline/pay", (string? mid, string? msg) =>
{
    using var aes = Aes.Create();
    aes.Key = Encoding.UTF8.GetBytes(C("Worldline:EncryptionKey"));
    try { return J(new { mid, request = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromHexString(msg ?? ""), Encoding.UTF8.GetBytes(C("Worldline:EncryptionIV")))) }); }
    catch (Exception e) when (e is FormatException or CryptographicException) { return Bad("msg is not hex ciphertext under the configured key and IV"); }
});

app.Run();

static IResult J(object? o) => Results.Json(o);
static IResult Bad(string message) => Results.BadRequest(new { message });
static IResult Denied() => Results.Json(new { error = "Unauthorized" }, statusCode: 401);
static IResult RzpError(string description, int status = 400) => Results.Json(new { error = new { code = "BAD_REQUEST_ERROR", description } }, statusCode: status);
static string Hdr(HttpRequest r, string name) => r.Headers[name].ToString();
static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}/";
static string Rnd(int n) => Convert.ToHexString(RandomNumberGenerator.GetBytes((n + 1) / 2))[..n].ToLowerInvariant();
static string Ref() => Rnd(20).ToUpperInvariant();
static uint Hash(string text) => BitConverter.ToUInt32(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
static string Sha512(string text) => Convert.ToHexString(SHA512.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();
static string Or(string value, string fallback) => value == "" ? fallback : value;
static decimal? Dec(string s) => decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : null;
static bool Pos(JsonNode? o, string key) => Dec(S(o, key)) > 0;
static JsonNode? N(JsonNode? o, string key) => (o as JsonObject)?[key];
static JsonNode? Copy(JsonNode? o, string key) => N(o, key)?.DeepClone();
// A member as text: strings as they are, numbers and booleans as written, missing or null as "".
static string S(JsonNode? o, string key) => N(o, key) switch
{
    JsonValue v when v.TryGetValue(out string? s) => s,
    JsonValue v => v.ToJsonString(),
    _ => "",
};
static async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;

record Biller(string Id, string Name, string Category, string CategoryKey);

class Account
{
    public decimal Balance;
    public List<JsonObject> Entries { get; } = [];
}
