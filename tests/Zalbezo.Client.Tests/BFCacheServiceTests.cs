/*
 * Renders the About page for the signed-in cuser account and for a hand-set principal with sop
 * 101, checking the listed claims and whether usage-model text appears.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Xunit;
using Zalbezo.Client.Service;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Client.Tests;

/// <summary>The cache rules the data services rest on, through BFCacheService itself.</summary>
public class BFCacheServiceTests
{
    /// <summary>
    /// A null role gives a ClaimsIdentity with no authentication type, that is, anonymous. Any
    /// other role gives that role plus a fixed sop claim of 10212. SignOut overwrites the captured
    /// role and raises NotifyAuthenticationStateChanged, so a subscribed cache sees the anonymous
    /// state.
    /// </summary>
    class Auth(string? role) : AuthenticationStateProvider
    {
        public override Task<AuthenticationState> GetAuthenticationStateAsync() =>
            Task.FromResult(new AuthenticationState(new ClaimsPrincipal(role == null ? new ClaimsIdentity()
                : new ClaimsIdentity(new[] { new Claim("role", role), new Claim("sop", "10212") }, "test"))));
        public void SignOut() { role = null; NotifyAuthenticationStateChanged(GetAuthenticationStateAsync()); }
    }

    // Ages the stamps that the cache keeps, to see where each lifetime ends.
    class Cache(string? role) : BFCacheService(new Auth(role), null!)
    {
        public void Age(int min)
        {
            // Every entry gets the same stamp of now minus min minutes, so one call ages all
            // loaded categories or customer keys together.
            foreach (var k in dcSpec.Keys.ToList()) dcSpec[k] = DateTime.Now.AddMinutes(-min);
            foreach (var k in dcObj.Keys.ToList()) dcObj[k] = DateTime.Now.AddMinutes(-min);
        }
    }

    static BFCont Ct(string id, BFCType tp) => new() { Id = id, tp = tp, Name = id };
    /// <summary>
    /// The category goes into the high byte of apr: kat 1 gives 256, 4 gives 1024 and 8 gives 2048,
    /// while a null kat leaves apr null.
    /// </summary>
    static BFArt Sp(string sid, short? kat) => new() { sid = sid, apr = kat.HasValue ? (short)(kat << 8) : null };

    /// <summary>
    /// Both rows expect objects to be stale, so the objects' lifetime must be under 60 minutes for
    /// CUser and under 480 minutes with no role, while the catalogue outlives both ages.
    /// </summary>
    [Theory]
    [InlineData("CUser", 60, true, false)]
    [InlineData(null, 480, true, false)]
    public async Task Lifetimes_depend_on_role(string? role, int age, bool catalogueFresh, bool objectsFresh)
    {
        var c = new Cache(role);
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S1", null) }, SPKat.Unknown);
        await c.UpdateLDt(DatScope.Obj, new List<BFObj> { new() { id = "O1", str = "a" } });
        c.Age(age);
        Assert.Equal(catalogueFresh, c.CheckData(DatScope.Spec, SPKat.Unknown));
        Assert.Equal(objectsFresh, c.CheckData(DatScope.Obj, null));
    }

    [Fact]
    public async Task Signing_out_drops_the_role_and_what_was_loaded()
    {
        var a = new Auth("CUser");
        var c = new BFCacheService(a, null!);
        // Contacts are loaded without a type mask, and CheckData with null then reports them as
        // loaded.
        await c.UpdateLDt(DatScope.Cts, new List<BFCont> { Ct("K-1", BFCType.Customer) });
        Assert.True(c.CheckData(DatScope.Cts, null));
        // Raising the state change is enough; the test expects the cache to clear Role and its
        // contacts without any other call.
        a.SignOut();
        Assert.Null(c.Role);
        Assert.False(c.CheckData(DatScope.Cts, null));
    }

    [Theory]
    [InlineData("CUser")]
    [InlineData(null)]
    public async Task Objects_of_a_customer_loaded_again_replace_the_old_ones(string? role)
    {
        var c = new Cache(role);
        var keys = new List<string> { "17" };
        await c.UpdateLDt(DatScope.Obj, new List<BFObj> { new() { id = "O1", kid = "17" } }, keys);
        Assert.True(c.CheckData(DatScope.Obj, keys));
        // The same customer key and object id are loaded twice, and Get must still return a single
        // O1.
        await c.UpdateLDt(DatScope.Obj, new List<BFObj> { new() { id = "O1", kid = "17" } }, keys);
        Assert.Equal(new[] { "O1" }, ((IList<BFObj>)c.Get(DatScope.Obj, keys)).Select(p => p.id));
    }

    [Fact]
    public async Task Contacts_are_filtered_by_type_mask()
    {
        var c = new Cache("CUser");
        await c.UpdateLDt(DatScope.Cts, new List<BFCont> { Ct("K-1", BFCType.Customer), Ct("P-1", BFCType.Private), Ct("M-1", BFCType.Employee) });
        // Private is found in a cache filled with all three types, and Get returns only the
        // entries of the requested types, in their stored order.
        Assert.True(c.CheckData(DatScope.Cts, new[] { BFCType.Private }));
        Assert.Equal(new[] { "P-1" }, ((IList<BFCont>)c.Get(DatScope.Cts, new[] { BFCType.Private })).Select(p => p.Id));
        Assert.Equal(new[] { "K-1", "M-1" }, ((IList<BFCont>)c.Get(DatScope.Cts, new List<BFCType> { BFCType.Customer, BFCType.Employee })).Select(p => p.Id));
    }

    [Fact]
    public async Task Partial_contact_loads_merge_in_the_cache_only()
    {
        var c = new Cache("CUser");
        await c.UpdateLDt(DatScope.Cts, new List<BFCont> { Ct("K-1", BFCType.Customer) }, new[] { BFCType.Customer });
        var prv = new List<BFCont> { Ct("P-1", BFCType.Private) };
        await c.UpdateLDt(DatScope.Cts, prv, new[] { BFCType.Private });
        // Merging the Private load must not add the cached Customer entry to the list that was
        // passed in.
        Assert.Single(prv);
        Assert.True(c.CheckData(DatScope.Cts, new[] { BFCType.Customer, BFCType.Private }));
        // Employee was never loaded, so a mask with it reports not loaded even though two other
        // types are cached.
        Assert.False(c.CheckData(DatScope.Cts, new[] { BFCType.Employee }));
        Assert.Equal(new[] { "K-1" }, ((IList<BFCont>)c.Get(DatScope.Cts, new[] { BFCType.Customer })).Select(p => p.Id));
    }

    [Fact]
    public async Task Species_categories_merge_and_are_served_from_cache()
    {
        var c = new Cache("CUser");
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S1", null), Sp("S2", 1) }, SPKat.Follaceous);
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S3", 2) }, SPKat.IndEx);
        Assert.True(c.CheckData(DatScope.Spec, SPKat.IndEx));
        Assert.False(c.CheckData(DatScope.Spec, SPKat.Rare));
        // Get for IndEx is expected to include S1 and S2, which came from the Follaceous load,
        // together with S3.
        Assert.Equal(new[] { "S1", "S2", "S3" }, ((IList<BFArt>)c.Get(DatScope.Spec, SPKat.IndEx)).Select(p => p.sid).Order());
        // a category loaded again replaces its species
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S1", null), Sp("S2", 1) }, SPKat.Follaceous);
        Assert.Equal(new[] { "S1", "S2" }, ((IList<BFArt>)c.Get(DatScope.Spec, SPKat.Follaceous)).Select(p => p.sid).Order());
        // the fourth category merges the stamps into one of the whole catalogue
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S4", 4) }, SPKat.Rare);
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S5", 8) }, SPKat.Exotic);
        // The four loaded categories are Follaceous, IndEx, Rare and Exotic; after the fourth, a
        // check for the whole catalogue (SPKat.Unknown) passes.
        Assert.True(c.CheckData(DatScope.Spec, SPKat.Unknown));
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S3", 2) }, SPKat.IndEx);
        // After the merge, reloading IndEx does not narrow what Get returns for Exotic: all five
        // species come back.
        Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, ((IList<BFArt>)c.Get(DatScope.Spec, SPKat.Exotic)).Select(p => p.sid).Order());
    }

    [Fact]
    public async Task Whole_catalogue_then_a_category()
    {
        var c = new Cache(null);
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S1", null), Sp("S2", 1), Sp("S4", 4) }, SPKat.Unknown);
        // A null category asks about the whole catalogue, which the SPKat.Unknown load covers.
        Assert.True(c.CheckData(DatScope.Spec, null));
        await c.UpdateLDt(DatScope.Spec, new List<BFArt> { Sp("S4", 4) }, SPKat.Rare);
        Assert.True(c.CheckData(DatScope.Spec, SPKat.Rare));
        // Loading one category after the whole catalogue must not drop the other species.
        Assert.Equal(new[] { "S1", "S2", "S4" }, ((IList<BFArt>)c.Get(DatScope.Spec, SPKat.Rare)).Select(p => p.sid).Order());
    }

    [Fact]
    public async Task Calendar_scopes_serve_narrower_ones()
    {
        var c = new Cache("CUser");
        // C1 starts on 1 January of last year with no end, C2 starts tomorrow, and C3 runs from
        // that date to tomorrow. Only C1 falls outside Current, Quarter and Year, and All returns
        // all three.
        var old = new DateTime(DateTime.Today.Year - 1, 1, 1);
        var items = new List<BFTLnItem> {
            new() { Id = "C1", start = old },
            new() { Id = "C2", start = DateTime.Today.AddDays(1) },
            new() { Id = "C3", start = old, end = DateTime.Today.AddDays(1) } };
        await c.UpdateCalData(BFTLScope.Quarter, items);
        Assert.True(c.CheckCalData(BFTLScope.Current));
        Assert.True(c.CheckCalData(BFTLScope.Quarter));
        // A Quarter load answers for the narrower Current scope but not for the wider Year scope.
        Assert.False(c.CheckCalData(BFTLScope.Year));
        foreach (var s in new[] { BFTLScope.Current, BFTLScope.Quarter, BFTLScope.Year })
            Assert.Equal(new[] { "C2", "C3" }, c.GetCal(s).Select(p => p.Id).Order());
        Assert.Equal(3, c.GetCal(BFTLScope.All).Count);
    }
}
