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
}
