// Stand-in for the missing sign-in server: the accounts of data/accounts.json and the access tokens issued to them.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Zalbezo.Server;

public record Account(string sub, string name, string role, string? sop, JsonElement? amp)
{
    public IEnumerable<Claim> Claims()
    {
        yield return new("sub", sub);
        yield return new("name", name);
        yield return new("role", role);
        if (sop != null) yield return new("sop", sop);
        if (amp != null) yield return new("amp", amp.Value.GetRawText());
    }
}

public class Accounts
{
    readonly ConcurrentDictionary<string, Account> tokens = new();
    public IList<Account> All { get; } = Seed.Load<List<Account>>("accounts.json");
    public Account Find(string sub) => All.First(a => a.sub == sub);
    /// <summary>A new access token for the account (sub), remembered until the server stops.</summary>
    public string Issue(string sub)
    {
        var t = NewKey();
        tokens[t] = Find(sub);
        return t;
    }
    public Account? ByToken(string t) => tokens.GetValueOrDefault(t);
    public static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}

/// <summary>Scheme "Bearer": a remembered access token gives its account's claims (role claim type "role").</summary>
public class TokenAuth(IOptionsMonitor<AuthenticationSchemeOptions> o, ILoggerFactory l, UrlEncoder e, Accounts acc)
    : AuthenticationHandler<AuthenticationSchemeOptions>(o, l, e)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string h = Request.Headers.Authorization.ToString();
        var a = h.StartsWith("Bearer ") ? acc.ByToken(h[7..]) : null;
        return Task.FromResult(a == null ? AuthenticateResult.NoResult() : AuthenticateResult.Success(
            new(new(new ClaimsIdentity(a.Claims(), Scheme.Name, "name", "role")), Scheme.Name)));
    }
}
