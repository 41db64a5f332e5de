/*
 * Checks the frame's structure for anonymous and signed-in users and the alert banner's timing.
 * The constructor answers the media check and reports the landing cookie as present, so welcome
 * credits never cover the page. Banner tests call Show and ShowErr on the dispatcher and read the
 * text there, after any cancelled countdown has finished.
 */
using Bunit;
using Xunit;
using Zalbezo.Client.Components;
using Zalbezo.Client.Shared;

namespace Zalbezo.Client.Tests;

public class LayoutTests : StandInContext
{
    public LayoutTests()
    {
        JSInterop.Setup<bool>("window.hasMd", _ => true).SetResult(true);
        JSInterop.Setup<bool>("bfapp.bfCt.hasLandingPgCookie").SetResult(true);
    }

    [Fact]
    public void Index_renders_inside_MainLayout_for_an_anonymous_user()
    {
        // An anonymous user gets the map, the menu and an Anmelden header, but neither the
        // contacts dialog nor the add-photo dialog.
        var cut = Render<App>();
        cut.WaitForAssertion(() => cut.Find("#map"));
        Assert.Single(cut.FindComponents<MainLayout>());
        Assert.Single(cut.FindComponents<NavMenu>());
        Assert.Contains("Anmelden", cut.Find(".bf-header").TextContent);
        Assert.Empty(cut.FindComponents<BFCts>());
        Assert.Empty(cut.FindComponents<DlgAddImg>());
    }

    [Fact]
    public void Index_holds_the_contacts_and_add_photo_dialogs_for_a_signed_in_user()
    {
        SignIn("cuser");
        var cut = Render<App>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindComponents<BFCts>()));
        Assert.Single(cut.FindComponents<DlgAddImg>());
        Assert.Contains("Abmelden", cut.Find(".bf-header").TextContent);
    }

    [Fact]
    public async Task A_banner_shown_while_a_timed_banner_counts_down_stays()
    {
        var cut = Render<DlgAlert>();
        await cut.InvokeAsync(() => cut.Instance.Show(DlgAlert.MsgType.UnexpErr, 2400));
        // The second banner arrives while the first one's 2400 ms countdown is running; that
        // countdown must not hide it.
        await cut.InvokeAsync(() => cut.Instance.Show(DlgAlert.MsgType.tlmsg004, 2400));
        // the cancelled countdown ends on the dispatcher, before this check
        await cut.InvokeAsync(() => Assert.Contains("Bitte erst", cut.Find(".alert").TextContent));
    }

    [Fact]
    public async Task An_error_shown_over_a_timed_banner_stays_for_its_own_time()
    {
        var cut = Render<DlgAlert>();
        await cut.InvokeAsync(() => cut.Instance.Show(DlgAlert.MsgType.UnexpErr, 300));
        await cut.InvokeAsync(() => cut.Instance.ShowErr("Server nicht erreichbar", 4000));
        // 800 ms is past the first countdown's 300 ms, yet the error stays because ShowErr sets
        // its own 4000 ms.
        await Task.Delay(800); // the first countdown's 300 ms are over; its end is run on the dispatcher before this check
        await cut.InvokeAsync(() => Assert.Contains("Server nicht erreichbar", cut.Find(".alert").TextContent));
    }
}
