using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Client.Tests;

/// <summary>Contacts, notes, objects and calendar through the client's data service against the stand-in.</summary>
public class DataApiTests : StandInContext
{
    IBFDatService Dat() { SignIn("cuser"); return Services.GetRequiredService<IBFDatService>(); }

    [Fact]
    public async Task Contacts_filter_save_history_delete_restore()
    {
        var d = Dat();
        var prv = await d.GetAllCts(new[] { BFCType.Private });
        Assert.Contains(prv, p => p.Id == "P-1");
        Assert.All(prv, p => Assert.Equal(BFCType.Private, p.tp));

        var id = (await d.UpdateCts(new[] { new BFCont { Id = "N1", tp = BFCType.Private, Name = "Test" } })).Last().Id;
        Assert.StartsWith("P-", id);
        await d.UpdateCts(new[] { new BFCont { Id = id, tp = BFCType.Private, Name = "Test2" } });
        Assert.Equal("Test", Assert.Single(await d.GetCtsAud(id)).Name);

        Assert.NotNull(await d.DelCts(new[] { id }));
        Assert.DoesNotContain(await d.GetAllCts(), p => p.Id == id);
        Assert.Contains(await d.GetCtsAud(), p => p.Id == id);
        Assert.Equal(id, (await d.RestoreCts(id)).First().Id);

        Assert.Null(await d.DelCts(new[] { "P-1" }));
        Assert.Equal((int)DbErr.CalendarLink, d.GetLastErr().ErrN);
    }

    [Fact]
    public async Task Objects_notes_and_municipalities()
    {
        var d = Dat();
        Assert.NotNull(await d.GetObjTypes());
        var objs = await d.GetBFObj(new[] { "1" });
        Assert.Contains(objs, p => p.id == "O1");
        Assert.All(objs, p => Assert.Equal("1", p.kid));
        var o = (await d.UpdateBFObjs(new[] { new BFObj { id = "N1", kid = "1", str = "Weg" } })).First();
        Assert.StartsWith("O", o.id);
        Assert.Equal(new[] { o.id }, await d.DelBFObjs(new[] { o.id }));
        Assert.Contains(await d.GetObjAud(), p => p.id == o.id);

        Assert.All(await d.GetBFNotes("K-1"), p => Assert.Equal("K-1", p.jid));
        var n = (await d.UpdateNotes(new[] { new BFNote { Nid = "N1", jid = "K-1", txt = "x" } })).First();
        Assert.Equal(new[] { n.Nid }, await d.DelNotes(new[] { n.Nid }));
        Assert.Contains(await d.GetNotesAud("K-1"), p => p.Nid == n.Nid);

        Assert.Contains(await d.GetAtGmde("Bad"), g => g.gnm == "Baden" && g.plz == "2500");
    }

    [Fact]
    public async Task Calendar_scopes_save_history_and_archive()
    {
        var d = Dat();
        var cur = await d.GetBFCalData(BFTLScope.Current);
        var all = await d.GetBFCalData(BFTLScope.All);
        Assert.Contains(cur, p => p.Id == "E1");
        Assert.Contains(all, p => p.Id == "E6");
        Assert.DoesNotContain(cur, p => p.Id == "E6");
        Assert.Contains(await d.GetMAGroups(), g => g.id == "G1");

        var it = new BFTLnItem { Id = "N-1", group = "G0", stxt = "Test", start = DateTime.Today.AddDays(2) };
        var sv = (await d.UpdateCalItems(new[] { it })).First();
        sv.stxt = "Test2";
        await d.UpdateCalItems(new[] { sv });
        var v = Assert.Single(await d.GetCalAud(sv.Id));
        Assert.Equal("Test", v.stxt);
        Assert.True(DateTime.FromBinary(BitConverter.ToInt64(Convert.FromBase64String(v.minf![1]))) <= DateTime.Now);

        Assert.Equal(sv.Id, (await d.DelCalItems(new[] { sv })).FirstOrDefault());
        Assert.Contains(await d.GetCalAud(), p => p.Id == sv.Id);
    }
}
