/*
 * Renders the map's area, tree and species dialogs against the server, drives them with clicks,
 * input and key events, and checks the markup, the JS interop calls and what the server then
 * stores. Login signs in the client and also builds a principal from the same server account,
 * which the area dialog receives as a cascading value. Several dialogs load their lists off the
 * render thread, so tests re-render or wait before clicking. The species tests pass a list that
 * the picker changes in place, so their assertions read that list directly.
 */
using System.Globalization;
using System.Security.Claims;
using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalbezo.Client.Components;
using Zalbezo.Client.Data;
using Zalbezo.Server;
using Zalbezo.Shared.BKat;
using Zalbezo.Shared.Gis;

namespace Zalbezo.Client.Tests;

/// <summary>The map's area dialog (BFFlae), tree dialog (BFTree) and species picker (ArtSelect).</summary>
public class MapDialogsTests : StandInContext
{
    /// <summary>
    /// Fetches the test data and reads back what a dialog saved.
    /// </summary>
    IBFDatService Dts => Services.GetRequiredService<IBFDatService>();

    ClaimsPrincipal Login(string sub)
    {
        SignIn(sub);
        // A non-empty authentication type makes the identity count as authenticated.
        return new ClaimsPrincipal(new ClaimsIdentity(Server.Services.GetRequiredService<Accounts>().Find(sub).Claims(), "t"));
    }

    /// <summary>
    /// Matching "bi " + icon + a closing quote finds a class attribute that ends in that icon; for
    /// example "bi-x-lg" does not match a longer icon name that starts with it.
    /// </summary>
    IElement Btn<T>(IRenderedComponent<T> cut, string icon) where T : Microsoft.AspNetCore.Components.IComponent
        => cut.FindAll("button").First(b => b.InnerHtml.Contains("bi " + icon + "\""));

    [Fact]
    public async Task New_area_needs_a_site_and_is_saved_for_the_customers_site()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-AT writes decimals with a comma, so the dotted "1650500.50" expected below shows the
        // coordinates are stored without the current culture; the culture is restored in finally.
        CultureInfo.CurrentCulture = new CultureInfo("de-AT");
        try
        {
            var usr = Login("cadmin");
            var parcel = (await Dts.GetBEVFlaeByPt([1650500, 6154800])).features[0];
            FlaeGCl.Feature? saved = null;
            var cut = Render<BFFlae>(p => p.AddCascadingValue(usr).Add(x => x.OnFlChanged, f => saved = f));
            // The clicked point 1650500.5, 6154800.5 is what later comes back as the two-decimal
            // sbd values.
            await cut.InvokeAsync(() => cut.Instance.ShowNew(parcel, [1650500.5f, 6154800.5f]));

            await cut.Find(".btn-ok").ClickAsync(new());
            // Without a chosen site the OK click only shows the missing-object message.
            Assert.Contains("Objekt fehlt", cut.Markup);
            cut.WaitForAssertion(() => { cut.Render(); Assert.Contains(">Blum<", cut.Markup); });   // loaded off the render thread
            await cut.FindAll(".dropdown-item").First(a => a.TextContent == "Blum").ClickAsync(new());
            // The site list appears only after the customer is chosen.
            cut.WaitForAssertion(() => cut.FindAll(".dropdown-item").First(a => a.TextContent == "Baumschule Nord"));
            await cut.FindAll(".dropdown-item").First(a => a.TextContent == "Baumschule Nord").ClickAsync(new());
            Assert.DoesNotContain("Objekt fehlt", cut.Markup);
            await cut.Find(".btn-ok").ClickAsync(new());

            cut.WaitForAssertion(() => Assert.NotNull(saved));
            // The saved area carries the chosen site's id.
            Assert.Equal("O2", saved!.properties.oid);
            Assert.Equal(["1650500.50", "6154800.50"], saved.properties.sbd);
            // The new area can now be read back from the server by its id.
            Assert.Contains((await Dts.GetFlae(null!, null!)).features, f => f.id == saved.id);
            JSInterop.VerifyInvoke("bfmap.OnMapDropClick");
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public async Task Opened_area_shows_its_species_the_measures_by_kind_and_steps_back_through_its_pages()
    {
        var usr = Login("cadmin");
        var fl = (await Dts.GetFlae(null!, null!)).features.First(f => f.id == "F-1");
        var cut = Render<BFFlae>(p => p.AddCascadingValue(usr));
        await cut.InvokeAsync(() => cut.Instance.Show(fl));
        cut.WaitForAssertion(() => Assert.Contains("Spitzahorn", cut.Markup));
        Assert.Contains("Winterlinde", cut.Markup);

        // Opens the measures page. Its first list leaves out the measures that appear only after
        // the other kind is chosen.
        await Btn(cut, "bi-box-arrow-in-up-right").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Totholzentfernung", cut.Markup));
        Assert.DoesNotContain("Kroneneinkürzung", cut.Markup);
        await cut.FindAll(".dropdown-item").First(a => a.TextContent == "Stark Eingreifende Maßnahmen").ClickAsync(new());
        Assert.Contains("Kroneneinkürzung", cut.Markup);
        Assert.DoesNotContain("Totholzentfernung", cut.Markup);
        // The chosen kind is also passed to the browser's dropdown, with 2 as its argument.
        JSInterop.VerifyInvoke("bfapp.bfCt.selectDropdownItm", 2);

        await cut.FindAll("button").First(b => b.TextContent == "nxt").ClickAsync(new());
        await cut.FindAll("button").First(b => b.TextContent == "nxt").ClickAsync(new());
        Assert.Contains("sub-pga", cut.Find(".fct-wrp").ClassName);
        // Each page step records a history sub state: null for the first step, then "pga".
        Assert.Equal([null, "pga"], JSInterop.Invocations["bfapp.SetHSubState"].Select(i => i.Arguments[0]));
        // Going back to the area's own entry leaves the sub page but keeps the dialog open.
        await cut.InvokeAsync(() => cut.Instance.OnBrowserBtn("bffl"));
        Assert.DoesNotContain("sub-", cut.Find(".fct-wrp").ClassName);
        JSInterop.VerifyNotInvoke("bfmap.OnMapDropClick");
        await cut.InvokeAsync(() => cut.Instance.OnBrowserBtn("bfmn"));
        // Going back to the main view closes the dialog through the map, with false as the second
        // argument.
        Assert.Equal(false, JSInterop.VerifyInvoke("bfmap.OnMapDropClick").Arguments[1]);
    }

    [Fact]
    public async Task An_area_opened_after_a_new_one_shows_its_overview()
    {
        var usr = Login("cadmin");
        var parcel = (await Dts.GetBEVFlaeByPt([1650500, 6154800])).features[0];
        var fl = (await Dts.GetFlae(null!, null!)).features.First(f => f.id == "F-1");
        var cut = Render<BFFlae>(p => p.AddCascadingValue(usr));
        await cut.InvokeAsync(() => cut.Instance.ShowNew(parcel, [1650500.5f, 6154800.5f]));
        // the new-area form loads its contacts off the render thread: drawn first, that load can't race Show's render
        cut.WaitForAssertion(() => { cut.Render(); Assert.Contains(">Blum<", cut.Markup); });
        await cut.InvokeAsync(() => cut.Instance.Show(fl));
        // Show after ShowNew must replace the new-area form with the overview, so no OK button is
        // left.
        Assert.Contains("Flächen-Übersicht", cut.Markup);
        Assert.Empty(cut.FindAll(".btn-ok"));
    }

    [Fact]
    public async Task Area_exports_are_handed_to_the_download_under_their_names()
    {
        var usr = Login("cadmin");
        var fl = (await Dts.GetFlae(null!, null!)).features.First(f => f.id == "F-1");
        var cut = Render<BFFlae>(p => p.AddCascadingValue(usr));
        await cut.InvokeAsync(() => cut.Instance.Show(fl));

        foreach (var ext in new[] { ".svg", ".pdf", ".dxf" })
            await cut.FindAll(".dropdown-sub a").First(a => a.TextContent == ext).ClickAsync(new());

        // The exports are handed over asynchronously, so the test waits until all three have
        // arrived.
        cut.WaitForAssertion(() => Assert.Equal(3, JSInterop.Invocations["bfapp.Main.webDownload"].Count));
        var dl = JSInterop.Invocations["bfapp.Main.webDownload"];
        // The PDF comes under its own name. The SVG and DXF exports share a base name.
        Assert.Equal(["flaeExp.svg", "filename.pdf", "flaeExp.dxf"], dl.Select(i => (string)i.Arguments[0]!));
        // The third argument carries the exported bytes.
        Assert.All(dl, i => Assert.NotEmpty((byte[])i.Arguments[2]!));
    }

    [Fact]
    public async Task New_tree_is_saved_with_number_and_species_and_a_cancelled_edit_leaves_the_map_feature()
    {
        Login("cadmin");
        // The interop returns longitude first; the dialog shows the two values in the other order.
        JSInterop.Setup<string>("bfmap.PtToCoordsXY", _ => true).SetResult("14.815000, 48.310000");
        // A random id makes the last lookup match only the tree saved in this run.
        var tft = new TreeGCl.Feature { id = "T1-" + Random.Shared.Next(0x100, 0xfffff).ToString("x"), type = "Feature", properties = new(),
            geometry = new() { type = "Point", coordinates = [1649250, 6154600], crs = new() { type = "name", properties = new() { name = "EPSG:3857" } } } };
        IList<TreeGCl.Feature> sel = [tft];
        IList<FlaeGCl.Feature> fll = (await Dts.GetFlae(null!, null!)).features;
        TreeGCl.Feature? saved = null;
        var cut = Render<BFTree>(p => p.AddCascadingValue(sel).AddCascadingValue(fll).Add(x => x.OnTreeUpd, f => saved = f));

        await cut.InvokeAsync(() => cut.Instance.Show(BFTree.TDM.tnw));
        Assert.Contains("48.310000, 14.815000", cut.Markup);
        await cut.Find("#ipCtn").ChangeAsync("9");
        await Btn(cut, "bi-x-lg").ClickAsync(new());
        // Cancelling flags the dialog and leaves the typed number off the map feature it was
        // given.
        Assert.True(cut.Instance.CancelAction);
        Assert.Null(tft.properties.ctn);

        await cut.InvokeAsync(() => cut.Instance.Show(BFTree.TDM.tnw));
        await cut.Find("#ipCtn").ChangeAsync("17");
        await cut.Find(".edbar .btn-primary").ClickAsync(new());
        // The species editor's genus menu is filled asynchronously.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("ul[aria-labelledby=inpGen] li")));
        await cut.Find("#inpGen").InputAsync("Acer");
        // Completion runs on key-up, so each input is followed by one.
        await cut.Find("#inpGen").KeyUpAsync("r");
        await cut.Find("#inpSpe").InputAsync("platanoides");
        await cut.Find("#inpSpe").KeyUpAsync("s");
        await cut.Find(".edbar .btn-primary").ClickAsync(new());
        Assert.Contains("Spitzahorn", cut.Find(".itm-ct").TextContent);
        await cut.Find(".btn-ok").ClickAsync(new());

        cut.WaitForAssertion(() => Assert.NotNull(saved));
        // Number, species id and bop are compared as one tuple.
        Assert.Equal(("17", "95", 1), (saved!.properties.ctn, saved.properties.spe, saved.properties.bop));
        // The server's tree list now holds this tree with the new number.
        Assert.Contains((await Dts.GetTreeGCl()).features, f => f.id == tft.id && f.properties.ctn == "17");
    }

    [Fact]
    public async Task Species_picker_completes_genus_and_species_and_follows_the_category_and_filters()
    {
        var lst = new List<BFArt>();
        var cut = Render<ArtSelect>(p => p.Add(x => x.IsEdit, true).Add(x => x.selMd, ArtSelect.SelMd.Multi).Add(x => x.lstSel, lst));
        IEnumerable<string> Menu(string inp) => cut.FindAll($"ul[aria-labelledby={inp}] li").Select(l => l.TextContent);
        cut.WaitForAssertion(() => Assert.NotEmpty(Menu("inpGen")));
        // With the starting filters, Picea and Corylus are not offered; the checkboxes further
        // down add them.
        Assert.DoesNotContain("Picea", Menu("inpGen"));
        Assert.DoesNotContain("Corylus", Menu("inpGen"));
        await cut.Find(".edbar .btn-primary").ClickAsync(new());

        await cut.Find("#inpGen").InputAsync("ace");
        await cut.Find("#inpGen").KeyUpAsync("e");
        // "ace" matches Acer regardless of case and nothing else.
        Assert.Equal(["Acer"], Menu("inpGen"));
        // Tab takes the completed genus and moves on to the species.
        await cut.Find("#inpGen").KeyDownAsync("Tab");
        await cut.Find("#inpSpe").InputAsync("plx");
        await cut.Find("#inpSpe").KeyUpAsync("x");
        // "plx" matches no species, so the species menu is hidden with d-none.
        Assert.Contains("d-none", cut.Find("ul[aria-labelledby=inpSpe]").ClassName);
        await cut.Find("#inpSpe").InputAsync("pla");
        await cut.Find("#inpSpe").KeyUpAsync("a");
        Assert.DoesNotContain("d-none", cut.Find("ul[aria-labelledby=inpSpe]").ClassName);
        // Both names contain "pla", so species matching finds the text anywhere in a name, not
        // only at its start.
        Assert.Equal(["platanoides", "pseudoplatanus"], Menu("inpSpe"));
        await cut.Find("#inpSpe").KeyDownAsync("Tab");
        await cut.Find(".edbar .btn-primary").ClickAsync(new());
        // Confirming adds the chosen species to the caller's list.
        Assert.Equal("S95", lst.Single().sid);

        await cut.Find("#ipKIndEx").ChangeAsync(true);
        // Each checkbox change rebuilds the genus menu, so each one is waited for.
        cut.WaitForAssertion(() => Assert.Contains("Carpinus", Menu("inpGen")));
        await cut.Find("#ipKExot").ChangeAsync(true);
        cut.WaitForAssertion(() => Assert.Contains("Ginkgo", Menu("inpGen")));
        Assert.Contains("Sorbus", Menu("inpGen"));
        await cut.Find("#ipBKon").ChangeAsync(true);
        cut.WaitForAssertion(() => Assert.Contains("Picea", Menu("inpGen")));
        await cut.Find("#ipBShrub").ChangeAsync(true);
        cut.WaitForAssertion(() => Assert.Contains("Corylus", Menu("inpGen")));
    }

    [Fact]
    public async Task Species_picker_takes_a_german_name_and_deletes_the_marked_entry()
    {
        var lst = new List<BFArt> { new() { sid = "S24", GNm = "Winterlinde", Gatt = "Tilia", Art = "cordata" } };
        var cut = Render<ArtSelect>(p => p.Add(x => x.IsEdit, true).Add(x => x.selMd, ArtSelect.SelMd.Multi).Add(x => x.lstSel, lst));
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("ul[aria-labelledby=inpGen] li")));
        await cut.Find(".edbar .btn-primary").ClickAsync(new());
        // Switches input to German names.
        await Btn(cut, "bi-arrow-left-right").ClickAsync(new());

        await cut.Find("#inpGNm").InputAsync("spitz");
        await cut.Find("#inpGNm").KeyUpAsync("z");
        await cut.FindAll("ul[aria-labelledby=inpGNm] a").Single(a => a.TextContent == "Spitzahorn").ClickAsync(new());
        await cut.Find(".edbar .btn-primary").ClickAsync(new());
        // The chosen German name is appended after the existing entry.
        Assert.Equal(["S24", "S95"], lst.Select(a => a.sid));

        await cut.FindAll(".aitm")[0].ContextMenuAsync(new());
        // A right-click marks an entry for deletion.
        Assert.Contains("sel", cut.FindAll(".aitm")[0].ClassName);
        await Btn(cut, "bi-trash3").ClickAsync(new());
        Assert.Equal("S95", lst.Single().sid);
        // After the marked entry is gone, the delete button is disabled again.
        Assert.Contains("disabled", Btn(cut, "bi-trash3").ClassName);
    }

    [Fact]
    public async Task Species_picker_opened_on_a_genus_without_common_name_lists_the_common_names()
    {
        var lst = new List<BFArt> { new() { sid = "S300", Gatt = "Ulmus", Art = "laevis" } };
        var cut = Render<ArtSelect>(p => p.Add(x => x.IsEdit, true).Add(x => x.lstSel, lst));
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("ul[aria-labelledby=inpGen] li")));
        await cut.Find(".edbar .btn-primary").ClickAsync(new());
        await Btn(cut, "bi-arrow-left-right").ClickAsync(new());
        await cut.Find("#inpGNm").InputAsync("linde");
        // Only input, no key-up: German-name matches are listed even when the selection's genus
        // has no German name.
        Assert.Contains("Winterlinde", cut.FindAll("ul[aria-labelledby=inpGNm] li").Select(l => l.TextContent));
    }

    [Fact]
    public async Task Species_picker_opens_on_its_selection_while_the_catalogue_cannot_be_loaded()
    {
        // With the server stopped, the catalogue request fails.
        await Server.StopAsync();   // offline: the catalogue request fails
        var lst = new List<BFArt> { new() { sid = "S24", GNm = "Winterlinde", Gatt = "Tilia", Art = "cordata" } };
        var cut = Render<ArtSelect>(p => p.Add(x => x.IsEdit, true).Add(x => x.lstSel, lst));
        await cut.Find(".edbar .btn-primary").ClickAsync(new());
        // Editing still opens on the selected species' genus.
        Assert.Equal("Tilia", cut.Find("#inpGen").GetAttribute("value"));
    }
}
