using System.Reflection;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Client.Components;
using Zalbezo.Shared;
using Zalbezo.Shared.Gis;
using PIndex = Zalbezo.Client.Pages.Index;

namespace Zalbezo.Client.Tests;

/// <summary>The home map: start view, areas and trees, layer switcher, selection, map popup and tool popup.</summary>
public class MapTests : StandInContext
{
    public MapTests()
    {
        // In loose mode an unstubbed bool call yields false, so these stubs pin hasMd and the
        // landing-page cookie check to true, and every PtToCoordsXY call returns one fixed
        // coordinate text.
        JSInterop.Setup<bool>("window.hasMd", _ => true).SetResult(true);
        JSInterop.Setup<bool>("bfapp.bfCt.hasLandingPgCookie").SetResult(true);
        JSInterop.Setup<string>("bfmap.PtToCoordsXY", _ => true).SetResult("15.813000, 48.210000");
    }

    /// <summary>The app with the map initialised and, signed in, the account's areas and trees handed to the map.</summary>
    IRenderedComponent<PIndex> Open(string? sub = null)
    {
        // SignIn sets the claims and the API token that the render reads, so it has to come first.
        if (sub != null) SignIn(sub);
        var cut = Render<App>();
        // Polls until InitMap has been called exactly once; a second call would also fail this
        // check.
        cut.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["bfmap.InitMap"]));
        var idx = cut.FindComponent<PIndex>();
        // Waits until exactly one .mp-ldr element carries d-none; Until blocks this thread while
        // the page's own work runs elsewhere.
        Until(() => idx.FindAll(".mp-ldr.d-none").Count == 1);
        // in the browser bPre is false
        typeof(PIndex).GetProperty("bPre", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(idx.Instance, false);
        // Re-renders so the page runs with bPre false before anything is asserted.
        idx.Render();
        // Signed in, the page hands two JSON layers to the map, and waiting for both keeps later
        // selections from racing the load.
        if (sub != null) Until(() => JSInterop.Invocations["bfmap.AddJsonLayer"].Count == 2);
        return idx;
    }

    /// <summary>
    /// Checks ok every 25 ms for up to 400 tries, about 10 s, blocking the calling thread, then
    /// asserts the last result so that a timeout fails the test.
    /// </summary>
    static void Until(Func<bool> ok)
    {
        for (int i = 0; i < 400 && !ok(); i++) Thread.Sleep(25);
        Assert.True(ok());
    }

    /// <summary>
    /// Single throws unless exactly one layer-menu row holds an element with this id.
    /// </summary>
    static IElement Row(IRenderedComponent<PIndex> c, string id) => c.FindAll(".layer-men .litm").Single(e => e.QuerySelector("#" + id) != null);
    /// <summary>
    /// Picks the one button under sel whose icon element carries the given class, for example
    /// bi-x-lg for close.
    /// </summary>
    static IElement Btn(IRenderedComponent<PIndex> c, string sel, string icon) => c.FindAll(sel + " button").Single(b => b.QuerySelector("." + icon) != null);
    /// <summary>
    /// Joins each call's arguments with commas: a WMS shows its lyr, anything else is printed in
    /// invariant culture, so true prints as True and 0.75 as 0.75, giving entries such as
    /// "osm,True".
    /// </summary>
    IEnumerable<string> Calls(string fn) => JSInterop.Invocations[fn].Select(i => string.Join(",", i.Arguments.Select(a => a is WMS w ? w.lyr : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))));

    [Fact]
    public async Task Anonymous_map_opens_at_the_start_view_with_layer_switcher_and_guest_result_box()
    {
        var idx = Open();
        // The second InitMap argument's type is not named here, so its vcfg property is read by
        // reflection.
        var o = JSInterop.Invocations["bfmap.InitMap"][0].Arguments[1]!;
        Assert.Equal([1649454.2f, 6154651.5f, 12], (float[])o.GetType().GetProperty("vcfg")!.GetValue(o)!);

        // One click on most01 gives two ToggleLayer calls: osm on, then bsms off.
        await Row(idx, "most01").ClickAsync(new());
        Assert.Equal(["osm,True", "bsms,False"], Calls("bfmap.ToggleLayer"));
        // A row's opacity links are told apart by their text; 75 % reaches SetLayerOpc as 0.75.
        await Row(idx, "most01").QuerySelectorAll("a").Single(a => a.TextContent == "75 %").ClickAsync(new());
        Assert.Equal(["osm,0.75"], Calls("bfmap.SetLayerOpc"));
        await Row(idx, "mopStL").ClickAsync(new());
        Assert.Equal("osm,False", Calls("bfmap.ToggleLayer").Last());
        // After mopStL has switched osm off, the most00 input is disabled.
        Assert.True(idx.Find("#most00").HasAttribute("disabled"));

        // Anonymous, the cb0 and mofl rows are absent and no JSON layer is handed over.
        Assert.Empty(idx.FindAll("#cb0, #mofl"));
        Assert.Contains("Willkommen bei baumfinder.at", idx.Find("#rbox").TextContent);
        Assert.Empty(JSInterop.Invocations["bfmap.AddJsonLayer"]);
    }

    [Fact]
    public async Task Cadmin_gets_its_areas_trees_and_custom_wms_layers()
    {
        var idx = Open("cadmin");
        // The two AddJsonLayer calls are told apart by argument count: the areas come with one
        // argument, the trees with two.
        var fl = (FlaeGCl)JSInterop.Invocations["bfmap.AddJsonLayer"].Single(i => i.Arguments.Count == 1).Arguments[0]!;
        var tr = (TreeGCl)JSInterop.Invocations["bfmap.AddJsonLayer"].Single(i => i.Arguments.Count == 2).Arguments[0]!;
        Assert.Contains(fl.features, f => f.id == "F-2");
        Assert.Contains(tr.features, f => f.id == "T2-1");
        // F-3 must not be among the areas handed to the map.
        Assert.DoesNotContain(fl.features, f => f.id == "F-3");

        // The custom WMS rows appear after the page has loaded, so their label is polled for.
        idx.WaitForAssertion(() => Assert.Equal("Leitungskataster", idx.Find("label[for=cs0]").TextContent));
        await Row(idx, "cb0").ClickAsync(new());
        await Row(idx, "cs0").ClickAsync(new());
        await Row(idx, "mopStL").ClickAsync(new());
        // Each custom row gives ToggleCstLayer its id and its WMS, which Calls prints by lyr.
        Assert.Equal(["cb0,ortho", "cs0,ltg"], Calls("bfmap.ToggleCstLayer"));
        // Beside the custom calls, ToggleLayer got bsmo, bsms and cs0, all off, in this order.
        Assert.Equal(["bsmo,False", "bsms,False", "cs0,False"], Calls("bfmap.ToggleLayer"));

        // From here ToggleLayer for flv answers false, and the areas checkbox must follow that
        // answer and stay unchecked.
        JSInterop.Setup<bool>("bfmap.ToggleLayer", i => (string?)i.Arguments[0] == "flv").SetResult(false);
        await Row(idx, "mofl").ClickAsync(new());
        Assert.False(idx.Find("#mofl").HasAttribute("checked"));
        await Row(idx, "mofl").QuerySelectorAll("a").Single(a => a.TextContent == "95 %").ClickAsync(new());
        // The area opacity goes to SetFlOpc with only the value, 95 % as 0.95.
        Assert.Equal(["0.95"], Calls("bfmap.SetFlOpc"));
    }

    [Fact]
    public async Task Selecting_an_area_or_a_tree_shows_its_tool_commands_and_closing_clears_the_selection()
    {
        var idx = Open("cadmin");
        // CanShowPopup gets a map point, as the map's JS passes one before a selection, and
        // answers true here.
        Assert.True(await idx.InvokeAsync(() => idx.Instance.CanShowPopup([1650030, 6154160])));
        await idx.InvokeAsync(() => idx.Instance.MapSelChange("F-2", false, false));
        // The tool popup is shown from a background task, hence the polling wait on .show.
        idx.WaitForAssertion(() => Assert.Contains("Fläche bearbeiten", idx.Find(".map-tool-pop.show").TextContent));
        Assert.Contains("Baum neu", idx.Find(".map-tool-pop").TextContent);
        Assert.Contains("Gst. 87/1", idx.Find("#map-popup").TextContent);

        await idx.InvokeAsync(() => idx.Instance.MapSelChange("T2-1", false, false));
        // Selecting a tree drops the area command "Baum neu" from the tool popup.
        idx.WaitForAssertion(() => Assert.DoesNotContain("Baum neu", idx.Find(".map-tool-pop.show").TextContent));
        Assert.Contains("Rotföhre", idx.Find("#map-popup").TextContent);

        await Btn(idx, "#map-popup", "bi-x-lg").ClickAsync(new());
        // Closing the map popup cancels the map selection exactly once.
        Assert.Single(JSInterop.Invocations["bfmap.CancelSel"]);
        // With the selection cleared, the map popup offers an area request again.
        idx.WaitForAssertion(() => Assert.Contains("Fläche anfragen", idx.Find("#map-popup").TextContent));
    }

    [Fact]
    public async Task The_menus_tool_popup_offers_no_new_area_while_no_parcel_was_requested()
    {
        var idx = Open("cadmin");
        // the menu item calls this through bfmap.ToggleFlaePopup
        await idx.InvokeAsync(() => idx.Instance.ToggleFlPopup());
        // With no parcel requested the tool popup opens but holds no create command.
        Assert.DoesNotContain("Fläche anlegen", idx.WaitForElement(".map-tool-pop.show").TextContent);
    }

    [Fact]
    public async Task Map_click_requests_the_parcel_and_the_tool_popup_creates_centres_adds_a_tree_and_edits()
    {
        var idx = Open("cadmin");
        // The point set here is where the plus button of the map popup requests a parcel.
        await idx.InvokeAsync(() => idx.Instance.CanShowPopup([1649700, 6154300]));
        await Btn(idx, "#map-popup", "bi-plus-square").ClickAsync(new());
        // The requested parcel reaches InsertFeatStart as a feature whose id begins with BEV-.
        idx.WaitForAssertion(() => Assert.StartsWith("BEV-", ((FlaeGCl.Feature)JSInterop.VerifyInvoke("bfmap.InsertFeatStart").Arguments[0]!).id));
        idx.WaitForAssertion(() => Btn(idx, ".map-tool-pop.show", "bi-plus-square"));
        await Btn(idx, ".map-tool-pop.show", "bi-plus-square").ClickAsync(new());
        idx.WaitForAssertion(() => Assert.Contains("new fl mode", idx.Find(".bffl").TextContent));

        // The point given before selecting F-2 is the one the crosshair command centres on: the
        // same values reach CenterOnPt as doubles.
        await idx.InvokeAsync(() => idx.Instance.CanShowPopup([1650030, 6154160]));
        await idx.InvokeAsync(() => idx.Instance.MapSelChange("F-2", false, false));
        idx.WaitForAssertion(() => Btn(idx, ".map-tool-pop.show", "bi-crosshair"));
        await Btn(idx, ".map-tool-pop.show", "bi-crosshair").ClickAsync(new());
        Assert.Equal([1650030.0, 6154160.0], (double[])JSInterop.VerifyInvoke("bfmap.CenterOnPt").Arguments[0]!);

        await Btn(idx, ".map-tool-pop.show", "bi-tree").ClickAsync(new());
        // A new tree gets id T2-2 and goes to the map through AddVFeat.
        idx.WaitForAssertion(() => Assert.Equal("T2-2", ((TreeGCl.Feature)JSInterop.VerifyInvoke("bfmap.AddVFeat").Arguments[0]!).id));
        // The tree editor opens in mode tnw, and a content view whose name starts with bftr is
        // toggled.
        Assert.Equal(BFTree.TDM.tnw, idx.FindComponent<BFTree>().Instance.CurMD);
        Assert.Contains(Calls("bfmap.ToggleContentView"), v => v.StartsWith("bftr"));

        // the saved tree joins the page's trees, so it can be selected
        var saved = new TreeGCl.Feature { id = "T2-2", type = "Feature", properties = new() { mname = "Eiche neu" },
            geometry = new() { type = "Point", coordinates = [1650030, 6154160] } };
        // OnTreeUpd is raised as the editor raises it after a save.
        await idx.InvokeAsync(() => idx.FindComponent<BFTree>().Instance.OnTreeUpd.InvokeAsync(saved));
        await idx.InvokeAsync(() => idx.Instance.MapSelChange("T2-2", false, false));
        idx.WaitForAssertion(() => Assert.Contains("Eiche neu", idx.Find("#map-popup").TextContent));
        // the tool popup shows from a background task: the tree's must be done before the next selection's
        idx.WaitForAssertion(() => Assert.DoesNotContain("Baum neu", idx.Find(".map-tool-pop.show").TextContent));

        await idx.InvokeAsync(() => idx.Instance.MapSelChange("F-1", false, false));
        idx.WaitForAssertion(() => Btn(idx, ".map-tool-pop.show", "bi-pencil"));
        await Btn(idx, ".map-tool-pop.show", "bi-pencil").ClickAsync(new());
        // The edit of F-1 brings the count of content-view calls starting with bffl to two.
        idx.WaitForAssertion(() => Assert.Equal(2, Calls("bfmap.ToggleContentView").Count(v => v.StartsWith("bffl"))));
    }

    [Fact]
    public async Task After_a_query_on_the_map_page_the_menu_still_opens_the_credits()
    {
        var cut = Render<App>();
        cut.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["bfmap.InitMap"]));
        // Navigates to a query on the same map page, after the map has been initialised.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/?oid=O1");
        // The click is not awaited yet: it is only awaited after the Credits view has shown up in
        // the calls.
        var click = cut.FindAll("a.nav-link").First(a => a.TextContent.Contains("Credits")).ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("bfcredits", Calls("bfmap.ToggleContentView")));
        await click;
    }
}
