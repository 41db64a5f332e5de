using System.Globalization;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Claims;
using System.Text.Json;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Client.Components;
using Zalbezo.Client.Data;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Client.Tests;

/// <summary>The calendar timeline (BFTimeLine) and the statistics plot (BFPlot) against the stand-in.</summary>
public class TimelineTests : StandInContext
{
    /// <summary>
    /// Today at 10:00 local time; GetCurDt returns it as UTC, and a new item's date card later
    /// shows 10:00.
    /// </summary>
    static readonly DateTime Now = DateTime.Today.AddHours(10);

    async Task<IRenderedComponent<BFTimeLine>> Open(BFCont? ct = null)
    {
        SignIn("cuser");
        // The icon list and the current date come from JS, so both are stubbed before the first
        // render.
        JSInterop.Setup<List<short>>("bfcal.GetBFCIcons").SetResult([1, 2]);
        JSInterop.Setup<DateTime?>("bfcal.GetCurDt").SetResult(Now.ToUniversalTime());
        // The identity names "name" and "role" as its name and role claim types, so its Name is
        // Carl User, the name the history view later shows.
        var usr = new ClaimsPrincipal(new ClaimsIdentity([new Claim("name", "Carl User"), new Claim("role", "CUser")], "t", "name", "role"));
        var cut = Render<BFTimeLine>(p => p.AddCascadingValue(usr));
        // Show is awaited, so the first CreateTimeLn call exists once Open returns.
        await cut.InvokeAsync(() => cut.Instance.Show(ct));
        return cut;
    }

    /// <summary>
    /// Serialises one argument of the latest call of fn, so tests can search for text such as
    /// "id":"E3".
    /// </summary>
    string Js(string fn, int arg = 0) => JsonSerializer.Serialize(JSInterop.Invocations[fn].Last().Arguments[arg]);

    /// <summary>
    /// Reads all calendar items with cuser's token and picks the one with this id, or null when
    /// none has it.
    /// </summary>
    async Task<BFTLnItem?> Stored(string id) =>
        (await Services.GetRequiredService<IHttpClientFactory>().CreateClient("Zalbezo.ServerAPI")
            .GetFromJsonAsync<List<BFTLnItem>>("api/data/GetCalData3"))!.FirstOrDefault(p => p.Id == id);

    /// <summary>
    /// Polls until some element matching sel contains text, then clicks the first such; Contains
    /// also matches longer labels.
    /// </summary>
    static async Task Click(IRenderedComponent<BFTimeLine> cut, string sel, string text)
    {
        cut.WaitForAssertion(() => cut.FindAll(sel).First(e => e.TextContent.Contains(text)));
        await cut.FindAll(sel).First(e => e.TextContent.Contains(text)).ClickAsync(new());
    }

    static async Task Date(IRenderedComponent<BFTimeLine> cut, string sel, string v)
    {
        // a date typed in the browser fires input and change back to back, with nothing run between them
        Task input = Task.CompletedTask;
        // Both events are started inside one dispatcher call so nothing runs between them; the
        // input task is awaited after the change.
        await cut.InvokeAsync(() =>
        {
            input = cut.Find(sel + " input[type=date]").InputAsync(v);
            return cut.Find(sel + " input[type=date]").ChangeAsync(v);
        });
        await input;
    }

    /// <summary>
    /// Counts the calls of fn made so far.
    /// </summary>
    int Calls(string fn) => JSInterop.Invocations[fn].Count;

    /// <summary>
    /// Takes the first button under sel whose icon element carries the given class.
    /// </summary>
    static AngleSharp.Dom.IElement Btn<T>(IRenderedComponent<T> cut, string sel, string icon) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll(sel + " button").First(b => b.QuerySelector("." + icon) != null);

    [Fact]
    public async Task Opening_draws_the_groups_and_items_of_the_scope_and_the_view_controls_reach_the_timeline()
    {
        var cut = await Open();
        // The groups come as the second CreateTimeLn argument, the items as the first.
        Assert.Contains("\"id\":\"G0\"", Js("bfapp.CreateTimeLn", 1));
        Assert.Contains("\"nam\":\"Baumkontrolle\"", Js("bfapp.CreateTimeLn", 1));
        Assert.Contains("\"id\":\"E3\"", Js("bfapp.CreateTimeLn"));
        // E6 is left out until the chk_tln-all option is checked, which redraws the timeline with
        // it.
        Assert.DoesNotContain("\"id\":\"E6\"", Js("bfapp.CreateTimeLn"));

        await cut.Find("#chk_tln-all").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("\"id\":\"E6\"", Js("bfapp.CreateTimeLn")));
        await Click(cut, "#tlzoom a", "Jahr");
        // The Jahr zoom reaches ZoomTo as level 4.
        Assert.Equal(4, Convert.ToInt32(JSInterop.Invocations["bfcal.ZoomTo"].Last().Arguments[0]));
        // The header button opens the search field; the typed text reaches FilterItems as it is.
        await cut.Find(".tln-wrp .header .form-group button").ClickAsync(new());
        await cut.Find(".tln-wrp .header input.form-control").InputAsync("pflanz");
        Assert.Equal("pflanz", JSInterop.Invocations["bfcal.FilterItems"].Last().Arguments[0]?.ToString());
        await Btn(cut, ".tln-head", "bi-file-ruled").ClickAsync(new());
        // The ruled-file button hides or shows the groups with one JS call.
        Assert.Single(JSInterop.Invocations["bfcal.HideShowGroups"]);
        await cut.Find("input[name=ipopc]").ChangeAsync("3");
        // Opacity choice 3 reaches ChangeItemOpc as 0.2, compared to three decimals.
        Assert.Equal(0.2f, (float)JSInterop.Invocations["bfcal.ChangeItemOpc"].Last().Arguments[0]!, 3);
        await Click(cut, ".dropdown-sub a", ".svg");
        // The .svg export passes 0 to CreateTimelineSvg.
        Assert.Equal(0, JSInterop.Invocations["bfcal.CreateTimelineSvg"].Last().Arguments[0]);
    }

    [Fact]
    public async Task A_new_appointment_is_filled_in_step_by_step_refuses_a_bad_date_and_is_stored()
    {
        var cut = await Open();
        await Click(cut, ".dropdown-sub a", "Termin");
        // A start in 1980 is refused in the validation summary.
        await Date(cut, "#ipg_start", "1980-05-05");
        cut.WaitForAssertion(() => Assert.Contains("Eingabe", cut.Find(".val-sum").TextContent));
        await Date(cut, "#ipg_start", "2027-03-10");
        await cut.Find("#ipg_start input[type=time]").InputAsync("09:15");
        // End on the same day as the 09:15 start still fails until the end time 11:00 is entered.
        await Date(cut, "#ipg_end", "2027-03-10");
        cut.WaitForAssertion(() => Assert.Contains("Eingabe", cut.Find(".val-sum").TextContent));
        await cut.Find("#ipg_end input[type=time]").InputAsync("11:00");
        // With start and end valid, no validation message is left.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".val-sum .validation-message")));
        await Click(cut, "#ipg_end a", "Dauer (h)");
        await Click(cut, "#ip_tp a", "Spanne");
        // The form is filled step by step, each quick button moving on to the next card.
        await cut.Find(".ed-qbtn button").ClickAsync(new());
        await cut.FindAll(".ed-prio a")[0].ClickAsync(new());
        await cut.Find("#ed_tt input").ChangeAsync("Kronenpflege");
        await cut.Find("#ip_ico button.bfi-2").ClickAsync(new());
        await cut.FindAll(".pop-right .card button")[1].ClickAsync(new());
        // Picks the group whose label contains KON.
        await Click(cut, ".grp-col .form-control a", "KON");
        await cut.FindAll(".pop-right .card button")[0].ClickAsync(new());
        await cut.InvokeAsync(() => cut.Instance.UpdateItemCt("K-2")); // what a pick in the contact list calls
        await cut.Find(".ed-qbtn button").ClickAsync(new());
        await cut.Find(".ed-qbtn button").ClickAsync(new());

        // The stored item's id is the third OnEditCancel argument and begins with E.
        cut.WaitForAssertion(() => Assert.StartsWith("E", JSInterop.Invocations["bfcal.OnEditCancel"].Last().Arguments[2]?.ToString()));
        var it = await Stored(JSInterop.Invocations["bfcal.OnEditCancel"].Last().Arguments[2]!.ToString()!);
        // pri is 3|8 = 11 and ctp is (2<<4)|1 = 33, both compared as ints next to group, contact
        // and the local start and end.
        Assert.Equal(("Kronenpflege", 3 | 8, (2 << 4) | 1, "G1", "K-2", new DateTime(2027, 3, 10, 9, 15, 0), new DateTime(2027, 3, 10, 11, 0, 0)),
            (it!.stxt, (int)it.pri, (int)it.ctp, it.group, it.ctid, it.start!.Value, it.end!.Value));
    }

    [Fact]
    public async Task An_appointment_is_edited_moved_and_saved_then_deleted_after_confirmation()
    {
        var cut = await Open();
        // A throwaway item is written through the data service; its Id is taken from the answer,
        // not from N-1.
        var tmp = (await Services.GetRequiredService<IBFDatService>().UpdateCalItems([new BFTLnItem { Id = "N-1", stxt = "Wegwerfen", start = Now.AddDays(1), group = "G0" }]))[0].Id;
        await cut.Find("#chk_tln-quart").ClickAsync(new());
        await cut.InvokeAsync(() => cut.Instance.OnItemSelChanged(["E2"]));
        await Btn(cut, ".tln-wrp .header", "bi-pencil-fill").ClickAsync(new());
        await cut.Find("#card-tx button").ClickAsync(new());
        await cut.Find("#ed_tt input").ChangeAsync("Beratung verschoben");
        var to = Now.AddDays(9);
        // Moves E2 to group M1 with a UTC start and no end, as the timeline JS reports a drag.
        await cut.InvokeAsync(() => cut.Instance.OnItemMoved("E2", "M1", to.ToUniversalTime(), null));
        await cut.Find(".tln-wrp .header .btn-ok").ClickAsync(new());
        // An OnEditCancel call marks that the save has finished.
        cut.WaitForAssertion(() => Assert.Equal(1, Calls("bfcal.OnEditCancel")));
        var e2 = await Stored("E2");
        // The stored start, turned back to local time, equals the moved time.
        Assert.Equal(("Beratung verschoben", to), (e2!.stxt, e2.start!.Value.ToLocalTime()));

        await cut.InvokeAsync(() => cut.Instance.OnItemSelChanged([tmp]));
        await Btn(cut, ".tln-wrp .header", "bi-pencil-fill").ClickAsync(new());
        await cut.Find(".tln-wrp .header .btn-del").ClickAsync(new());
        // Delete asks first in an alert inside the form.
        Assert.Contains("wirklich löschen", cut.Find("form .alert").TextContent);
        await cut.Find("form .alert .btn-danger").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(2, Calls("bfcal.OnEditCancel")));
        // After the confirmation the throwaway item is gone from the server.
        Assert.Null(await Stored(tmp));
    }

    [Fact]
    public async Task An_older_version_and_a_deleted_appointment_are_restored()
    {
        var cut = await Open();
        await cut.InvokeAsync(() => cut.Instance.OnItemSelChanged(["E1"]));
        await Btn(cut, ".tln-wrp .header", "bi-pencil-fill").ClickAsync(new());
        await cut.Find("#card-inf button").ClickAsync(new());
        cut.WaitForAssertion(() => { cut.Render(); cut.Find("#ip_inf button:not(.disabled)"); }); // history loads in the background
        await cut.Find("#ip_inf button:not(.disabled)").ClickAsync(new());
        // The older version is labelled with the user who saved it.
        Assert.Contains("Carl User", cut.Find(".pgdetails .dti").TextContent);
        await cut.Find(".pgdetails .btn-ok").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(1, Calls("bfcal.OnEditCancel")));
        // Restoring the older version stores its text Baumkontrolle again.
        Assert.Equal("Baumkontrolle", (await Stored("E1"))!.stxt);
        // the history page closes 400 ms later, off the render thread
        cut.WaitForAssertion(() => { cut.Render(); Assert.Contains("Kalender - Optionen", cut.Markup); });

        await Click(cut, ".dropdown-sub a", "Archiv");
        // The archive lists E7 once the timeline has been redrawn.
        cut.WaitForAssertion(() => Assert.Contains("\"id\":\"E7\"", Js("bfapp.CreateTimeLn")));
        await cut.InvokeAsync(() => cut.Instance.OnItemSelChanged(["E7"]));
        var n = Calls("bfapp.CreateTimeLn");
        await cut.Find(".tln-wrp .pgmain .header .btn-ok").ClickAsync(new());
        // Confirming E7 redraws the timeline exactly once more.
        cut.WaitForAssertion(() => Assert.Equal(n + 1, Calls("bfapp.CreateTimeLn")));
        // The restored item is stored with its text again.
        Assert.Equal("Abgesagter Termin", (await Stored("E7"))!.stxt);
    }

    [Fact]
    public async Task From_a_contact_the_calendar_is_filtered_and_a_new_item_takes_the_contact_or_the_one_asked_for()
    {
        // Holds the int OnSelectContact is raised with.
        int asked = 0;
        var cut = await Open(new BFCont { Id = "K-2", Name = "Huber" });
        // Re-renders with the callback set, keeping the rest of the parameters.
        cut.Render(p => p.Add(x => x.OnSelectContact, (int t) => asked = t));
        Assert.Contains("\"id\":\"E3\"", Js("bfapp.CreateTimeLn"));
        // Scoped to K-2, the timeline has E3 but not E1.
        Assert.DoesNotContain("\"id\":\"E1\"", Js("bfapp.CreateTimeLn"));

        await Click(cut, ".dropdown-sub a", "Termin");
        // A new appointment takes the scoped contact.
        Assert.Contains("Huber", cut.Find("#card-ct").TextContent);
        await cut.Find("#card-ct button").ClickAsync(new());
        await Btn(cut, "#ipg_ct", "bi-box-arrow-up-right").ClickAsync(new());
        // The open-contact button asks for a contact with 1.
        Assert.Equal(1, asked);
        await cut.InvokeAsync(() => cut.Instance.Show());
        // Show without a contact, then a picked contact K-1, which takes the place of the scoped
        // one.
        await cut.InvokeAsync(() => cut.Instance.UpdateItemCt("K-1"));
        // The wrapper carries the psm class.
        Assert.Contains("psm", cut.Find(".tln-wrp").ClassName);
        await cut.Find("#card-tx button").ClickAsync(new());
        await cut.Find("#ed_tt input").ChangeAsync("Rückruf");
        await cut.Find(".tln-wrp .header .btn-ok").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(1, Calls("bfcal.OnEditCancel")));
        // The stored item keeps K-1, not the scoped K-2.
        Assert.Equal("K-1", (await Stored(JSInterop.Invocations["bfcal.OnEditCancel"].Last().Arguments[2]!.ToString()!))!.ctid);
    }

    [Fact]
    public async Task A_new_item_dragged_in_the_timeline_takes_the_new_time()
    {
        var cut = await Open();
        await Click(cut, ".dropdown-sub a", "Termin");
        // The new item's id is read from the JSON of AddNewItem's first argument.
        var id = JsonDocument.Parse(Js("bfcal.AddNewItem")).RootElement.GetProperty("id").GetString()!;
        await cut.InvokeAsync(() => cut.Instance.OnItemMoved(id, "G0", Now.AddDays(2).ToUniversalTime(), null));
        // The form's start date follows the drag, two days ahead.
        Assert.Contains(Now.AddDays(2).ToString("yyyy-MM-dd"), cut.Find("#ipg_start input[type=date]").GetAttribute("value"));
    }

    [Fact]
    public async Task A_start_time_after_the_end_is_refused_and_not_kept()
    {
        var cut = await Open();
        // A date one day ahead, in the form the date input takes.
        var d = Now.AddDays(1).ToString("yyyy-MM-dd");
        await Click(cut, ".dropdown-sub a", "Termin");
        await Date(cut, "#ipg_end", d);
        await cut.Find("#ipg_end input[type=time]").InputAsync("11:00");
        await Date(cut, "#ipg_start", d);
        await cut.Find("#ipg_start input[type=time]").InputAsync("12:00");
        // A start of 12:00 after the 11:00 end is refused.
        cut.WaitForAssertion(() => Assert.Contains("Eingabe", cut.Find(".val-sum").TextContent));
        await cut.Find("#card-tx button").ClickAsync(new());
        // Leaving the date card shows the start kept at 10:00, Now's time.
        cut.WaitForAssertion(() => Assert.Contains("10:00", cut.Find("#card-dt").TextContent));
        Assert.DoesNotContain("12:00", cut.Find("#card-dt").TextContent);
    }

    [Fact]
    public async Task A_new_item_whose_end_is_before_its_start_is_not_saved()
    {
        var cut = await Open();
        await Click(cut, ".dropdown-sub a", "Termin");
        await Date(cut, "#ipg_start", "2027-03-10");
        // An end two days before the start is refused.
        await Date(cut, "#ipg_end", "2027-03-08");
        cut.WaitForAssertion(() => Assert.Contains("Eingabe", cut.Find(".val-sum").TextContent));
        await cut.Find("#card-tx button").ClickAsync(new());
        Assert.Empty(cut.FindAll("#card-dt .tln-card-txt div")[1].TextContent); // the date card shows no end
        await cut.Find("#ed_tt input").ChangeAsync("Falsches Ende");
        await cut.Find(".tln-wrp .header .btn-ok").ClickAsync(new()); // returns once the save would have been done
        // No OnEditCancel call means nothing was saved.
        Assert.Equal(0, Calls("bfcal.OnEditCancel"));
        Assert.DoesNotContain(await Services.GetRequiredService<IHttpClientFactory>().CreateClient("Zalbezo.ServerAPI")
            .GetFromJsonAsync<List<BFTLnItem>>("api/data/GetCalData3"), p => p.stxt == "Falsches Ende");
    }

    [Fact]
    public async Task An_item_without_a_title_opens_for_editing_on_its_topic()
    {
        var cut = await Open();
        // An item with a null title is written through the data service; its Id comes from the
        // answer.
        var id = (await Services.GetRequiredService<IBFDatService>().UpdateCalItems([new BFTLnItem { Id = "N-1", stxt = null!, start = Now.AddDays(1), group = "G0" }]))[0].Id;
        await cut.Find("#chk_tln-quart").ClickAsync(new());
        await cut.InvokeAsync(() => cut.Instance.OnItemSelChanged([id]));
        await Btn(cut, ".tln-wrp .header", "bi-pencil-fill").ClickAsync(new());
        // Editing opens on the title input.
        Assert.Single(cut.FindAll("#ed_tt input"));
        await cut.Find("#card-dt button").ClickAsync(new());
        // Leaving it for the date card marks the text card with valerr.
        Assert.Contains("valerr", cut.Find("#card-tx").ClassName);
    }

    [Fact]
    public async Task A_valid_end_time_is_drawn_with_the_new_end()
    {
        var cut = await Open();
        var d = Now.AddDays(1).ToString("yyyy-MM-dd");
        await Click(cut, ".dropdown-sub a", "Termin");
        await Date(cut, "#ipg_end", d);
        await cut.Find("#ipg_end input[type=time]").InputAsync("11:00");
        // UpdateItem redraws the item with the end on that date at 11:00:00.
        Assert.Contains($"\"end\":\"{d}T11:00:00", Js("bfcal.UpdateItem"));
    }

    [Fact]
    public async Task A_new_group_takes_the_first_free_colour_of_the_user()
    {
        var cut = await Open(); // cuser owns G2 on colour 2
        await Click(cut, ".dropdown-item", "Gruppe/Partie");
        // curGroup is private, so it is read by reflection.
        var grp = (BFUGroup)typeof(BFTimeLine).GetProperty("curGroup", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(cut.Instance)!;
        // Colour 1 is the first one cuser does not use.
        Assert.Equal(1, grp.gColC);
    }

    [Fact]
    public async Task A_group_whose_member_was_deleted_still_shows_its_other_members()
    {
        var cut = await Open();
        await Services.GetRequiredService<IBFDatService>().DelCts(["M-2"]); // Wolf is in G2
        await cut.InvokeAsync(() => cut.Instance.OnGroupSel("G2"));
        // The group view fills in the background, hence the re-render on each poll.
        cut.WaitForAssertion(() => { cut.Render(); Assert.Contains("Berger", cut.Find(".gvw ul").TextContent); });
    }

    [Fact]
    public async Task A_start_time_without_minutes_in_the_short_time_format_is_shown_as_hh_mm()
    {
        var cc = CultureInfo.CurrentCulture;
        // A short time pattern without minutes; the old culture is put back in finally, since
        // later tests run on this culture too.
        CultureInfo.CurrentCulture = new CultureInfo("en-US") { DateTimeFormat = { ShortTimePattern = "h tt" } };
        try
        {
            var cut = await Open();
            await cut.InvokeAsync(() => cut.Instance.OnItemSelChanged(["E1"]));
            // E1's start is shown as 09:00 although the pattern has no minutes.
            cut.WaitForAssertion(() => Assert.Contains("09:00", cut.Find("#vwdt").TextContent));
        }
        finally { CultureInfo.CurrentCulture = cc; }
    }

    [Fact]
    public async Task The_statistics_plot_draws_a_chosen_type_exports_and_closes()
    {
        SignIn("cuser");
        // This identity has no name claim, only the role.
        var usr = new ClaimsPrincipal(new ClaimsIdentity([new Claim("role", "CUser")], "t"));
        var cut = Render<BFPlot>(p => p.AddCascadingValue(usr));
        await cut.InvokeAsync(() => cut.Instance.Show());
        // The fourth InitBFPlot argument holds the plot data, Stammumfang first.
        Assert.Contains("Stammumfang", JsonSerializer.Serialize(JSInterop.Invocations["bfapp.InitBFPlot"].Last().Arguments[3]));
        await cut.FindAll(".dropdown-item").First(e => e.TextContent.Contains("Baumalter")).ClickAsync(new());
        // Choosing Baumalter redraws with data in Jahre.
        Assert.Contains("Jahre", JsonSerializer.Serialize(JSInterop.Invocations["bfapp.InitBFPlot"].Last().Arguments[3]));
        await cut.FindAll(".dropdown-item").First(e => e.TextContent.Trim() == ".svg").ClickAsync(new());
        await cut.FindAll(".dropdown-item").First(e => e.TextContent.Trim() == ".png").ClickAsync(new());
        // ExportSvg gets null for .svg and 1 for .png.
        Assert.Equal(new object?[] { null, 1 }, JSInterop.Invocations["bfcal.ExportSvg"].Select(i => i.Arguments[0]));
        await Btn(cut, ".plot-ct", "bi-x-lg").ClickAsync(new());
        // Closing the plot calls OnMapDropClick once.
        Assert.Single(JSInterop.Invocations["bfmap.OnMapDropClick"]);
    }
}
