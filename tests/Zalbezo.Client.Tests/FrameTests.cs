/*
 * Drives the app's frame through bUnit with scripted JS interop answers, then checks what the
 * frame renders and which browser functions it calls: welcome credits and the landing cookie,
 * history entries, the sign-out check on the map page, sub-page routing, the credits overlay, the
 * menu dialogs and the online banner. The constructor answers the layout's media and browser
 * checks. Most tests then set the landing-cookie answer before rendering, because the layout picks
 * between the welcome credits and a history entry from it. Much of the layout's work runs after
 * render or on background tasks, so the tests wait with WaitForAssertion under T and add short
 * delays where they must see that something did not happen.
 */
using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Client.Components;
using Zalbezo.Client.Service;
using Zalbezo.Client.Shared;

namespace Zalbezo.Client.Tests;

/// <summary>The app's frame: layout, menu, welcome credits, sign-out, sub pages, online state.</summary>
public class FrameTests : StandInContext
{
    /// <summary>
    /// The same interop object as JSInterop, kept in a field so the helpers and tests share its
    /// setups and recorded invocations.
    /// </summary>
    readonly BunitJSInterop js;

    public FrameTests()
    {
        js = JSInterop;
        js.Setup<bool>("window.hasMd", _ => true).SetResult(true);
        js.Setup<bool>("bfapp.bfCt.hasCVel").SetResult(true);
    }

    /// <summary>
    /// Upper bound for every wait in these tests; background work in the layout can take longer
    /// than a default wait.
    /// </summary>
    static readonly TimeSpan T = TimeSpan.FromSeconds(10);
    /// <summary>
    /// False makes the layout treat the visit as a first visit and show the welcome credits; true
    /// skips them and pushes a history entry, as the first two tests show.
    /// </summary>
    void Cookie(bool has) => js.Setup<bool>("bfapp.bfCt.hasLandingPgCookie").SetResult(has);
    /// <summary>
    /// bUnit's navigation manager, so Uri shows where the layout navigated.
    /// </summary>
    NavigationManager Nav => Services.GetRequiredService<NavigationManager>();
    // the map page in the layout without the router, so a sign-out stays on it
    IRenderedComponent<RouteView> MapPage() => Render<RouteView>(p => p
        .Add(x => x.RouteData, new RouteData(typeof(Pages.Index), new Dictionary<string, object?>()))
        .Add(x => x.DefaultLayout, typeof(MainLayout)));
    // The layout's sign-out check runs in the after-render of the render that shows the user menu, right
    // after it asks for the document state; a sign-out it starts navigates from a background task.
    async Task SignOutCheckDone(IRenderedComponent<RouteView> cut)
    {
        // Seeing the user menu together with a getState call shows that the render which starts
        // the check has happened; the delay then gives a background sign-out time to change
        // Nav.Uri before the caller looks.
        cut.WaitForAssertion(() => { cut.Find(".bf-user-dropdown"); Assert.NotEmpty(js.Invocations["getState"]); }, T);
        await Task.Delay(500);
    }
    /// <summary>
    /// True once the layout has asked the map to show the named view as its first argument.
    /// </summary>
    bool Opened(string view) => js.Invocations["bfmap.ToggleContentView"].Any(i => (string?)i.Arguments[0] == view);

    [Fact]
    public async Task First_visit_shows_the_welcome_credits_and_Weiter_sets_the_cookie_and_closes_them()
    {
        Cookie(false);
        var cut = Render<App>();
        // The credits component is found right away, but its welcome markup appears only after the
        // layout's background task.
        var crd = cut.FindComponent<BFCredits>();
        // the layout shows them from a background task: render again on the test's dispatcher
        cut.WaitForAssertion(() => { crd.Render(); cut.Find(".crd-ct.wmd"); }, T);
        await cut.Find(".crd-ct button").ClickAsync(new());
        // The Weiter click closes the credits through the map; the cookie is checked without
        // waiting, so it must be set no later than that close.
        cut.WaitForAssertion(() => js.VerifyInvoke("bfmap.OnMapDropClick"), T);
        js.VerifyInvoke("bfapp.bfCt.createLandingPgCookie");
    }

    [Fact]
    public void A_returning_visitor_gets_no_welcome_and_a_main_view_history_entry()
    {
        Cookie(true);
        var cut = Render<App>();
        // With the cookie present, the first-visit check ends in a main-view history entry instead
        // of the credits.
        cut.WaitForAssertion(() => js.VerifyInvoke("history.pushState"), T);
        Assert.Empty(cut.FindAll(".crd-ct"));
    }

    [Fact]
    public async Task A_render_while_the_first_visit_check_waits_makes_no_second_history_entry()
    {
        // Set up without a result, so the first-visit check stays pending until SetResult below.
        var cookie = js.Setup<bool>("bfapp.bfCt.hasLandingPgCookie");
        var cut = MapPage();
        var ml = cut.FindComponent<MainLayout>();
        cut.WaitForAssertion(() => Assert.NotEmpty(js.Invocations["bfapp.bfCt.hasLandingPgCookie"]), T);
        // Counting getState calls before the extra render lets the next wait tell when that
        // render's after-render has run.
        var n = js.Invocations["getState"].Count;
        // Forces another layout render while the cookie answer is still pending.
        await ml.InvokeAsync(() => ml.Instance.OnDlgDropClicked());
        cut.WaitForAssertion(() => Assert.True(js.Invocations["getState"].Count > n), T); // its after-render has run
        cookie.SetResult(true);
        cut.WaitForAssertion(() => Assert.NotEmpty(js.Invocations["history.pushState"]), T);
        await Task.Delay(500); // where a second check would have pushed its entry
        // Only one entry: the extra render must not have started a second first-visit check.
        Assert.Single(js.Invocations["history.pushState"]);
    }

    [Fact]
    public void The_layout_signs_out_cnoreg()
    {
        Cookie(true);
        SignIn("cnoreg");
        // For this account the layout navigates to sign-out on its own, with no click.
        MapPage().WaitForAssertion(() => Assert.Contains("authentication/logout", Nav.Uri), T);
    }

    [Fact]
    public async Task A_signed_in_user_stays_signed_in_until_Abmelden()
    {
        Cookie(true);
        SignIn("cuser");
        var cut = MapPage();
        await SignOutCheckDone(cut);
        Assert.DoesNotContain("authentication", Nav.Uri);
        await cut.FindAll(".dropdown-item").Single(a => a.TextContent == "Abmelden").ClickAsync(new());
        // EndsWith pins the exact logout route that Abmelden leads to.
        cut.WaitForAssertion(() => Assert.EndsWith("authentication/logout", Nav.Uri), T);
    }

    [Fact]
    public async Task A_sop_claim_without_a_role_claim_leaves_the_user_signed_in()
    {
        Cookie(true);
        // Authorization is set up directly so the user carries only a sop claim and no role claim.
        var auth = AddAuthorization();
        auth.SetAuthorized("x");
        auth.SetClaims(new Claim("sop", "2"));
        await SignOutCheckDone(MapPage());
        Assert.DoesNotContain("authentication", Nav.Uri);
    }

    [Theory]
    [InlineData(null, "ClientData", "")]
    [InlineData("cuser", "ClientData", "ClientData")]
    [InlineData(null, "no/such/page", "")]
    public async Task Sub_pages_for_signed_in_users_and_unknown_routes_land_where_the_layout_says(string? acc, string route, string expected)
    {
        Cookie(true);
        if (acc != null) SignIn(acc);
        var cut = Render<App>();
        await cut.InvokeAsync(() => Nav.NavigateTo(route));
        // Waits longer than the layout's 200 ms, so a page it sends back has already been sent
        // before the URI is checked.
        await Task.Delay(600); // the layout sends a page back 200 ms after its render
        // Anonymous users on ClientData and on unknown routes land on the base URI; a signed-in
        // user stays on ClientData.
        cut.WaitForAssertion(() => Assert.Equal(Nav.BaseUri + expected, Nav.Uri), T);
        if (acc != null) cut.WaitForAssertion(() => Assert.Contains("Carl User", cut.Find("article").TextContent), T);
    }

    [Fact]
    public async Task Credits_open_on_About_in_the_layout_overlay_and_its_backdrop_closes_them()
    {
        Cookie(true);
        var cut = Render<App>();
        await cut.InvokeAsync(() => Nav.NavigateTo("About"));
        cut.WaitForAssertion(() => Assert.Contains("was ist baumfinder", cut.Markup), T);
        Assert.Empty(cut.FindAll("ul.list-group"));
        await cut.FindAll(".nav-link").Single(a => a.TextContent == "Credits").ClickAsync(new());
        // The credits open inside the layout's overlay in main, and the map is told to show the
        // credits view.
        cut.WaitForAssertion(() => { cut.Find("main > .fs-map .crd-ct"); Assert.True(Opened("bfcredits")); }, T);
        // Clicking the overlay's backdrop removes the overlay and closes the view through the map.
        await cut.Find("main > .fs-map > .map-drop").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("main > .fs-map")), T);
        js.VerifyInvoke("bfmap.OnMapDropClick");
    }

    [Fact]
    public async Task The_menu_opens_the_main_dialogs_and_the_credits_on_the_map_page()
    {
        Cookie(true);
        SignIn("cuser");
        var cut = Render<App>();
        // BFCts renders only for a signed-in user, so its presence shows the map page is ready.
        cut.WaitForAssertion(() => Assert.Single(cut.FindComponents<BFCts>()), T);
        await cut.FindAll(".nav-link").Single(a => a.TextContent == "Kontakte").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.True(Opened("bfcts")), T);
        await cut.FindAll(".nav-link").Single(a => a.TextContent == "Credits").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.True(Opened("bfcredits")), T);
        // Credits opened from the menu use no welcome variant.
        Assert.Empty(cut.FindAll(".crd-ct.wmd"));
    }

    [Fact]
    public void The_online_state_is_tracked_from_the_first_render()
    {
        // A complete document state lets the connection component initialise its browser listener
        // after the first render.
        js.Setup<string>("getState").SetResult("complete");
        var cut = Render<INetConn>();
        cut.WaitForAssertion(() => js.VerifyInvoke("bfapp.NetConn.Init"), T);
    }

    [Fact]
    public void Going_offline_shows_the_banner_and_tells_the_data_service()
    {
        Cookie(true);
        js.Setup<string>("getState").SetResult("complete");
        var cut = Render<App>();
        cut.WaitForAssertion(() => js.VerifyInvoke("bfapp.NetConn.Init"), T);
        var net = cut.FindComponent<INetConn>();
        // Stands in for the browser's offline event, run on the renderer's dispatcher.
        cut.InvokeAsync(() => net.Instance.OnConnectionStatusChanged(false));
        cut.WaitForAssertion(() => cut.Find(".map-offl"), T);
        // The banner and the shared INetInf state change together, in both directions.
        Assert.False(Services.GetRequiredService<INetInf>().IsOnline);
        cut.InvokeAsync(() => net.Instance.OnConnectionStatusChanged(true));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".map-offl")), T);
        Assert.True(Services.GetRequiredService<INetInf>().IsOnline);
    }
}
