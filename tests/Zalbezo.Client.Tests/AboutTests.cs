using System.Security.Claims;
using Bunit;
using Xunit;
using Zalbezo.Client.Pages;

namespace Zalbezo.Client.Tests;

public class AboutTests : StandInContext
{
    [Fact]
    public void About_lists_the_claims_and_the_usage_model_of_a_signed_in_user()
    {
        SignIn("cuser");
        var cut = Render<About>();
        cut.WaitForAssertion(() => Assert.Contains("medium usage model (#2)", cut.Markup));
        Assert.Contains(cut.FindAll("li"), li => li.TextContent.Contains("role") && li.TextContent.Contains("CUser"));
    }

    [Fact]
    public void About_shows_no_usage_model_for_another_sop()
    {
        var auth = AddAuthorization();
        auth.SetAuthorized("x");
        auth.SetClaims(new Claim("role", "CUser"), new Claim("sop", "101"));
        var cut = Render<About>();
        // Waiting for the sop claim first keeps the absence check below from passing on markup
        // rendered before the claims arrived.
        cut.WaitForAssertion(() => Assert.Contains("sop", cut.Markup));
        Assert.DoesNotContain("usage model", cut.Markup);
    }
}
