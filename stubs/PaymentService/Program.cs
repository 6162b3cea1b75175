// Stand-in for the PIX payment service that the program signs in to and charges through. It is
// not the real service: it keeps its state in memory, knows the one account given on its command
// line (--email, --password), and a transaction is paid only when a tester calls POST /pay/{id}.
using System.Collections.Concurrent;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;
using QRCoder;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

string email = app.Configuration["email"] ?? throw new ArgumentException("--email is required");
string password = app.Configuration["password"] ?? throw new ArgumentException("--password is required");

var signingKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
var tokenHandler = new JwtSecurityTokenHandler();
var transactions = new ConcurrentDictionary<string, Transaction>();

app.MapPost("/login", async (HttpRequest request) =>
{
    var body = await ReadJson(request);
    if (Text(body, "email") != email || Text(body, "password") != password)
    {
        return Results.Unauthorized();
    }
    var token = new JwtSecurityToken(
        claims: new[] { new Claim(JwtRegisteredClaimNames.Sub, email) },
        expires: DateTime.UtcNow.AddHours(1),
        signingCredentials: new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256));
    return Results.Ok(new { access_token = tokenHandler.WriteToken(token) });
});

app.MapPost("/generate", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    if (!decimal.TryParse(Text(await ReadJson(request), "amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)
        || amount < 1.00m)
    {
        return Results.BadRequest(new { error = "amount must be at least 1.00" });
    }
    var id = Guid.NewGuid().ToString("N")[..25];
    var transaction = new Transaction(PixCode(id, amount));
    transactions[id] = transaction;
    return Results.Ok(new
    {
        transaction_id = id,
        qr_code = transaction.QrCode,
        image = $"{request.Scheme}://{request.Host}/qr/{id}.png",
        status = transaction.Status
    });
});

app.MapGet("/qr/{id}.png", (string id) =>
{
    if (!transactions.TryGetValue(id, out var transaction))
    {
        return Results.NotFound();
    }
    using var data = QRCodeGenerator.GenerateQrCode(transaction.QrCode, QRCodeGenerator.ECCLevel.M);
    // Explicit RGBA colours: the default 1-bit grayscale PNG is refused by PDFsharp.
    var png = new PngByteQRCode(data).GetGraphic(2, new byte[] { 0, 0, 0, 255 }, new byte[] { 255, 255, 255, 255 });
    return Results.File(png, "image/png");
});

app.MapGet("/status/{id}", (HttpRequest request, string id) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    if (!transactions.TryGetValue(id, out var transaction))
    {
        return Results.NotFound();
    }
    return Results.Ok(new { status = transaction.Status, pix_id = transaction.PixId });
});

// The program sends JSON labelled application/x-www-form-urlencoded, so the raw body is read.
app.MapPost("/cancel", async (HttpRequest request) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }
    var id = Text(await ReadJson(request), "transaction_id");
    if (id == null || !transactions.TryGetValue(id, out var transaction))
    {
        return Results.NotFound();
    }
    lock (transaction)
    {
        if (transaction.Status == "PAID")
        {
            return Results.Conflict(new { transaction_id = id, status = transaction.Status });
        }
        transaction.Status = "CANCELLED";
    }
    return Results.Ok(new { transaction_id = id, status = transaction.Status });
});

// Stands for the customer paying in a bank app; only a tester calls it.
app.MapPost("/pay/{id}", (string id) =>
{
    if (!transactions.TryGetValue(id, out var transaction))
    {
        return Results.NotFound();
    }
    lock (transaction)
    {
        if (transaction.Status != "AWAITING_PAYMENT")
        {
            return Results.Conflict(new { transaction_id = id, status = transaction.Status });
        }
        transaction.Status = "PAID";
        transaction.PixId = "E" + Guid.NewGuid().ToString("N");
    }
    return Results.Ok(new { transaction_id = id, status = transaction.Status, pix_id = transaction.PixId });
});

app.Run("http://localhost:5000");

// A Bearer token that this service issued and that has not expired.
bool Authorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    if (!header.StartsWith("Bearer "))
    {
        return false;
    }
    try
    {
        tokenHandler.ValidateToken(header["Bearer ".Length..].Trim(), new TokenValidationParameters
        {
            IssuerSigningKey = signingKey,
            ValidateIssuer = false,
            ValidateAudience = false,
            ClockSkew = TimeSpan.Zero
        }, out _);
        return true;
    }
    catch (Exception)
    {
        return false;
    }
}

static async Task<JsonElement?> ReadJson(HttpRequest request)
{
    try
    {
        return await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
    }
    catch (JsonException)
    {
        return null;
    }
}

// A field of a JSON object as text, or null when there is no such field.
static string? Text(JsonElement? body, string name) =>
    body?.ValueKind == JsonValueKind.Object && body.Value.TryGetProperty(name, out var field) ? field.ToString() : null;

// The PIX copy-and-paste text (BR Code): EMV fields with the account's key, the amount and the
// transaction id, closed by a CRC16-CCITT checksum.
string PixCode(string id, decimal amount)
{
    var code = Field("00", "01")
        + Field("26", Field("00", "br.gov.bcb.pix") + Field("01", email))
        + Field("52", "0000")
        + Field("53", "986")
        + Field("54", amount.ToString("0.00", CultureInfo.InvariantCulture))
        + Field("58", "BR")
        + Field("59", "LOJA")
        + Field("60", "SAO PAULO")
        + Field("62", Field("05", id))
        + "6304";
    return code + Crc16(code).ToString("X4");
}

static string Field(string tag, string value) => tag + value.Length.ToString("00") + value;

static ushort Crc16(string text)
{
    ushort crc = 0xFFFF;
    foreach (var b in Encoding.UTF8.GetBytes(text))
    {
        crc ^= (ushort)(b << 8);
        for (var bit = 0; bit < 8; bit++)
        {
            crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
    }
    return crc;
}

class Transaction(string qrCode)
{
    public string QrCode { get; } = qrCode;
    public string Status { get; set; } = "AWAITING_PAYMENT";
    public string PixId { get; set; } = "";
}
