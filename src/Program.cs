/*
 * Starts the Blazor WebAssembly client. It mounts App into #app and HeadOutlet after head,
 * registers two named HTTP clients for the server API, turns on API authorization and the app's
 * own services, then runs the host.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Zalbezo.Client;
using Zalbezo.Client.Data;
using Zalbezo.Client.Service;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// BaseAddressAuthorizationMessageHandler attaches the access token, but only to requests under the
// app's base address.
builder.Services.AddHttpClient("Zalbezo.ServerAPI", c => c.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress))
    .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>();
// An injected plain HttpClient resolves to the token-carrying client.
builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("Zalbezo.ServerAPI"));
// This client has no token handler, so its requests go out without a token.
builder.Services.AddHttpClient("Zalbezo.ServerAPI.NoAuthenticationClient", c => c.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress));
// Read roles from the "role" claim, the same claim type that UState and the server's token scheme
// use.
builder.Services.AddApiAuthorization(o => o.UserOptions.RoleClaim = "role");
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddBFServices();

await builder.Build().RunAsync();

public static class BFServices
{
    /// <summary>The app's own services (also joined this way by the tests).</summary>
    public static IServiceCollection AddBFServices(this IServiceCollection s) => s
        .AddScoped<INetInf, NetInf>()
        .AddScoped<IBFCacheService, BFCacheService>()
        .AddScoped<IBFDatService, BFDatService>()
        .AddScoped<IBFImgService, BFImgService>()
        .AddScoped<IBFPubWebService, BFPubWebService>()
        .AddScoped<IBFLazyJS, BFLazyJS>()
        .AddScoped<Zalbezo.Client.UxS.UState>();
}
