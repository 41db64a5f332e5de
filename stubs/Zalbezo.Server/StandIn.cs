// Stand-in for the missing server: builds the app (also in-process for the tests), blank map tiles, seed loader.
using System.Text.Json;

namespace Zalbezo.Server;

public static class StandIn
{
    /// <summary>The stand-in app; tests pass e.g. <c>b => b.WebHost.UseTestServer()</c>.</summary>
    public static WebApplication Build(string[] args, Action<WebApplicationBuilder>? configure = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseStaticWebAssets();
        configure?.Invoke(builder);
        builder.Services.AddControllers().AddApplicationPart(typeof(StandIn).Assembly);
        builder.Services.AddSingleton<Accounts>();
        builder.Services.AddAuthentication("Bearer").AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, TokenAuth>("Bearer", null);
        builder.Services.AddAuthorization();
        var app = builder.Build();
        MapStore.Reset(); PhotoStore.Reset(); RealmData.Reset();
        app.UseBlazorFrameworkFiles();
        app.UseStaticFiles();
        app.UseRouting();
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        app.MapSignIn();
        app.MapGet("tiles/{**path}", () => Results.File(Tile, "image/png"));
        app.MapFallbackToFile("index.html");
        return app;
    }

    /// <summary>One transparent 1x1 PNG for every map tile or WMS request.</summary>
    static readonly byte[] Tile = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
}

/// <summary>Seed data of the stand-in: data/*.json beside the server's assembly (web defaults, enums as numbers, // comments allowed).</summary>
public static class Seed
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip };
    public static T Load<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", file)), Json)!;
}
