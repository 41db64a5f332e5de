using System.Net.Http.Headers;
using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Zalbezo.Server;

// Components wait on background tasks: one test at a time keeps their timing steady.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Zalbezo.Client.Tests;

/// <summary>
/// bunit with the client's own services (as Program.cs joins them) talking to the stand-in server in-process.
/// Anonymous until <see cref="SignIn"/>.
/// </summary>
public abstract class StandInContext : BunitContext
{
    protected readonly WebApplication Server;
    readonly Bunit.TestDoubles.BunitAuthorizationContext auth;
    string? token;

    protected StandInContext()
    {
        Server = StandIn.Build([], b => b.WebHost.UseTestServer());
        Server.StartAsync().GetAwaiter().GetResult();
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The browser runs JS on one thread, while bunit records calls in plain lists: the components'
        // background tasks call it one at a time, so no call is lost.
        Services.AddSingleton<IJSRuntime>(new SerialJS(JSInterop.JSRuntime));
        auth = AddAuthorization();
        Services.AddSingleton<IHttpClientFactory>(new Clients(this));
        Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("Zalbezo.ServerAPI"));
        Services.AddScoped<SignOutSessionStateManager>();
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build());
        Services.AddBFServices();
    }

    /// <summary>Signs in as a stand-in account: the page sees its claims, the API gets its token.</summary>
    protected void SignIn(string sub)
    {
        var acc = Server.Services.GetRequiredService<Accounts>();
        token = acc.Issue(sub);
        var a = acc.Find(sub);
        auth.SetAuthorized(a.name);
        auth.SetRoles(a.role);
        auth.SetClaims(a.Claims().ToArray());
    }

    class SerialJS(IJSRuntime js) : IJSRuntime
    {
        public ValueTask<T> InvokeAsync<T>(string id, object?[]? args) { lock (js) return js.InvokeAsync<T>(id, args); }
        public ValueTask<T> InvokeAsync<T>(string id, CancellationToken ct, object?[]? args) { lock (js) return js.InvokeAsync<T>(id, ct, args); }
    }

    class Clients(StandInContext c) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name)
        {
            var h = c.Server.GetTestClient();
            if (name == "Zalbezo.ServerAPI" && c.token != null)
                h.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", c.token);
            return h;
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing) Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}

/// <summary>
/// Much of the app's work ends on background tasks with no render after it (JS calls, service
/// results), so a wait that re-checks only on renders can miss it: this one polls until the timeout.
/// Found before bunit's own WaitForAssertion, as this namespace is nearer to the tests.
/// </summary>
public static class PollingWait
{
    public static void WaitForAssertion<T>(this IRenderedComponent<T> cut, Action assertion, TimeSpan? timeout = null) where T : Microsoft.AspNetCore.Components.IComponent
    {
        var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
        while (true)
        {
            try { cut.InvokeAsync(assertion).GetAwaiter().GetResult(); return; }
            catch (Exception) when (DateTime.UtcNow < end) { Thread.Sleep(25); }
        }
    }
}
