using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace Zalbezo.Client.UxS;

/// <summary>
/// The signed-in user: id (claim "sub") and role, kept up to date from the authentication state.
/// </summary>
public class UState
{
    public string? Id { get; private set; }
    public string? Role { get; private set; }

    public UState(AuthenticationStateProvider ap)
    {
        ap.AuthenticationStateChanged += async t => SetUser((await t).User);
        _ = Task.Run(async () => SetUser((await ap.GetAuthenticationStateAsync()).User));
    }

    private void SetUser(ClaimsPrincipal u)
    {
        Id = u.FindFirst("sub")?.Value;
        Role = u.FindFirst("role")?.Value;
    }
}
