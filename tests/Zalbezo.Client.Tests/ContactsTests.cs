using System.Reflection;
using System.Security.Claims;
using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Client.Components;
using Zalbezo.Server;
using Zalbezo.Shared.BKat;
using static Zalbezo.Client.Components.BFCts;

namespace Zalbezo.Client.Tests;

/// <summary>The contacts area's dialogs.</summary>
public class ContactsTests : StandInContext
{
    /// <summary>
    /// Resolved anew on each use; tests that seed or read through it call SignIn before the first
    /// call.
    /// </summary>
    IBFDatService Dts => Services.GetRequiredService<IBFDatService>();
    /// <summary>
    /// Set only by the OnContactSel and OnCtCalOpen callbacks wired in Open; the calendar test
    /// reads both.
    /// </summary>
    BFCont? picked, calCt;

    /// <summary>
    /// This limit applies to every WaitForAssertion in the class, including those inside Loaded,
    /// Wait, F and Hd.
    /// </summary>
    public ContactsTests() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    // BFCts loads some lists in Task.Run tasks that end with no render: waits until the named one is there
    static void Loaded(IRenderedComponent<BFCts> c, string list) => c.WaitForAssertion(() =>
        Assert.NotNull(typeof(BFCts).GetProperty(list, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(c.Instance)));

    // BFCts calls StateHasChanged from its Task.Run tasks too; on the browser's one thread that is
    // harmless, but here such a call can make one from the dispatcher drop its render (the state is
    // right, the markup is not), so each check renders the component first
    static void Wait(IRenderedComponent<BFCts> c, Action check) => c.WaitForAssertion(() => { c.Render(); check(); });

    static IElement F(IRenderedComponent<BFCts> c, string sel)
    {
        // Find throws until the selector matches, so the wait retries it; the second Find returns
        // the element from the latest render.
        Wait(c, () => c.Find(sel));
        return c.Find(sel);
    }

    /// <summary>
    /// md picks the contacts or objects view, and rs and flt go through to Show unchanged; only the
    /// calendar test passes them, for pick mode and a type filter.
    /// </summary>
    async Task<IRenderedComponent<BFCts>> Open(string sub, CtDlgMd md, ResMd? rs = null, IList<BFCType>? flt = null)
    {
        SignIn(sub);
        var usr = new ClaimsPrincipal(new ClaimsIdentity(Server.Services.GetRequiredService<Accounts>().Find(sub).Claims(), "t"));
        var cut = Render<BFCts>(p => p.AddCascadingValue(usr).Add(x => x.OnContactSel, c => picked = c).Add(x => x.OnCtCalOpen, c => calCt = c));
        // Show runs on the renderer's dispatcher through InvokeAsync, as component methods called
        // from a test must.
        await cut.InvokeAsync(() => cut.Instance.Show(md, rs, flt));
        Wait(cut, () => Assert.NotEmpty(cut.FindAll(".dct .lst li")));
        Loaded(cut, "lstMA"); // the staff list goes through the cache service, whose dictionaries are not thread-safe
        return cut;
    }

    /// <summary>
    /// Each row's whitespace runs collapse to single spaces, so "Sara \n  Wolf" reads "Sara Wolf".
    /// Rows are joined with '|', so Contains searches all rows and EndsWith tests the last one.
    /// </summary>
    static string Rows(IRenderedComponent<BFCts> c) => string.Join("|", c.FindAll(".dct .lst li").Select(l => System.Text.RegularExpressions.Regex.Replace(l.TextContent, @"\s+", " ").Trim()));
    static IElement Hd(IRenderedComponent<BFCts> c, string t)
    {
        var sel = $".dct .header button[title={t}]";
        // The title sits unquoted in the selector, so it must be one word. A failed wait reports
        // the header and dialog texts in its message.
        Wait(c, () => { if (c.FindAll(sel).Count == 0) throw new Exception(t + " missing in " + System.Text.RegularExpressions.Regex.Replace(c.Find(".dct .header").TextContent + "##" + c.Find(".dct").TextContent, @"\s+", " ")); });
        return c.Find(sel);
    }
    /// <summary>
    /// Clicks the first row containing the text, without waiting; callers make sure the rows are
    /// rendered first.
    /// </summary>
    static Task Pick(IRenderedComponent<BFCts> c, string t) => c.FindAll(".dct .lst li").First(l => l.TextContent.Contains(t)).ClickAsync(new());
    /// <summary>
    /// Single throws unless the open confirmation dialog has exactly one button labelled Löschen.
    /// </summary>
    static Task Confirm(IRenderedComponent<BFCts> c) => c.FindAll(".dcdlg.show button").Single(b => b.TextContent == "Löschen").ClickAsync(new());

    [Theory]
    [InlineData("cuser")]
    public async Task Contacts_list_filters_by_type_and_search(string sub)
    {
        var cut = await Open(sub, CtDlgMd.ct);
        Assert.Contains("Lukas Berger", Rows(cut));

        // Ticking the second type checkbox is expected to hide Lukas Berger and keep Anna Huber,
        // with Franz Maier absent.
        await cut.FindAll("input.ct-flt")[1].ChangeAsync(true);
        Wait(cut, () => Assert.DoesNotContain("Lukas Berger", Rows(cut)));
        Assert.Contains("Anna Huber", Rows(cut));
        Assert.DoesNotContain("Franz Maier", Rows(cut));

        await Hd(cut, "Suche").ClickAsync(new());
        // The search box appears only after the Suche button, hence F's wait; every remaining row
        // must then contain Huber.
        await F(cut, ".header.lkm input[type=text]").InputAsync("hub");
        Assert.All(cut.FindAll(".dct .lst li"), l => Assert.Contains("Huber", l.TextContent));
    }

    [Theory]
    [InlineData("cadmin", true)]
    [InlineData("cuser", false)]
    public async Task Admin_only_staff_contact_is_listed_for_the_admin_only(string sub, bool listed)
    {
        SignIn(sub);
        // The employee is seeded with mak = 1 before the dialog opens; cadmin is expected to see
        // it and cuser not.
        await Dts.UpdateCts([new BFCont { Id = "N1", tp = BFCType.Employee, nsrt = "NA", Name = "Nuradmin", mak = 1 }]);
        var cut = await Open(sub, CtDlgMd.ct);
        Assert.Equal(listed, Rows(cut).Contains("Nuradmin"));
    }

    // Verlauf lists the archive; the picked entry is restored and the view returns to its list
    static async Task RestoreFromHistory(IRenderedComponent<BFCts> cut, string name, string title)
    {
        // Verlauf lists the archive, and Wiederherstellen must return the header title to the
        // given list view with the entry among its rows.
        await Hd(cut, "Verlauf").ClickAsync(new());
        Wait(cut, () => Assert.Contains(name, Rows(cut)));
        await Pick(cut, name);
        await Hd(cut, "Wiederherstellen").ClickAsync(new());
        Wait(cut, () => Assert.Equal(title, cut.Find(".header .title").TextContent));
        Assert.Contains(name, Rows(cut));
    }

    [Fact]
    public async Task Selected_contact_shows_details_tabs_and_calls_with_a_fallback_banner()
    {
        var cut = await Open("cuser", CtDlgMd.ct);
        await Pick(cut, "Gärtnerei Blum");
        Wait(cut, () => Assert.Contains("Gartengasse 3", cut.Find(".ct-det").TextContent));
        // The three tab labels are compared in order.
        Assert.Equal(["Details", "Notizen", "Objekte"], cut.FindAll(".dtl .nav-link").Select(a => a.TextContent));

        await cut.FindAll(".ct-det button").First(b => b.TextContent.Contains("Anrufen")).ClickAsync(new());
        // The click goes to the JS function with the scheme and number as separate arguments; the
        // next line calls the component's failure callback directly with the same pair.
        Assert.Equal(["tel:", "+43 1 5550101"], JSInterop.VerifyInvoke("bfapp.bfCt.onCtLinkClick").Arguments);
        await cut.InvokeAsync(() => cut.Instance.OnQBtnLinkFailed("tel:", "+43 1 5550101"));
        Assert.Contains("Fehler bei Ausführung von Anruf!", F(cut, ".dlg-al").TextContent);
        // This error banner carries a close button, unlike the timed banner checked below.
        Assert.NotEmpty(cut.FindAll(".dlg-al .btn-close"));

        // the next timed banner hides itself again (autoHide was left false)
        await Hd(cut, "Bearbeiten").ClickAsync(new());
        // Clicking Bearbeiten puts the dialog into a modal state, so another header action is
        // refused with a banner.
        Assert.True(await cut.InvokeAsync(() => cut.Instance.GetIsModal()));
        Assert.Contains("Bitte erst aktuelle Aktion abschließen!", F(cut, ".dlg-al").TextContent);
        Assert.Empty(cut.FindAll(".dlg-al .btn-close"));
    }

    [Theory]
    [InlineData("cuser")]
    public async Task New_contact_with_a_person_and_town_lookup_is_refused_without_name_then_saved(string sub)
    {
        var cut = await Open(sub, CtDlgMd.ct);
        var nm = "Neu" + sub;
        await Hd(cut, "Neu").ClickAsync(new());
        await F(cut, ".ct-ed input[placeholder=Vorname]").ChangeAsync("Tina");
        await Hd(cut, "Sichern").ClickAsync(new());
        // Only the first name is set, so the save stops at the Required message and nothing is
        // listed.
        Assert.Equal("The Name field is required.", F(cut, ".validation-message").TextContent);

        await F(cut, ".ct-ed input[placeholder=Name]").ChangeAsync(nm);
        await F(cut, "#edPlz input").InputAsync("25");
        await F(cut, "#edPlz .dropdown-item").ClickAsync(new());
        // Typing 25 offers postal codes; the first one fills the town with Baden, and the stored
        // Plz is expected as 2500.
        Assert.Equal("Baden", F(cut, "#edOrt input").GetAttribute("value"));
        await cut.FindAll(".form-collapse a").First(a => a.TextContent.Contains("neu")).ClickAsync(new());
        await F(cut, "#asp1 select").ChangeAsync("P-1");
        await Hd(cut, "Sichern").ClickAsync(new());

        Wait(cut, () => Assert.Contains("Tina " + nm, Rows(cut)));
        // The saved contact is read back through the service, filtered to Private, and found by
        // its unique name.
        var sv = (await Dts.GetAllCts([BFCType.Private])).Single(c => c.Name == nm);
        Assert.Equal(("2500", "Baden", "P-1"), (sv.Plz, sv.Ort, sv.asp!.Single().Id));
    }

    [Fact]
    public async Task New_contact_persons_keep_distinct_numbers_after_a_removal()
    {
        var cut = await Open("cuser", CtDlgMd.ct);
        await Hd(cut, "Neu").ClickAsync(new());
        Task Add() => cut.FindAll(".form-collapse a").First(a => a.TextContent.Contains("neu")).ClickAsync(new());
        await Add();
        await Add();
        // Person 1 is removed through its only dropdown item. The next add is labelled Person 3,
        // not Person 1 or 2 again, so numbers are not reused.
        await cut.FindAll(".form-collapse").First(f => f.TextContent.Contains("Person 1")).QuerySelectorAll("a.dropdown-item").Single().ClickAsync(new());
        await Add();
        Assert.Equal(["Person 2", "Person 3"], cut.FindAll("#aspLst .form-collapse a[data-bs-toggle=collapse]").Select(a => a.TextContent));
    }

    [Fact]
    public async Task Postal_code_lookup_after_a_town_lookup_asks_again()
    {
        var cut = await Open("cuser", CtDlgMd.ct);
        await Hd(cut, "Neu").ClickAsync(new());
        await F(cut, "#edPlz input").InputAsync("25");
        // Each lookup waits for its own dropdown. The third step checks that, after a town lookup,
        // typing into the postal code shows matches again; with 250 the only match is "2500
        // Baden".
        Wait(cut, () => Assert.Contains("Baden", cut.Find("#edPlz .dropdown-item").TextContent));
        await F(cut, "#edOrt input").InputAsync("Wi");
        Wait(cut, () => Assert.Contains("Wien", cut.Find("#edOrt .dropdown-item").TextContent));
        await F(cut, "#edPlz input").InputAsync("250");
        Wait(cut, () => Assert.Equal("2500 Baden", cut.Find("#edPlz .dropdown-item").TextContent));
    }

    [Fact]
    public async Task Editing_staff_needs_a_short_name_then_saves_in_place()
    {
        var cut = await Open("cadmin", CtDlgMd.ct);
        await Pick(cut, "Sara Wolf");
        await Hd(cut, "Bearbeiten").ClickAsync(new());
        await F(cut, ".ct-ed input[placeholder=Kürzel]").ChangeAsync("S");
        await Hd(cut, "Sichern").ClickAsync(new());
        // A one-letter short name is rejected with Fehlt!, and SW is accepted.
        Assert.Equal("Fehlt!", F(cut, ".validation-message").TextContent);

        await F(cut, ".ct-ed input[placeholder=Kürzel]").ChangeAsync("SW");
        await F(cut, ".ct-ed input[placeholder='Straße Nr.']").ChangeAsync("Hofgasse 2");
        await Hd(cut, "Sichern").ClickAsync(new());
        Wait(cut, () => Assert.Contains("Hofgasse 2", cut.Find(".ct-det").TextContent));
        // After saving, Sara Wolf is expected as the last row of the list.
        Assert.EndsWith("Sara Wolf", Rows(cut));
    }

    [Fact]
    public async Task Archived_contact_is_restored_from_the_history()
    {
        SignIn("cuser");
        // The delete uses the id from UpdateCts's result rather than the requested N1.
        var c = (await Dts.UpdateCts([new BFCont { Id = "N1", tp = BFCType.Private, Name = "Archivfall" }]))[0];
        await Dts.DelCts([c.Id]);
        var cut = await Open("cuser", CtDlgMd.ct);
        Assert.DoesNotContain("Archivfall", Rows(cut));

        await RestoreFromHistory(cut, "Archivfall", "Kontakte");
    }

    [Fact]
    public async Task Restoring_a_version_while_editing_shows_the_restored_contact()
    {
        var cut = await Open("cuser", CtDlgMd.ct);
        await Pick(cut, "Anna Huber");
        Wait(cut, () => Assert.Contains("Lindenweg 7", cut.Find(".ct-det").TextContent));
        await Hd(cut, "Bearbeiten").ClickAsync(new());
        await Hd(cut, "Verlauf").ClickAsync(new());
        // F returns the first history entry. Restoring it is expected to bring back the address
        // Hauptplatz 1 in place of Lindenweg 7 and to leave edit mode for the Kontakte view.
        await F(cut, ".hst-lst li").ClickAsync(new());
        await Hd(cut, "Wiederherstellen").ClickAsync(new());
        Wait(cut, () => Assert.Equal("Kontakte", cut.Find(".header .title").TextContent));
        Assert.Contains("Hauptplatz 1", cut.Find(".ct-det").TextContent);
    }

    [Fact]
    public async Task Object_is_created_edited_deleted_and_restored()
    {
        var cut = await Open("cuser", CtDlgMd.obj);
        await Hd(cut, "Neu").ClickAsync(new());
        await F(cut, ".obj-ed input[placeholder=Straße]").ChangeAsync("Prüfweg");
        // The select's value 3 is the only object type chosen; the street is the only other field
        // set.
        await F(cut, ".obj-ed select").ChangeAsync("3");
        await Hd(cut, "Sichern").ClickAsync(new());
        Wait(cut, () => Assert.Contains("active", cut.FindAll(".dct .lst li").Single(l => l.TextContent.Contains("Prüfweg")).ClassName)); // selected 250 ms after the save

        await Pick(cut, "Prüfweg");
        await Hd(cut, "Bearbeiten").ClickAsync(new());
        // The checkbox in the Name label has to be ticked before the object name input is filled.
        await cut.FindAll(".obj-ed label").First(l => l.TextContent.Contains("Name")).QuerySelector("input")!.ChangeAsync(true);
        await F(cut, ".obj-ed input[placeholder=Objektname]").ChangeAsync("Prüfpark");
        await Hd(cut, "Sichern").ClickAsync(new());
        Wait(cut, () => Assert.Contains("Prüfpark", cut.Find(".obj-det").TextContent));
        Assert.Contains("Park", F(cut, ".obj-det").TextContent);

        await Hd(cut, "Bearbeiten").ClickAsync(new());
        // Deleting goes through the edit view's Löschen button and then the confirmation dialog.
        await Hd(cut, "Löschen").ClickAsync(new());
        await Confirm(cut);
        Wait(cut, () => Assert.DoesNotContain("Prüfpark", Rows(cut)));

        await RestoreFromHistory(cut, "Prüfpark", "Objekte");
    }

    [Fact]
    public async Task New_object_without_a_street_is_not_saved()
    {
        var cut = await Open("cuser", CtDlgMd.obj);
        // The count taken before the save must not change, and the title shows the new-object
        // editor is still open.
        var n = (await Dts.GetBFObj(null))!.Count;
        await Hd(cut, "Neu").ClickAsync(new());
        await Hd(cut, "Sichern").ClickAsync(new());
        Wait(cut, () => Assert.Equal("Objekte - neu", cut.Find(".header .title").TextContent));
        Assert.Equal(n, (await Dts.GetBFObj(null))!.Count);
    }

    [Fact]
    public async Task Object_details_open_on_a_sub_page_after_a_contact_multi_selection()
    {
        var cut = await Open("cuser", CtDlgMd.ct);
        await Pick(cut, "Anna Huber");
        // A shift-click on the second row makes a multi-selection, from which the Objekte dropdown
        // item opens the object view with an active row.
        await cut.FindAll(".dct .lst li").First(l => l.TextContent.Contains("Franz Maier")).ClickAsync(new() { ShiftKey = true });
        Loaded(cut, "lstObj"); // the first pick's objects, loaded in the background, must not replace the object view's
        await cut.FindAll(".dropdown-item").First(a => a.TextContent == "Objekte").ClickAsync(new());
        F(cut, ".dct.obj .lst li.active");
        // The active row's .dtl-tg opens the details as a sub page (.dct.sbpg).
        await F(cut, ".dct.obj .lst li.active .dtl-tg").ClickAsync(new());
        Wait(cut, () => cut.Find(".dct.sbpg"));
    }

    [Fact]
    public async Task Notes_of_an_object_are_added_edited_deleted_and_restored()
    {
        SignIn("cuser");
        // No row is picked afterwards, so the details are expected to show this seeded object
        // right after opening.
        await Dts.UpdateBFObjs([new BFObj { id = "N1", onm = "AAA Notizobjekt", str = "Weg 1", itp = 1 }]);
        var cut = await Open("cuser", CtDlgMd.obj);
        Wait(cut, () => Assert.Contains("AAA Notizobjekt", cut.Find(".obj-det").TextContent));
        await cut.FindAll(".dtl .nav-link").Single(a => a.TextContent == "Notizen").ClickAsync(new());
        // Single throws unless exactly one note row contains the text.
        IElement Note(string t) => cut.FindAll(".nts-sub li").Single(l => l.TextContent.Contains(t));

        await Hd(cut, "Neu").ClickAsync(new());
        await F(cut, ".nts-sub textarea").ChangeAsync("Erste Notiz");
        await Hd(cut, "Sichern").ClickAsync(new());
        Wait(cut, () => Note("Erste Notiz"));
        await Note("Erste Notiz").ClickAsync(new());
        await Hd(cut, "Bearbeiten").ClickAsync(new());
        await F(cut, ".nts-sub textarea").ChangeAsync("Erste Notiz geändert");
        await Hd(cut, "Sichern").ClickAsync(new());
        Wait(cut, () => Note("geändert"));

        await Note("geändert").ClickAsync(new());
        await Hd(cut, "Löschen").ClickAsync(new());
        await Confirm(cut);
        // After deleting the only note, the notes list must be empty before history is opened.
        Wait(cut, () => Assert.Empty(cut.FindAll(".nts-sub li")));

        await Hd(cut, "Verlauf").ClickAsync(new());
        Wait(cut, () => Note("geändert"));
        await Note("geändert").ClickAsync(new());
        // Restoring the deleted note returns the title to Objekte and brings back its changed
        // text.
        await Hd(cut, "Wiederherstellen").ClickAsync(new());
        Wait(cut, () => Assert.Equal("Objekte", cut.Find(".header .title").TextContent));
        Assert.Contains("Erste Notiz geändert", Note("geändert").TextContent);
    }

    [Fact]
    public async Task Contact_history_opens_on_the_notes_tab_while_editing()
    {
        var cut = await Open("cuser", CtDlgMd.ct);
        await Pick(cut, "Anna Huber");
        await Hd(cut, "Bearbeiten").ClickAsync(new());
        await cut.FindAll(".dtl .nav-link").Single(a => a.TextContent == "Notizen").ClickAsync(new());
        await Hd(cut, "Verlauf").ClickAsync(new());
        // Opening history from the notes tab during an edit titles the view Archiv - bearbeiten.
        Wait(cut, () => Assert.Equal("Archiv - bearbeiten", cut.Find(".header .title").TextContent));
    }

    [Fact]
    public async Task Reopening_without_a_mode_shows_the_stored_contacts_view()
    {
        var cut = await Open("cuser", CtDlgMd.ct);
        // No mode and no pick mode are given, so the dialog reopens in its stored view.
        await cut.InvokeAsync(() => cut.Instance.Show(null, null));
        // Only the last call counts, since opening the dialog already called ToggleContentView.
        Assert.Equal("bfcts", JSInterop.Invocations["bfmap.ToggleContentView"].Last().Arguments[0]);
    }

    [Fact]
    public async Task Calendar_picks_a_contact_in_pick_mode_and_opens_for_the_selected_one()
    {
        // In pick mode with a Private and Customer filter, Lukas Berger stays hidden until the
        // fourth type checkbox is ticked.
        var cut = await Open("cuser", CtDlgMd.ct, ResMd.cts, new BFCType[2] { BFCType.Private, BFCType.Customer });
        Assert.DoesNotContain("Lukas Berger", Rows(cut));
        await cut.FindAll("input.ct-flt")[3].ChangeAsync(true);
        Wait(cut, () => Assert.Contains("Lukas Berger", Rows(cut)));

        await Pick(cut, "Franz Maier");
        // Kalender reports the selected contact, Franz Maier with id P-1, through OnCtCalOpen
        // before anything is picked.
        await Hd(cut, "Kalender").ClickAsync(new());
        Assert.Equal("P-1", calCt?.Id);
        await Hd(cut, "Auswählen").ClickAsync(new());
        Wait(cut, () => Assert.Equal("P-1", picked?.Id));
        // Auswählen reports the contact through OnContactSel and calls the map's drop-click
        // function.
        JSInterop.VerifyInvoke("bfmap.OnMapDropClick");
    }
}
