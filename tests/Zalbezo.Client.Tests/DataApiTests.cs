using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Client.Tests;

/// <summary>The client's data service against the stand-in: a refused request leaves its error for the caller.</summary>
public class DataApiTests : StandInContext
{
    [Fact]
    public async Task A_refused_delete_reports_the_servers_error()
    {
        SignIn("cuser");
        var d = Services.GetRequiredService<IBFDatService>();
        Assert.Null(await d.DelCts(new[] { "P-1" }));
        Assert.Equal((int)DbErr.CalendarLink, d.GetLastErr().ErrN);
    }
}
