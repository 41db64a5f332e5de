using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Client.Components;
using Zalbezo.Client.Data;
using Zalbezo.Shared;
using PIndex = Zalbezo.Client.Pages.Index;

namespace Zalbezo.Client.Tests;

/// <summary>Photos on Index: the thumb strip, the viewer, adding and deleting photos.</summary>
public class PhotoTests : StandInContext
{
    /// <summary>
    /// Image text the stubbed GetFinalImg and GetThumbImg return and a thumb stores; tests only
    /// compare it back.
    /// </summary>
    const string Webp = "data:image/webp;base64,UklGRgAAAABXRUJQ";

    public PhotoTests()
    {
        // In loose mode these bool calls would yield false, so both are pinned to true.
        JSInterop.Setup<bool>("window.hasMd", _ => true).SetResult(true);
        JSInterop.Setup<bool>("bfapp.bfCt.hasLandingPgCookie").SetResult(true);
    }

    /// <summary>
    /// Like the map tests' wait, 400 tries at 25 ms, about 10 s, but it awaits instead of blocking,
    /// since it runs inside async tests.
    /// </summary>
    static async Task Until(Func<bool> ok)
    {
        for (int i = 0; i < 400 && !ok(); i++) await Task.Delay(25);
        Assert.True(ok());
    }

    /// <summary>
    /// Asks the image service, not the page, which image ids the server keeps for tree tid.
    /// </summary>
    async Task<IList<string>> ServerIds(string tid) => (await Services.GetRequiredService<IBFImgService>().GetWebThumbsAsync(tid))!.Select(t => t.id).ToList();

    IRenderedComponent<PIndex> Page()
    {
        var cut = Render<App>();
        // Waits only until #map is in the markup, not for map initialisation or layers.
        cut.WaitForAssertion(() => cut.Find("#map"));
        return cut.FindComponent<PIndex>();
    }

    /// <summary>
    /// Thumbs of the latest InitSwiper call whose third argument is sid; null picks the thumbs of
    /// an anonymous map move, and Last throws if no such call was made.
    /// </summary>
    IList<WebThumb> Thumbs(string? sid) => (IList<WebThumb>)JSInterop.Invocations["bfswipe.InitSwiper"].Last(i => (string?)i.Arguments[2] == sid).Arguments[0]!;

    /// <summary>Signed in, with the account's trees loaded, tree sid selected.</summary>
    async Task<IRenderedComponent<PIndex>> TreeSelected(string sid)
    {
        SignIn("cadmin");
        var idx = Page();
        // Re-renders on each poll until a two-argument AddJsonLayer call shows the trees have
        // reached the map.
        await Until(() => { idx.Render(); return JSInterop.Invocations["bfmap.AddJsonLayer"].Any(i => i.Arguments.Count == 2); });
        await idx.InvokeAsync(() => idx.Instance.MapSelChange(sid, false, false));
        // Done once the swiper has been filled for this tree.
        await Until(() => JSInterop.Invocations["bfswipe.InitSwiper"].Any(i => (string?)i.Arguments[2] == sid));
        return idx;
    }

    [Fact]
    public async Task Anonymous_map_move_loads_the_public_thumbs_of_the_box_and_a_thumb_opens_the_full_image()
    {
        var idx = Page();
        // in the browser bPre is false
        typeof(PIndex).GetProperty("bPre", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(idx.Instance, false);

        // Called with four box values, as the map calls it after a move.
        await idx.InvokeAsync(() => idx.Instance.MapOnAfterMove([1649000, 6154800, 1649500, 6154400]));
        await Until(() => JSInterop.Invocations["bfswipe.InitSwiper"].Any());

        var ids = Thumbs(null).Select(t => t.id).ToList();
        Assert.Contains("I1", ids);
        Assert.DoesNotContain("I3", ids);   // not public
        Assert.DoesNotContain("I4", ids);   // outside the box
        // Asks for the full image of I1 for slide 0.
        await idx.InvokeAsync(() => idx.Instance.GetImage("I1", 0));
        var ld = JSInterop.VerifyInvoke("bfswipe.OnLazyReturnLoaded");
        Assert.Equal(0, ld.Arguments[0]);
        // The answer comes through OnLazyReturnLoaded, with the slide index first and a JPEG data
        // URL second.
        Assert.StartsWith("data:image/jpeg;base64,", (string)ld.Arguments[1]!);
    }

    [Fact]
    public async Task Selecting_a_tree_shows_its_photos_with_the_own_private_one()
    {
        await TreeSelected("T1-2");
        Assert.Contains("I3", Thumbs("T1-2").Select(t => t.id));
        // Each thumb shown belongs to the selected tree.
        Assert.All(Thumbs("T1-2"), t => Assert.Equal("T1-2", t.tid));
    }

    [Fact]
    public async Task A_4_3_photo_is_saved_with_the_form_data_and_added_to_the_strip()
    {
        // GetImgProps returns three numbers for the dialog to read; both image calls return Webp.
        JSInterop.Setup<List<int>>("bfswipe.GetImgProps").SetResult([2200, 1650, 4000]);
        JSInterop.Setup<string>("bfswipe.GetFinalImg", _ => true).SetResult(Webp);
        JSInterop.Setup<string?>("bfswipe.GetThumbImg").SetResult(Webp);
        var idx = await TreeSelected("T1-1");
        // 2400 by 1800 is a 4:3 ratio; the call opens DlgAddImg for the selected tree.
        await idx.InvokeAsync(() => idx.Instance.OnImgPreCheckReturn(2400, 1800, new DateTime(2024, 5, 1), 900000));

        var dlg = idx.FindComponent<DlgAddImg>();
        await dlg.Find("#ipTitle").ChangeAsync("Linde im Sommer");
        await dlg.Find("#ipDt").ChangeAsync("2024-06-01T12:30:00");
        await dlg.FindAll(".dropdown-item").First(a => a.TextContent == "Kronenbild").ClickAsync(new());
        await dlg.FindAll(".dropdown-item").First(a => a.TextContent == "Blüte").ClickAsync(new());
        await dlg.Find("#ipPbl").ChangeAsync(true);
        // Picks the second star link.
        await dlg.FindAll(".favgp a")[1].ClickAsync(new());
        await dlg.Find("#ipITxt").ChangeAsync("Krone voll belaubt");
        // bunit loads no images, so both onload events are raised by hand to let the dialog treat
        // its previews as ready.
        dlg.Find("#imgNew").TriggerEvent("onload", new ProgressEventArgs());
        dlg.Find("#tmbimg").TriggerEvent("onload", new ProgressEventArgs());
        await dlg.Find(".btn-ok").ClickAsync(new MouseEventArgs());

        // The new slide carries the stubbed thumb image before the upload has finished.
        var nwt = (WebThumb)JSInterop.VerifyInvoke("bfswipe.AddSlide").Arguments[0]!;
        Assert.Equal(Webp, nwt.imgThumb);
        for (int i = 0; i < 400 && !(await ServerIds("T1-1")).Contains(nwt.id); i++) await Task.Delay(25);   // the upload runs in the background
        var saved = (await Services.GetRequiredService<IBFImgService>().GetWebThumbsAsync("T1-1"))!.Single(t => t.id == nwt.id);
        Assert.Equal(("Linde im Sommer", "Krone voll belaubt"), (saved!.sTitle, saved.Txt));
        // The typed local date and time are stored unchanged.
        Assert.Equal(new DateTime(2024, 6, 1, 12, 30, 0), saved.idt);
        Assert.Equal((short)(256 + 2), saved.iTp);  // Blüte, Kronenbild
        Assert.Equal((short)(256 + 2), saved.rtp);  // public, 2 stars
        Assert.Equal(258, saved.iFmt);
    }

    [Fact]
    public async Task A_photo_confirmed_before_its_preview_loaded_is_saved_as_landscape()
    {
        // No GetImgProps stub and no onload events: the dialog is confirmed before its previews
        // are ready.
        JSInterop.Setup<string>("bfswipe.GetFinalImg", _ => true).SetResult(Webp);
        var idx = await TreeSelected("T1-1");
        await idx.InvokeAsync(() => idx.Instance.OnImgPreCheckReturn(2400, 1800, null, 900000));
        await idx.FindComponent<DlgAddImg>().Find(".btn-ok").ClickAsync(new MouseEventArgs());
        // The stored format matches the one the 4:3 case gets.
        Assert.Equal(258, ((WebThumb)JSInterop.VerifyInvoke("bfswipe.AddSlide").Arguments[0]!).iFmt);
    }

    [Fact]
    public async Task The_photo_form_renders_while_the_dialog_view_is_being_switched_on()
    {
        SignIn("cadmin");
        var idx = Page();
        // The imgnw view call is set up without a result, so it stays pending and keeps
        // OnImgPreCheckReturn waiting.
        var view = JSInterop.SetupVoid("bfmap.ToggleContentView", i => (string?)i.Arguments[0] == "imgnw");
        var shown = idx.InvokeAsync(() => idx.Instance.OnImgPreCheckReturn(2400, 1800, null, 900000));
        // The dialog renders while that call is still pending, and must not fail doing so.
        idx.FindComponent<DlgAddImg>().Render();   // a render meanwhile, as the page's renders bring
        view.SetVoidResult();
        await shown;
        // Once the call has completed, the title input has to be there.
        idx.FindComponent<DlgAddImg>().Find("#ipTitle");
    }

    [Fact]
    public async Task A_16_9_photo_gets_the_format_error()
    {
        SignIn("cadmin");
        var idx = Page();
        // 3200 by 1800 is 16:9, which is refused.
        await idx.InvokeAsync(() => idx.Instance.OnImgPreCheckReturn(3200, 1800, null, null));
        Assert.Contains("Format Fehler", idx.Find(".modal.show").TextContent);
        // No imgnw element is rendered for the refused photo.
        Assert.Empty(idx.FindAll("#imgnw"));
    }

    [Fact]
    public async Task Deleting_marked_photos_asks_first_and_removes_them_only_on_yes()
    {
        var idx = await TreeSelected("T1-2");
        var img = Services.GetRequiredService<IBFImgService>();
        var wt = new WebThumb { tid = "T1-2", sTitle = "weg", iFmt = 258, _fi = Webp };
        // A photo is created and uploaded straight through the service, so the tree has one the
        // test can delete.
        wt.id = (await img.CreateNewImg(wt))!;
        await img.UpldImg(this, wt);

        await idx.Find("#tmb-del").ClickAsync(new MouseEventArgs());
        await idx.FindAll(".modal-footer button").Single(b => b.TextContent == "Nein").ClickAsync(new());
        // Nein leaves JS without a delete call and the photo on the server.
        Assert.Empty(JSInterop.Invocations["bfswipe.OnThumbDelete"]);
        Assert.Contains(wt.id, await ServerIds("T1-2"));

        await idx.Find("#tmb-del").ClickAsync(new MouseEventArgs());
        await idx.FindAll(".modal-footer button").Single(b => b.TextContent == "Ja").ClickAsync(new());
        // Ja hands the deletion to the swiper JS.
        JSInterop.VerifyInvoke("bfswipe.OnThumbDelete");
        await idx.InvokeAsync(() => idx.Instance.OnSwpThumbsDelete([wt.id]));  // JS reports the marked ids
        Assert.DoesNotContain(wt.id, await ServerIds("T1-2"));
    }
}
