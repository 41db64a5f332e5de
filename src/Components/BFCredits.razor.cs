/*
 * Renders a Blazor panel by building its render tree by hand, in one of two layouts picked by md.
 * The crd layout shows the site name and a list of contributors. The wlc layout adds a greeting,
 * descriptive text and two buttons. Show sets the layout and bShow, requests a rerender, and asks
 * JavaScript to toggle the "bfcredits" view; Hide clears bShow. Button clicks can create a cookie
 * through JavaScript, depending on the checkbox state in SetFtCookie, and then dismiss the panel
 * via the map script or the cascaded MainLayout.
 */
using Zalbezo.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Zalbezo.Client.Pages;

namespace Zalbezo.Client.Components;

public class BFCredits : ComponentBase
{
	/// <summary>
	/// Holds the enum's first value, crd, until Show assigns a layout.
	/// </summary>
	protected CredMd md;
	const string sbf = "forestmap.example";

	/// <summary>
	/// Comes from an ancestor's cascading value and may be null; clicks then do only the cookie
	/// step.
	/// </summary>
	[CascadingParameter]
	public MainLayout? _main { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// While hidden, the component emits no markup at all, so the panel leaves the DOM rather
		// than being hidden by styling.
		if (!bShow)
			return;

		bool welcome = md == CredMd.wlc;

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "crd-ct " + (welcome ? "wmd" : ""));
		builder.AddMarkupContent(2, "<img id=\"imgt\" src=\"img/tree.svg\" alt=\"baumfinder logo\">\r\n\t\t");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "col cont");

		// title block
		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "title");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "style", "font-family:'Trebuchet MS', 'Lucida Sans Unicode', 'Lucida Grande', 'Lucida Sans', Arial, sans-serif;");
		if (md == CredMd.crd)
		{
			builder.AddContent(9, sbf);
		}
		else if (welcome)
		{
			builder.AddMarkupContent(10, "<div style=\"font-size:1.2rem;margin-bottom:-.4rem;\">Willkommen bei</div>");
			builder.OpenElement(11, "div");
			builder.AddContent(12, sbf);
			builder.CloseElement();
		}
		builder.CloseElement();

		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "id", "bf-vs");
		builder.AddContent(15, "v ");
		// If the configuration key is missing, the indexer returns null and only "v " appears.
		builder.AddContent(16, _cfg["ClientVersion:Version"]);
		builder.CloseElement();
		builder.AddMarkupContent(17, "<div class=\"col\"><img src=\"img/squirrel-03a.svg\" alt=\"H&ouml;rnchen\"></div>");
		builder.AddMarkupContent(18, "<div>credits</div>");
		builder.CloseElement();

		builder.AddMarkupContent(19, "\r\n\t\t\t");

		// body text
		builder.OpenElement(20, "div");
		builder.AddAttribute(21, "class", "d-flex");
		// The wlc layout gets the descriptive paragraphs; crd gets the contributor columns.
		if (welcome)
		{
			builder.AddMarkupContent(22, "<div><div>... dem innovativen cloud-<br>baumkataster wie <br>Organisations- und <br>Planungswerkzeug für <br>baumkontrolleure, pfleger <br>und landschaftsgärtner</div>\r\n\t\t\t\t\t\t<div>... kostenfreier Zugang zu Kontroll- & Pflege-Daten</div>\r\n\t\t\t\t\t\t<div>... fll konforme einzel-baum und <br>flächen Verwaltung auf basis von <br>jährlich aktualisierten BEV-<br>Kataster Daten</div>\r\n\t\t\t\t\t\t<div>... zum professionellen Einsatz für Fach-Personal, Eigentümer und Baum-Freunde</div></div>");
		}
		else
		{
			builder.AddMarkupContent(23, "<div class=\"col-auto\"><div class=\"col\"><div>development</div><div>&lt;or&gt;</div></div>\r\n\t\t\t\t\t<div class=\"col\"><div>artwork by</div><div><div>Mag. Art. Erika Muster</div><div>Max Beispiel</div></div></div>\r\n\t\t\t\t\t<div class=\"col\"><div>medical assistance</div><div><div>Hans Probe</div><div></div></div></div></div>");
		}
		builder.CloseElement();

		builder.AddMarkupContent(24, "\r\n\t\t\t");

		// footer with buttons and checkbox
		builder.OpenElement(25, "div");
		builder.AddAttribute(26, "class", "row m-0 flex-wrap");
		// Only the wlc layout gets the two buttons; the checkbox and the site line appear in both
		// layouts.
		if (welcome)
		{
			builder.OpenElement(27, "div");
			builder.AddAttribute(28, "class", "d-flex justify-content-around");
			builder.AddAttribute(29, "style", "flex:1 0 100%;");

			builder.OpenElement(30, "a");
			builder.AddAttribute(31, "href", "/about");
			builder.AddAttribute(32, "class", "btn btn-primary btn-sm");
			// The handler does not prevent the default action, so the click runs OnButtonClick and
			// the browser still follows the link to /about.
			builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnButtonClick(e, CredBtn.hlp)));
			builder.AddContent(34, "Infos & Hilfe");
			builder.CloseElement();

			builder.AddMarkupContent(35, "\r\n\t\t\t\t\t\t");

			builder.OpenElement(36, "button");
			builder.AddAttribute(37, "class", "btn btn-primary btn-sm");
			builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnButtonClick(e, CredBtn.ok)));
			builder.AddContent(39, "Weiter >");
			builder.CloseElement();

			builder.CloseElement();
		}

		builder.OpenElement(40, "div");
		builder.AddAttribute(41, "class", "col-auto");
		builder.OpenElement(42, "div");
		builder.AddAttribute(43, "class", "form-check");
		builder.OpenElement(44, "input");
		builder.AddAttribute(45, "id", "crd-ft-chk");
		builder.AddAttribute(46, "class", "form-check-input");
		builder.AddAttribute(47, "type", "checkbox");
		// The checked attribute is set one way from SetFtCookie, and the onchange handler below
		// writes the user's choice back into it.
		builder.AddAttribute(48, "checked", SetFtCookie);
		builder.AddAttribute(49, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChkFtCookieChanged));
		builder.CloseElement();
		builder.AddMarkupContent(50, "<label for=\"crd-ft-chk\" class=\"ms-2\">Nicht wieder anzeigen</label>");
		builder.CloseElement();
		builder.OpenElement(51, "small");
		builder.AddContent(52, "www.");
		builder.AddContent(53, sbf);
		builder.CloseElement();
		builder.CloseElement();

		// Closes the footer row, the content column and the outer container, in that order.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	public async Task Show(CredMd? cmd = null)
	{
		// Show() with no argument uses crd; Show(CredMd.wlc) selects the welcome layout.
		md = cmd ?? CredMd.crd;
		bShow = true;
		StateHasChanged();

		await _js.InvokeVoidAsync("bfmap.ToggleContentView", new object[] { "bfcredits" });
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
	}

	public async void Hide()
	{
		bShow = false;
		StateHasChanged();
	}

	/// <summary>
	/// A cookie is created only when md is wlc, SetFtCookie is true and ok was pressed. For
	/// example, hlp in wlc with the box checked creates no cookie. On the Index page, ok calls
	/// bfmap.OnMapDropClick(true) and hlp does nothing further. On other pages, both buttons call
	/// _main.OnDlgDropClicked. This method does not change bShow.
	/// </summary>
	protected async Task OnButtonClick(MouseEventArgs e, CredBtn btn)
	{
		if (CredBtn.ok == btn || CredBtn.hlp == btn)
		{
			if(CredMd.wlc == md && SetFtCookie && CredBtn.ok == btn)
			{
                await _js.InvokeVoidAsync("bfapp.bfCt.createLandingPgCookie", new object[] { });
            }

			if (_main != null)
			{
				if (_main.PageType == typeof(Pages.Index)) {
					if(btn != CredBtn.hlp)
						await _js.InvokeVoidAsync("bfmap.OnMapDropClick", new object[] { true });
				}
				else
				{
					_main.OnDlgDropClicked();
				}
			}
			Console.WriteLine("continue " + SetFtCookie);
		}
	}

	protected async Task OnChkFtCookieChanged(ChangeEventArgs e)
	{
		// A checkbox change delivers a bool in e.Value; a null value converts to false.
		SetFtCookie = Convert.ToBoolean(e.Value);
    }

	[JSInvokable]
	public async Task OnBrowserBtn(string starg, string? ssb = null)
	{
	}

	public enum CredMd : int { crd, wlc };
	protected enum CredBtn : int { ok, hlp };

	[Inject]
	IConfiguration _cfg { get; set; }
	[Inject]
	private IJSRuntime _js { get; set; }

	protected bool bShow { get; set; }
    /// <summary>
    /// Starts true, so the box is checked at first, and ok in the wlc layout creates the cookie
    /// unless the user unchecks it.
    /// </summary>
    protected bool SetFtCookie { get; set; } = true;
}
