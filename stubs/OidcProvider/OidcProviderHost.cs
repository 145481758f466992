// STAND-IN, not the real thing: plays an OpenID Connect identity provider (an OidcProviderConfig's
// Authority), which cannot be reached here. It serves discovery, an authorize endpoint that asks only
// for the e-mail address to sign in as (no password: it is no sign-in service), a token endpoint for
// the authorization-code flow (redirect URI and PKCE checked) and the keys that sign its ID tokens.
// Any client id is accepted. Run: dotnet run --project stubs/OidcProvider --urls http://127.0.0.1:9240
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Peach.Stubs.OidcProvider;

public static class OidcProviderHost
{
    public static void Main(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        Map(app);
        app.Run();
    }

    private record Grant(string Email, string ClientId, string RedirectUri, string? Nonce, string? CodeChallenge);

    private static readonly RsaSecurityKey Key = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
    private static readonly ConcurrentDictionary<string, Grant> Codes = new();

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    public static void Map(WebApplication app)
    {
        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => Results.Json(new Dictionary<string, object>
        {
            ["issuer"] = Issuer(request),
            ["authorization_endpoint"] = Issuer(request) + "/authorize",
            ["token_endpoint"] = Issuer(request) + "/token",
            ["jwks_uri"] = Issuer(request) + "/keys",
            ["response_types_supported"] = new[] { "code" },
            ["subject_types_supported"] = new[] { "public" },
            ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
            ["code_challenge_methods_supported"] = new[] { "S256" },
        }));

        app.MapGet("/keys", () =>
        {
            var jwk = JsonWebKeyConverter.ConvertFromRSASecurityKey(Key);
            return Results.Json(new { keys = new[] { new { kty = jwk.Kty, use = "sig", alg = "RS256", kid = jwk.Kid, n = jwk.N, e = jwk.E } } });
        });

        // Without an e-mail the page asks for one; with it, a code goes back to the client.
        app.MapGet("/authorize", (HttpRequest request) =>
        {
            var q = request.Query;
            // A malformed request gets a plain 400 here. A real provider sends errors such as an
            // unsupported response_type back to a valid redirect URI.
            if (q["response_type"] != "code" || string.IsNullOrEmpty(q["client_id"]) || string.IsNullOrEmpty(q["redirect_uri"]))
            {
                return Results.BadRequest("response_type=code, client_id and redirect_uri are required");
            }
            if (string.IsNullOrEmpty(q["email"]))
            {
                var hidden = string.Concat(q.Select(p => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(p.Key)}\" value=\"{WebUtility.HtmlEncode(p.Value)}\">"));
                return Results.Content($"<!DOCTYPE html><html><body><form method=\"get\"><h3>Sign-in stand-in</h3>{hidden}" +
                    "<label>E-mail <input name=\"email\" type=\"email\" required></label> <button>Sign in</button></form></body></html>", "text/html");
            }
            var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            // Codes stay valid until they are redeemed and never expire here, although OAuth 2.0
            // calls for short-lived codes.
            Codes[code] = new Grant(q["email"]!, q["client_id"]!, q["redirect_uri"]!, q["nonce"], q["code_challenge"]);
            var separator = q["redirect_uri"].ToString().Contains('?') ? "&" : "?";
            return Results.Redirect($"{q["redirect_uri"]}{separator}code={code}&state={Uri.EscapeDataString(q["state"].ToString())}");
        });

        app.MapPost("/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            // A wrong grant_type also gets invalid_grant here, where OAuth 2.0 answers
            // unsupported_grant_type.
            if (form["grant_type"] != "authorization_code" || !Codes.TryRemove(form["code"].ToString(), out var grant)
                || grant.RedirectUri != form["redirect_uri"] || grant.ClientId != form["client_id"])
            {
                return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
            }
            if (grant.CodeChallenge != null
                && Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))) != grant.CodeChallenge)
            {
                return Results.Json(new { error = "invalid_grant", error_description = "PKCE verification failed" }, statusCode: StatusCodes.Status400BadRequest);
            }
            var claims = new List<Claim> { new("sub", grant.Email), new("email", grant.Email), new("name", grant.Email) };
            if (grant.Nonce != null) claims.Add(new Claim("nonce", grant.Nonce));
            var idToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = Issuer(request),
                Audience = grant.ClientId,
                Subject = new ClaimsIdentity(claims),
                IssuedAt = DateTime.UtcNow,
                Expires = DateTime.UtcNow.AddMinutes(5),
                SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.RsaSha256),
            });
            return Results.Json(new { access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), token_type = "Bearer", expires_in = 300, id_token = idToken });
        });
    }
}
