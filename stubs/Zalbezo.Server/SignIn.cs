// Stand-in for the missing sign-in server: a plain OpenID Connect code flow (PKCE) for the client's AddApiAuthorization.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace Zalbezo.Server;

public static class SignIn
{
    const string Client = "Zalbezo.Client", Scope = "Zalbezo.ServerAPI openid profile", Kid = "standin";
    const int Life = 8 * 3600;
    static readonly RSA Key = RSA.Create(2048);
    static readonly ConcurrentDictionary<string, (Account a, string? challenge, string? nonce)> Codes = new();

    static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}/";
    static string Iss(HttpRequest r) => Base(r).TrimEnd('/');
    static string B64(byte[] b) => Base64Url.EncodeToString(b);
    static string Back(string uri, string k, string? v, string? state) =>
        QueryHelpers.AddQueryString(uri, new Dictionary<string, string?> { [k] = v, ["state"] = state });

    public static void MapSignIn(this WebApplication app)
    {
        app.MapGet("_configuration/" + Client, (HttpRequest r) => new
        {
            authority = Iss(r), client_id = Client, redirect_uri = Base(r) + "authentication/login-callback",
            post_logout_redirect_uri = Base(r) + "authentication/logout-callback", response_type = "code", scope = Scope
        });
        app.MapGet(".well-known/openid-configuration", (HttpRequest r) => new
        {
            issuer = Iss(r), authorization_endpoint = Base(r) + "connect/authorize", token_endpoint = Base(r) + "connect/token",
            userinfo_endpoint = Base(r) + "connect/userinfo", end_session_endpoint = Base(r) + "connect/endsession",
            jwks_uri = Base(r) + ".well-known/jwks", scopes_supported = Scope.Split(' '), response_types_supported = new[] { "code" },
            subject_types_supported = new[] { "public" }, id_token_signing_alg_values_supported = new[] { "RS256" },
            code_challenge_methods_supported = new[] { "S256" }
        });
        app.MapGet(".well-known/jwks", () =>
        {
            var p = Key.ExportParameters(false);
            return new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = Kid, n = B64(p.Modulus!), e = B64(p.Exponent!) } } };
        });
        // No session is kept: a silent request (prompt=none) is answered "login_required"; otherwise the page lists the accounts.
        app.MapGet("connect/authorize", (HttpRequest r, Accounts acc, string redirect_uri, string? state, string? prompt,
            string? code_challenge, string? nonce, string? account) =>
        {
            if (prompt == "none") return Results.Redirect(Back(redirect_uri, "error", "login_required", state));
            if (account == null)
                return Results.Content("<!DOCTYPE html><html><body><h3>Anmelden (stand-in)</h3><ul>" + string.Concat(acc.All.Select(a =>
                    $"<li><a href=\"{WebUtility.HtmlEncode($"authorize{r.QueryString}&account={a.sub}")}\">{a.sub}</a> {WebUtility.HtmlEncode(a.name)} ({a.role})</li>"))
                    + "</ul></body></html>", "text/html");
            var code = Accounts.NewKey();
            Codes[code] = (acc.Find(account), code_challenge, nonce);
            return Results.Redirect(Back(redirect_uri, "code", code, state));
        });
        app.MapPost("connect/token", async (HttpRequest r, Accounts acc) =>
        {
            var f = await r.ReadFormAsync();
            if (!Codes.TryRemove(f["code"].ToString(), out var g) || g.challenge != B64(SHA256.HashData(Encoding.ASCII.GetBytes(f["code_verifier"].ToString()))))
                return Results.BadRequest(new { error = "invalid_grant" });
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var p = g.a.Claims().ToDictionary(c => c.Type, c => (object)c.Value);
            p["iss"] = Iss(r); p["aud"] = Client; p["iat"] = now; p["exp"] = now + Life;
            if (g.nonce != null) p["nonce"] = g.nonce;
            return Results.Json(new { id_token = Jwt(p), access_token = acc.Issue(g.a.sub), token_type = "Bearer", expires_in = Life, scope = Scope });
        });
        app.MapGet("connect/userinfo", (ClaimsPrincipal u) => u.Claims.ToDictionary(c => c.Type, c => c.Value)).RequireAuthorization();
        app.MapGet("connect/endsession", (string? post_logout_redirect_uri, string? state) =>
            Results.Redirect(post_logout_redirect_uri == null ? "/" : QueryHelpers.AddQueryString(post_logout_redirect_uri, new Dictionary<string, string?> { ["state"] = state })));
    }

    static string Jwt(Dictionary<string, object> payload)
    {
        string s = B64(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = Kid })) + "." + B64(JsonSerializer.SerializeToUtf8Bytes(payload));
        return s + "." + B64(Key.SignData(Encoding.ASCII.GetBytes(s), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }
}
