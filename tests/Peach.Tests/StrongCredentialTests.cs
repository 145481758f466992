/*
 * Checks that when strong credentials are enforced, a signed-in administrator is held on the
 * security setup page until an authenticator app or a passkey is registered, and that each of
 * these then signs the user in. Browser gives https clients that ask for HTML. PostJsonAsync sends
 * JSON with an antiforgery token and an Origin header, the way a page's fetch does. Totp computes
 * the six-digit code an authenticator app would show, and AuthenticatorKeyAsync scrapes the key it
 * needs; the single sign-on tests use both as well. SoftwareAuthenticator stands in for a device,
 * and Create must run before Get, since registration records the user handle that sign-in returns.
 */
using System.Buffers.Binary;
using System.Buffers.Text;
using System.Formats.Cbor;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Peach.Tests;

public class StrongCredentialTests : IAsyncLifetime
{
    /// <summary>The program enforcing strong credentials; the administrator's type requires one.</summary>
    private class Factory : PeachFactory
    {
        protected override Dictionary<string, string?> Settings => new() { ["Security:EnforceStrongCredential"] = "true" };
    }

    private readonly Factory _factory = new();

    /// <summary>
    /// The portal is installed through a plain client before each test, and the tests sign in only
    /// afterwards.
    /// </summary>
    public async Task InitializeAsync() => await _factory.InstallAsync(_factory.NewClient());
    public async Task DisposeAsync() => await _factory.DisposeAsync();

    /// <summary>A browser: over https (passkeys need a secure origin), asking for HTML.</summary>
    private HttpClient Browser()
    {
        var client = _factory.NewClient("https://localhost");
        // Asking for HTML makes the portal answer a confined request with a redirect to the setup
        // page, while a JSON request gets a Forbidden status, as the first test shows.
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));
        return client;
    }

    /// <summary>The RFC 6238 code of a base32 key at this moment.</summary>
    internal static string Totp(string base32Key)
    {
        // Each base32 letter becomes its index in the 32-letter alphabet, written as 5 bits, so a
        // 32-letter key gives 160 bits; lowercase keys are upper-cased first.
        var bits = string.Concat(base32Key.ToUpperInvariant().Select(c => Convert.ToString("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c), 2).PadLeft(5, '0')));
        // The bit string is cut into whole bytes and any leftover bits are dropped: 160 bits give
        // a 20-byte key, and 26 letters (130 bits) give 16 bytes with 2 bits dropped.
        var key = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
        var counter = new byte[8];
        // The counter is the number of 30-second steps since the Unix epoch, written as 8
        // big-endian bytes; at 95 seconds past the epoch it is 3.
        BinaryPrimitives.WriteInt64BigEndian(counter, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
        var hash = HMACSHA1.HashData(key, counter);
        // This is dynamic truncation: the low 4 bits of the last of the 20 hash bytes pick an
        // offset from 0 to 15, so the 4 bytes read from there stay inside the hash.
        var offset = hash[^1] & 0x0f;
        // The sign bit is masked off, the value is reduced modulo one million, and the result is
        // padded to six digits, so 1234567 becomes 234567 and 42 becomes 000042.
        return ((BinaryPrimitives.ReadInt32BigEndian(hash.AsSpan(offset)) & 0x7fffffff) % 1_000_000).ToString("D6");
    }

    /// <summary>The shared key the authenticator page shows the signed-in user.</summary>
    internal static async Task<string> AuthenticatorKeyAsync(HttpClient client) =>
        Regex.Match(await client.GetStringAsync("/Account/EnableAuthenticator"), "<kbd id=\"sharedKey\">([A-Z2-7]+)</kbd>").Groups[1].Value;

    /// <summary>
    /// The token is read from tokenPage and sent in the RequestVerificationToken header, because a
    /// JSON body has no form field to carry it.
    /// </summary>
    private static async Task<HttpResponseMessage> PostJsonAsync(HttpClient client, string url, object? body, string tokenPage)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = JsonContent.Create(body) };
        request.Headers.Add("RequestVerificationToken", await PeachFactory.TokenAsync(client, tokenPage));
        // A browser's fetch names the page's origin, which the passkey checks compare with.
        request.Headers.Add("Origin", "https://localhost");
        return await client.SendAsync(request);
    }

    [Fact]
    public async Task AnEnforcedUserIsConfinedUntilAnAuthenticatorIsSetUpThenSignsInWithItsCodes()
    {
        var client = Browser();
        await _factory.SignInAsync(client);
        Assert.Equal("/Account/SecuritySetup", (await client.GetAsync("/Company")).Headers.Location!.OriginalString);
        // The same confinement on a request that accepts JSON gives a plain 403 instead of a
        // redirect.
        var api = new HttpRequestMessage(HttpMethod.Get, "/Dashboard/GetKPIModal");
        api.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        Assert.Equal(HttpStatusCode.Forbidden, (await client.SendAsync(api)).StatusCode);

        var key = await AuthenticatorKeyAsync(client);
        // A wrong code leaves the authenticator off and shows the page again with an error.
        var wrong = await PeachFactory.PostFormAsync(client, "/Account/EnableAuthenticator", new() { ["code"] = "000000" });
        Assert.Contains("That code is not right.", await wrong.Content.ReadAsStringAsync());
        var enabled = await PeachFactory.PostFormAsync(client, "/Account/EnableAuthenticator", new() { ["code"] = Totp(key) });
        Assert.Equal("/Account/ShowRecoveryCodes", enabled.Headers.Location!.OriginalString);
        // The recovery codes are scraped from their code elements on the page shown right after
        // enabling, and ten are expected.
        var codes = Regex.Matches(await client.GetStringAsync("/Account/ShowRecoveryCodes"), "<code class=\"recovery-code\">([^<]+)</code>").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(10, codes.Count);
        // Enabling the authenticator lifts the confinement within the same session.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Company")).StatusCode);

        var again = Browser();
        // A fresh browser's password sign-in now stops at the second step.
        Assert.StartsWith("/Account/LoginWith2fa", (await _factory.SignInAsync(again)).Headers.Location!.OriginalString);
        var signedIn = await PeachFactory.PostFormAsync(again, "/Account/LoginWith2fa", new() { ["code"] = Totp(key) });
        Assert.Equal("/", signedIn.Headers.Location!.OriginalString);

        var recovery = Browser();
        await _factory.SignInAsync(recovery);
        // At the second step, a recovery code can take the place of the authenticator code.
        Assert.Equal("/", (await PeachFactory.PostFormAsync(recovery, "/Account/LoginWithRecoveryCode", new() { ["RecoveryCode"] = codes[0] })).Headers.Location!.OriginalString);
        var reused = Browser();
        await _factory.SignInAsync(reused);
        // The same recovery code is refused in another session, so each code works only once.
        var refused = await PeachFactory.PostFormAsync(reused, "/Account/LoginWithRecoveryCode", new() { ["RecoveryCode"] = codes[0] });
        Assert.Contains("That recovery code is not right.", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task APasskeyFreesAnEnforcedUserAndSignsThemIn()
    {
        var client = Browser();
        await _factory.SignInAsync(client);
        // The authenticator's origin matches both the Origin header PostJsonAsync sends and the
        // clients' base address.
        var authenticator = new SoftwareAuthenticator("https://localhost");

        // Creation options are requested while the user is confined, using the token of the setup
        // page; their challenge, user id and relying party id feed Create.
        var creation = await (await PostJsonAsync(client, "/Account/PasskeyCreationOptions", null, "/Account/SecuritySetup")).Content.ReadFromJsonAsync<JsonElement>();
        var registered = await (await PostJsonAsync(client, "/Account/PasskeyRegister",
            new { credentialJson = authenticator.Create(creation), name = "Laptop" }, "/Account/SecuritySetup")).Content.ReadFromJsonAsync<JsonElement>();

        // The response body is passed as the failure message, so a refused registration shows the
        // server's reason.
        Assert.True(registered.GetProperty("succeeded").GetBoolean(), registered.ToString());
        Assert.Equal("Laptop", Assert.Single(_factory.Context.UserPasskeys).Name);
        // The passkey alone lifts the confinement, with no authenticator app set up.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Company")).StatusCode);

        var visitor = Browser();
        // A visitor who never signed in asks for request options from the login page and answers
        // with the registered credential, naming no user of its own.
        var request = await (await PostJsonAsync(visitor, "/Account/PasskeyRequestOptions", null, "/Account/Login")).Content.ReadFromJsonAsync<JsonElement>();
        var signedIn = await (await PostJsonAsync(visitor, "/Account/PasskeyLogin", new { credentialJson = authenticator.Get(request) }, "/Account/Login")).Content.ReadFromJsonAsync<JsonElement>();

        Assert.True(signedIn.GetProperty("succeeded").GetBoolean(), signedIn.ToString());
        Assert.Equal(HttpStatusCode.OK, (await visitor.GetAsync("/Company")).StatusCode);
        // A successful passkey sign-in records when the passkey was last used.
        Assert.NotNull(Assert.Single(_factory.Context.UserPasskeys).LastUsedAt);
    }

    /// <summary>A WebAuthn authenticator in software: one ES256 credential, attestation "none".</summary>
    private class SoftwareAuthenticator(string origin)
    {
        /// <summary>
        /// Each instance has one P-256 key pair: its public point goes into the registration, and
        /// its private half signs each assertion.
        /// </summary>
        private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        /// <summary>
        /// This is a random 16-byte credential id, sent base64url-encoded as both id and rawId.
        /// </summary>
        private readonly byte[] _id = RandomNumberGenerator.GetBytes(16);
        /// <summary>
        /// The value stays empty until Create copies the user id from the creation options.
        /// </summary>
        private string _userHandle = "";
        private static string B64(byte[] bytes) => Base64Url.EncodeToString(bytes);

        /// <summary>
        /// The challenge is copied back exactly as the server sent it; the server checks type,
        /// challenge and origin, and the bytes of this JSON are what get hashed.
        /// </summary>
        private byte[] ClientData(string type, JsonElement options) => Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
        {
            type, challenge = options.GetProperty("challenge").GetString(), origin, crossOrigin = false,
        }));

        private static byte[] AuthData(string rpId, byte flags, uint counter, byte[]? attested = null)
        {
            // Authenticator data starts with the 32-byte SHA-256 of the relying party id, followed
            // by one flags byte.
            var data = new List<byte>(SHA256.HashData(Encoding.UTF8.GetBytes(rpId))) { flags };
            var count = new byte[4];
            // The signature counter comes next as 4 big-endian bytes, so with no attested data the
            // whole is 37 bytes.
            BinaryPrimitives.WriteUInt32BigEndian(count, counter);
            data.AddRange(count);
            // Attested credential data is passed only by Create, for registration.
            if (attested != null) data.AddRange(attested);
            return data.ToArray();
        }

        public string Create(JsonElement options)
        {
            // The user id is kept so that Get can return it as the user handle.
            _userHandle = options.GetProperty("user").GetProperty("id").GetString()!;
            // Only the public point is exported, and on P-256 its X and Y are 32 bytes each.
            var point = _key.ExportParameters(false).Q;
            var cose = new CborWriter();
            // The COSE key has five entries: key type 2 (EC2), algorithm -7 (ES256), curve 1
            // (P-256), then the X and Y coordinates.
            cose.WriteStartMap(5);
            cose.WriteInt32(1); cose.WriteInt32(2);
            cose.WriteInt32(3); cose.WriteInt32(-7);
            cose.WriteInt32(-1); cose.WriteInt32(1);
            cose.WriteInt32(-2); cose.WriteByteString(point.X!);
            cose.WriteInt32(-3); cose.WriteByteString(point.Y!);
            cose.WriteEndMap();
            // The attested credential data is 16 AAGUID bytes, then the credential id length as
            // two big-endian bytes (0 then 16, which works because the id is under 256 bytes),
            // then the id, then the COSE key.
            var attested = new byte[16].Concat(new[] { (byte)0, (byte)_id.Length }).Concat(_id).Concat(cose.Encode()).ToArray();
            var attestation = new CborWriter();
            // The "none" attestation format has an empty statement, so there is no attestation
            // signature to check beyond the authenticator data.
            attestation.WriteStartMap(3);
            attestation.WriteTextString("fmt"); attestation.WriteTextString("none");
            attestation.WriteTextString("attStmt"); attestation.WriteStartMap(0); attestation.WriteEndMap();
            // Flags 0x45 set user present (0x01), user verified (0x04) and attested data included
            // (0x40), and the counter starts at 0.
            attestation.WriteTextString("authData"); attestation.WriteByteString(AuthData(options.GetProperty("rp").GetProperty("id").GetString()!, 0x45, 0, attested));
            attestation.WriteEndMap();
            // This mirrors the JSON form of a browser's PublicKeyCredential, with every byte field
            // base64url-encoded.
            return JsonSerializer.Serialize(new
            {
                id = B64(_id), rawId = B64(_id), type = "public-key", authenticatorAttachment = "platform", clientExtensionResults = new { },
                response = new { clientDataJSON = B64(ClientData("webauthn.create", options)), attestationObject = B64(attestation.Encode()), transports = new[] { "internal" } },
            });
        }

        public string Get(JsonElement options)
        {
            // Flags 0x05 set user present and user verified without attested data, and counter 1
            // is above the 0 sent at registration.
            var authData = AuthData(options.GetProperty("rpId").GetString()!, 0x05, 1);
            var clientData = ClientData("webauthn.get", options);
            // WebAuthn signs the authenticator data followed by the SHA-256 of the client data
            // JSON, and an ES256 signature must be DER-encoded rather than raw r and s.
            var signature = _key.SignData(authData.Concat(SHA256.HashData(clientData)).ToArray(), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            // The user handle recorded by Create lets the server find the account, because the
            // visitor named no user when asking for options.
            return JsonSerializer.Serialize(new
            {
                id = B64(_id), rawId = B64(_id), type = "public-key", authenticatorAttachment = "platform", clientExtensionResults = new { },
                response = new { clientDataJSON = B64(clientData), authenticatorData = B64(authData), signature = B64(signature), userHandle = _userHandle },
            });
        }
    }
}
