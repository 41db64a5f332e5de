using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Client.Tests;

/// <summary>The client's data and image services against the stand-in.</summary>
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

    [Fact]
    public async Task A_second_full_image_stops_the_first_download()
    {
        SignIn("cadmin");
        var img = Services.GetRequiredService<IBFImgService>();
        await img.GetWebThumbsAsync("T1-1");
        // one after the other on the app's one thread, as the viewer asks for them
        Task<string> first = null!, second = null!;
        await Renderer.Dispatcher.InvokeAsync(() => { first = img.GetFullImage(true, "I1"); second = img.GetFullImage(true, "I2"); });
        Assert.StartsWith("data:image/jpeg;base64,", await second);
        Assert.Null(await first);
    }
}
