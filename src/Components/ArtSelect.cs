/*
 * Blazor component for picking catalogue records (BFArt) by genus and species (Gatt, Art), or by a
 * common name (GNm), with an optional cultivar. BuildRenderTree builds all markup by hand: tiles
 * for the records in the parent's lstSel list, an edit bar, and a dropdown container with text
 * inputs and a filter menu. Key and click handlers put typed or picked text into the inp* fields
 * and call UpdF, which matches it against flst and sets resId to the sid of the matching record.
 * The confirm button (OnSelectBtnClick) copies that record into lstSel and raises OnSelChanged.
 * OnKatChanged must fill flst before any lookup; in edit mode OnInitializedAsync calls it, and
 * opening the container also adds the current selection to flst.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zalbezo.Client.Components.VSnip;
using Zalbezo.Client.Service;
using Zalbezo.Shared;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using Zalbezo.Shared.BKat;

/**
 * Provides Art Select from BKat with Controls
 * used for Steckbrief SpezListe/SpezForm/Suche
 */
namespace Zalbezo.Client.Components;

/// <summary>
/// Implements IDisposable so the online-state handler attached in OnInitializedAsync is detached
/// again.
/// </summary>
public class ArtSelect : ComponentBase, IDisposable
{
	/// <summary>
	/// The chosen value is emitted as a CSS class on the root element, except no, which becomes
	/// "nolst"; the inline styles target lstsm.
	/// </summary>
	public enum LstMd
	{
		no, lstsm, cmplst, cdlst
	}

	/// <summary>
	/// Multi shows every record in lstSel and appends to it. Single shows only lstSel[0] and
	/// inserts new picks at the front, so the newest pick is the one shown.
	/// </summary>
	public enum SelMd
	{
		Single, Multi
	}

	/*
	 *  param
	 */
	[Parameter]
	public string Title { get; set; }

	/// <summary>
	/// Also limits shift-click and context-menu highlighting of a tile to Multi mode, and cultivar
	/// names on tiles to Single mode.
	/// </summary>
	[Parameter]
	public SelMd selMd { get; set; } = SelMd.Single;

	/// <summary>
	/// Highest category loaded. A category checkbox in the filter menu shows as checked when cKat
	/// is greater than or equal to that category.
	/// </summary>
	[Parameter]
	public SPKat cKat { get; set; } = SPKat.Follaceous;

	/// <summary>
	/// When true, OnKatChanged drops records whose family is marked bkf. The "Koniferen" checkbox
	/// shows the inverse of this flag.
	/// </summary>
	[Parameter]
	public bool FltKonif { get; set; } = true;

	/// <summary>
	/// Changes the threshold used by ChkWlfk: 1 when true, 8 when false. The "Strauchige" checkbox
	/// shows the inverse.
	/// </summary>
	[Parameter]
	public bool FltShrub { get; set; } = true;

	/// <summary>
	/// Selects dropdown or dropup, static or dynamic popper display, and which arrow key opens a
	/// list. When false, the delete button stays enabled even with no tile highlighted.
	/// </summary>
	[Parameter]
	public bool FormMD { get; set; } = true;        // nicht im Plain mode

	/// <summary>
	/// Only when true are the edit bar and the input container rendered and the catalogue loaded on
	/// init.
	/// </summary>
	[Parameter]
	public bool IsEdit { get; set; }

    [Parameter]
    public LstMd lstMd { get; set; } = LstMd.cdlst;

	/// <summary>
	/// Supplied by the parent and changed in place: added to, inserted into, removed from and
	/// cleared. Each change is followed by OnSelChanged.
	/// </summary>
	[Parameter]
	public IList<BFArt> lstSel { get; set; }

	/** vars
	 */
	public enum LangMd { lat, ger }

	/// <summary>
	/// Decides whether the container shows genus/species inputs (lat) or the common-name input
	/// (ger).
	/// </summary>
	protected LangMd LMode { get; set; }        // lat/ger

	/// <summary>
	/// Every lookup by text or by resId runs against this list. It can be null until OnKatChanged
	/// returns.
	/// </summary>
	protected IList<BFArt> flst { get; set; }	// bf list filtered by Kat

	protected Dictionary<string, string> solst { get ; set; }    // baum einheimisch sorten

	/// <summary>
	/// Either the cultivars loaded for resId, or entries built by UpdF from genus-only records,
	/// which have an empty sid and the record's sid in aid.
	/// </summary>
	protected IList<BFCtv> lstSo { get; set; }	// Sorten for Spe

	/// <summary>
	/// sid of the tile highlighted by shift-click or right-click; OnDelClick removes that record.
	/// </summary>
	protected string itmSel { get; set; }

	/// <summary>
	/// Cultivar matched by the cultivar input; it is shown on a Single-mode tile when the record
	/// has no So of its own.
	/// </summary>
	protected BFCtv selOS { get; set; }			// sorte

	protected bool bHSp { get; set; } = true;

	/****** 	ctd				******/
	protected bool bCtOFlow { get; set; }
	/// <summary>
	/// Written during rendering from the sorted genus list; Tab on the genus input completes to it.
	/// </summary>
	protected string fgen { get; set; }         // first matching gen
	/// <summary>
	/// Written during rendering when the genus is valid; Tab on the species input completes to it.
	/// </summary>
	protected string fspe { get; set; }         // first matching spe

	/// <summary>
	/// Set when inpGen exactly matches a genus in flst. The species input is enabled only while it
	/// is true.
	/// </summary>
	protected bool inpGenValid { get; set; }         // gen valid from Spe input?
	/// <summary>
	/// The sid of the record that the current input text resolves to, or null. The confirm button
	/// commits it, and the cultivar section only appears while it is set.
	/// </summary>
	protected string resId { get; set; }        // further input results
	/// <summary>
	/// Null whenever no cultivar is matched, which tells OnSelectBtnClick to clear selOS.
	/// </summary>
	protected string resOS => selOS?.sid;        // further input results

	/// <summary>
	/// True while LoadSorten waits for the service.
	/// </summary>
	protected bool soLoading { get; set; }
	/// <summary>
	/// Shows the cultivar input; LoadSorten sets it when the species has cultivars, and UpdF sets
	/// it when a genus has only genus-level records.
	/// </summary>
	protected bool edSorte { get; set; }
	/// <summary>
	/// Updated by OnlineChanged and read by the AuthorizeView marker.
	/// </summary>
	protected bool bIsOnl { get; set; } = true;

	// lang / get value from id
	protected bool showSpe { get; set; } = true;
	/// <summary>
	/// Hides the transparent PopDrop overlay; it is shown while the container is open so a click
	/// outside closes it.
	/// </summary>
	protected bool hideDrop { get; set; } = true;
	/// <summary>
	/// Either "show" (container open) or empty. Several button icons and visibility rules compare
	/// against the literal "show".
	/// </summary>
	protected string ctdClass { get; set; } = "";       // L Ceontainer dropdown
	/// <summary>
	/// Each inp* string is two-way bound through an oninput binder, so it holds the text as typed
	/// until UpdF rewrites it with the stored casing.
	/// </summary>
	protected string inpGen { get; set; } = "";         // inp art - gen
	protected string inpSpe { get; set; } = "";         // inp art - spe
	protected string inpGNm { get; set; } = "";         // inp gname
	protected string inpSo { get; set; } = "";          // inp sorte


	/**
	 *  Events  from Art Select to Form
	 */
	[Parameter]
	public EventCallback OnSelChanged { get; set; }


	/****************************************************/
	/**			chk code
	 ****************************************************/

	private static readonly  Dictionary<string, object> adDis = new()
	{
		{ "disabled", "true" }
	};
	/// <summary>
	/// Used with AddMultipleAttributes: a null value makes Blazor omit the attribute, so disabled
	/// or checked disappears instead of being set to an empty string.
	/// </summary>
	private static readonly Dictionary<string, object> adEna = new()
	{
		{ "disabled", null }
	};

	/// <summary>
	/// Checkbox state is set this way because the checked attribute must be removed completely, not
	/// rendered as false, for the box to appear unchecked.
	/// </summary>
	private static readonly Dictionary<string, object> adChk = new()
	{
		{ "checked", "true"}
	};

	private static readonly Dictionary<string, object> adUnChk = new()
	{
		{ "checked", null }
	};


	/// <summary>
	/// Source of online/offline change events.
	/// </summary>
	[Inject]
	private INetInf _net { get; set; }

	/// <summary>
	/// Catalogue service: species by category, families, and cultivars by species.
	/// </summary>
	[Inject]
	private IBFPubWebService _pts { get; set; }

	[Inject]
	private IBFDatService _dts { get; set; }

	/// <summary>
	/// Used for focus moves and for opening dropdowns through the bfapp.bfCt script functions.
	/// </summary>
	[Inject]
	private IJSRuntime _js { get; set; }

	/*
	 *  Layout
	 */
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Component styles are sent inline as the first frame. Rules under .artct.lstsm apply only
		// when lstMd is lstsm, because that value becomes a class on the root div.
		builder.AddMarkupContent(0, "<style type=\"text/css\">\r\n\r\n\t.aitm {\r\n\t\tborder: 1px solid var(--bs-gray-300);\r\n\t\tborder-radius: .3rem;\r\n\t\tpadding: 0.05rem .6rem;\t\t\t\t/* 0 top/btm sonst holts d edbar */\r\n\t\t-moz-user-select: none;\r\n\t\t-webkit-user-select: none;\r\n\t\tuser-select: none;\r\n\t\tcolumn-gap:.4rem;\r\n\t\tmax-width:12.8rem;\t\t/* not needed here - maybe mobile */\r\n\t\tmax-height: calc(var(--map-ft-flt-h) - 1.125rem);\r\n\t}\r\n\r\n\t.artct.lstsm .aitm{\r\n\t\tborder-bottom: none;\r\n\t\tpadding: 0.2rem 0.3rem;\r\n\t\tborder-left: none;\r\n\t\tborder-right: none;\r\n\t\tmax-width:none;\r\n\t\twidth:100%;\r\n\t\tborder-radius:0;\r\n\t}\r\n\r\n\t.artct.lstsm .aitm:first-child {\r\n\t\tborder-top:none;\r\n\t}\r\n\r\n\t\t.aitm.sel {\r\n\t\t\tbackground-color: rgba(12,120,216,.8);\r\n\t\t}\r\n\r\n\t.aitm > div {\r\n\t\tdisplay: block;\r\n\t\ttext-align: center;\r\n\t\tfont-size: .925rem;\r\n\t\tline-height: 1.125rem;\r\n\t}\r\n\r\n\t.artct.lstsm .aitm > div {\r\n\t\tdisplay:flex;\r\n\t\talign-items:baseline;\r\n\t\tcolumn-gap:.3rem;\r\n\t}\r\n\r\n\t\t.artct.lstsm .aitm:first-child > div {\r\n\t\t\tmax-width:calc(100% - 5.6rem);\r\n\t\t}\r\n\r\n\t\t.artct.lstsm .aitm > div > div:not(.spn) {\t/* ger name no line break*/\r\n\t\t\twhite-space:nowrap;\r\n\t\t}\r\n\r\n\t.aitm > div > .spn {\t\t/* the lat name */\r\n\t\tfont-size:.825rem;\r\n\t}\r\n\r\n\t.artct.lstsm .aitm > div > .spn {\r\n\t\toverflow:hidden;\r\n\t\twhite-space:nowrap;\r\n\t\ttext-overflow:ellipsis;\r\n\t}\r\n\r\n\t.aitm > div > .sonm {\r\n\t\tfont-size:.825rem;\r\n\t\tfont-weight:600;\r\n\t}\r\n\r\n\t.ctd .dropdown-menu {\r\n\t\tmax-height:13rem;\r\n\t\toverflow-y:auto;\r\n\t\tscrollbar-width:thin;\r\n\t}\r\n\r\n\t/* chrome thin scrollbar */  /* problem: only chrome makes item font blurry when showing the scrollbar */\r\n\t.ctd .dropdown-menu::-webkit-scrollbar {\r\n\t\twidth:9px;\r\n\t\tdisplay:none;\r\n\t}\r\n\r\n\t.ctd .dropdown-menu::-webkit-scrollbar-track {\r\n\t\tbackground: rgba(22,24,26,1);\r\n\t}\r\n\r\n\t.ctd .dropdown-menu::-webkit-scrollbar-thumb {\r\n\t\tbackground-color:rgba(155,155,155,.5);\r\n\t\tborder-radius:20px;\r\n\t\tborder:transparent;\r\n\t}\r\n\r\n\t.ctd .dropdown-item {\r\n\t\tdisplay: flex;\r\n\t}\r\n\r\n\t.ctd .dropdown-item:focus-visible {\r\n\t\toutline: 2px solid rgb(189, 42, 177);\r\n\t\tbox-shadow: inset 0 0 4px 2px rgba(208,210,212,.8);\r\n\t\tborder-radius:.2rem;\r\n\t}\r\n\r\n\t#selKat > li {\r\n\t\tdisplay:flex;\r\n\t\talign-items:center;\r\n\t}\r\n\r\n\t#selKat > li input {\r\n\t\tmargin-bottom:.3rem;\r\n\t}\r\n\r\n\t#selKat label {\r\n\t\tflex:1 1 0;\r\n\t\tpadding-left:.85rem;\r\n\t}\r\n\t\r\n\t.ctd .ctlst .dropdown:not(#selKat) .dropdown-menu {\t\t\t/*  sorten dropdown-menu  */\r\n\t\twidth:18rem;\r\n\t}\r\n\r\n\t.ctd .ctlst .dropdown:not(#selKat) .dropdown-menu > li > a {\t/* sorten dropdown li */\r\n\t\toverflow: hidden;\r\n/*\t\tdisplay:block;\r\n\t\ttext-overflow:ellipsis;\r\n\t\twhite-space:nowrap;*/\r\n\t}\r\n\t/* sorten dropdown li */\r\n\t.ctd .ctlst .dropdown:not(#selKat) .dropdown-menu > li div {\t\r\n\t    text-overflow: ellipsis;\r\n\t\toverflow: hidden;\r\n\t\twhite-space: nowrap;\r\n\t}\r\n\r\n\t@media (max-width:768.5px) and (max-aspect-ratio: 3/5) {\r\n\r\n\t}\r\n</style>\r\n\r\n\r\n");

		builder.OpenElement(1, "div");
		// For example LMode lat, Single, no cultivars and lstMd cdlst give "artct lm-n smd
		// cdlst". The sosl class is added only while the cultivar input is active and has entries.
		builder.AddAttribute(2, "class", "artct "
			+ (LMode == LangMd.lat ? "lm-n" : "lm-de") + " "
			+ (selMd == SelMd.Multi ? "mmd" : "smd") + " "
			+ ((edSorte && lstSo?.Count > 0) ? "sosl" : "") + " "
			+ (lstMd == LstMd.no ? "nolst" : lstMd.ToString()));

		if (Title != null)
		{
			builder.OpenElement(3, "label");
			builder.AddAttribute(4, "style", "position:absolute;font-size:.75rem;right:0;padding:0 .3rem;line-height:1rem;border-radius:.3rem;background-color:var(--bs-gray-200);");
			builder.AddContent(5, Title);
			builder.CloseElement();
		}

		builder.OpenElement(6, "div");
		// Tiles and the edit bar need a list. With lstSel null, only the container and the overlay
		// can render.
		if (lstSel != null)
		{
			// selected items
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "itm-ct");
			if (lstSel.Count > 0)
			{
				// In Single mode the upper bound is 1, so only the first element is shown. The
				// Count check above keeps that index valid on an empty list.
				for (int i = 0; i < (selMd == SelMd.Multi ? lstSel.Count : 1); i++)
				{
					BFArt itm = lstSel[i];
					string cid = itm.sid;
					builder.OpenElement(9, "div");
					// Compared against itmSel so the highlighted tile gets the sel class.
					builder.AddAttribute(10, "class", "aitm " + (itmSel == cid ? "sel" : ""));
					builder.AddAttribute(11, "tabindex", "0");
					// Both plain click and context menu go to OnArtItmClick; highlighting happens
					// only with Shift or context menu in Multi mode.
					builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnArtItmClick(e, cid, false)));
					builder.AddAttribute(13, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnArtItmClick(e, cid, true)));
					builder.OpenElement(14, "div");
					builder.OpenElement(15, "div");
					builder.AddContent(16, itm.GNm);
					builder.CloseElement();
					builder.AddMarkupContent(17, "\r\n\t\t\t\t\t\t\t");
					builder.OpenElement(18, "div");
					builder.AddAttribute(19, "class", "spn");
					builder.OpenElement(20, "i");
					builder.AddContent(21, itm.Gatt);
					builder.AddContent(22, " ");
					builder.AddContent(23, itm.Art);
					builder.CloseElement();
					builder.CloseElement();
					// A record's own So wins over the cultivar picked in the input.
					if (selMd == SelMd.Single && (itm.So != null || selOS != null))
					{
						builder.OpenElement(24, "div");
						builder.AddAttribute(25, "class", "sonm");
						builder.OpenElement(26, "i");
						builder.AddContent(27, "‘");
						builder.AddContent(28, itm.So ?? selOS?.gnm);
						builder.AddContent(29, "’");
						builder.CloseElement();
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.CloseElement();
				}
			}
			else
			{
				// Shown in place of tiles when the list is empty.
				builder.OpenComponent<FBarNoFlt>(30);
				builder.CloseComponent();
			}
			builder.CloseElement();

			if (IsEdit)
			{
				// edit bar
				builder.OpenElement(31, "div");
				builder.AddAttribute(32, "class", "edbar");
				builder.OpenElement(33, "div");
				builder.AddAttribute(34, "class", "btn-group-vertical btn-group-sm");

				builder.OpenElement(35, "button");
				builder.AddAttribute(36, "class", "btn btn-primary");
				builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectBtnClick(0)));
				builder.OpenElement(38, "i");
				// Open container: check icon when a record is resolved, otherwise a cross. Closed
				// container: plus in Multi mode, open icon in Single mode. The same button
				// confirms and toggles.
				builder.AddAttribute(39, "class", "bi " + (ctdClass == "show"
					? (resId != null ? "bi-check-lg" : "bi-x-lg")
					: (selMd == SelMd.Multi ? "bi-plus-lg" : "bi-box-arrow-up-right")));
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(40, "\t\t\r\n\t\t\t\t\t");

				builder.OpenElement(41, "button");
				// The language toggle is only visible while the container is open.
				builder.AddAttribute(42, "class", "btn btn-secondary " + (ctdClass == "show" ? "" : "d-none"));
				builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeLangMdClick));
				builder.AddMarkupContent(44, "<i class=\"bi bi-arrow-left-right\"></i>");
				builder.CloseElement();

				if (ctdClass != "show")
				{
					builder.OpenElement(45, "button");
					// Delete is disabled in form mode until a tile is highlighted; without a
					// highlight OnDelClick clears the whole list.
					builder.AddAttribute(46, "class", "btn btn-secondary " + (itmSel != null || !FormMD ? "" : "disabled"));
					builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelClick));
					builder.AddMarkupContent(48, "<i class=\"bi bi-trash3\"></i>");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}
		}

		builder.OpenComponent<AuthorizeView>(49);
		builder.AddAttribute(50, "Authorized", (RenderFragment<AuthenticationState>)(context => b2 =>
		{
			// Marker shown to authorized users only when offline and outside form mode.
			if (!bIsOnl && !FormMD)
			{
				b2.AddMarkupContent(51, "<div class=\"position-absolute\">flix</div>");
			}
		}));
		builder.CloseComponent();
		builder.CloseElement();

		if (IsEdit)
		{
			// container dropdown
			builder.OpenElement(52, "div");
			builder.AddAttribute(53, "class", "ctd " + ctdClass);
			// Overflow stays hidden until OnSelectBtnClick sets bCtOFlow 800 ms after opening, so
			// dropdowns can only spill out of the container after that delay.
			builder.AddAttribute(54, "style", bCtOFlow ? "" : "overflow:hidden;");
			builder.OpenElement(55, "div");

			if (LMode == LangMd.lat)
			{
				// Genus candidates: a case-insensitive substring match on Gatt when text is
				// present, otherwise all of flst, passed in both cases through the growth-form
				// filter ChkWlfk.
				IEnumerable<BFArt> gsel = flst == null ? null
					: inpGen.Length > 0
						? flst.Where(p => p.Gatt.Contains(inpGen, StringComparison.CurrentCultureIgnoreCase) && ChkWlfk(p))
						: flst.Where(p => ChkWlfk(p));
				// Distinct and sorted, so each genus appears once even though flst has one record
				// per species.
				List<string> glst = gsel?.Select(p => p.Gatt).Distinct().OrderBy(p => p).ToList();
				// The resolved record is looked up again here to decide whether the species input
				// should be disabled.
				BFArt sres = (resId != null && flst != null) ? flst.FirstOrDefault(p => p.sid == resId) : null;
				// For example, typed "ac" with genera Acer and Actinidia in flst gives glst [Acer,
				// Actinidia], so Tab completes to Acer.
				fgen = (glst != null && glst.Count > 0) ? glst.First() : null;

				// gen
				builder.OpenElement(56, "div");
				builder.AddAttribute(57, "class", (FormMD ? "dropdown" : "dropup") + " acddown");
				builder.OpenElement(58, "input");
				builder.AddAttribute(59, "id", "inpGen");
				builder.AddAttribute(60, "class", "dropdown-toggle form-control");
				builder.AddAttribute(61, "type", "text");
				builder.AddAttribute(62, "role", "button");
				builder.AddAttribute(63, "data-bs-toggle", "dropdown");
				builder.AddAttribute(64, "aria-expanded", "false");
				builder.AddAttribute(65, "data-bs-display", FormMD ? "static" : "dynamic");
				builder.AddAttribute(66, "aria-haspopup", "true");
				builder.AddAttribute(67, "placeholder", "Genus");
				builder.AddAttribute(68, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnInputKeyUp(e, 1)));
				builder.AddAttribute(69, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnInputKeyDown(e, 1)));
				builder.AddAttribute(70, "autocomplete", "off");
				builder.AddAttribute(71, "autocorrect", "false");
				builder.AddAttribute(72, "spellcheck", "false");
				builder.AddAttribute(73, "value", BindConverter.FormatValue(inpGen));
				// CreateBinder writes each input event into inpGen; SetUpdatesAttributeName tells
				// the renderer that the value attribute is kept in step by that binder.
				builder.AddAttribute(74, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => inpGen = v, inpGen));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
				builder.AddMarkupContent(75, " \r\n\t\t\t\t\t\t");
				builder.OpenElement(76, "ul");
				// The menu is hidden when nothing matches, so an empty list never pops up.
				builder.AddAttribute(77, "class", "dropdown-menu dropdown-menu-dark " + ((glst == null || glst.Count < 1) ? "d-none" : ""));
				builder.AddAttribute(78, "role", "menu");
				builder.AddAttribute(79, "tabindex", "0");
				builder.AddAttribute(80, "aria-labelledby", "inpGen");
				if (glst != null)
				{
					foreach (string snm in glst)
					{
						RenderDropItem(builder, 81, 1, snm, false);
					}
				}
				builder.CloseElement();
				builder.AddMarkupContent(88, "\r\n\t\t\t\t\t\t");
				RenderClearBtn(builder, 89, 1);
				builder.CloseElement();

				// spe
				builder.OpenElement(95, "div");
				// Hidden when a genus-only record was resolved and no species text exists.
				builder.AddAttribute(96, "class", "dropdown acddown " + ((resId != null && inpSpe.Length < 1) ? "d-none" : ""));
				builder.OpenElement(97, "input");
				builder.AddAttribute(98, "id", "inpSpe");
				builder.AddAttribute(99, "class", "dropdown-toggle " + (inpGenValid ? "" : "disabled") + " form-control");
				builder.AddAttribute(100, "type", "text");
				builder.AddAttribute(101, "role", "button");
				builder.AddAttribute(102, "data-bs-toggle", "dropdown");
				// Disabled while the genus is invalid or the resolved record has no species; adDis
				// adds the disabled attribute, null adds nothing.
				builder.AddMultipleAttributes(103, (inpGenValid && !(sres != null && sres.Art == null)) ? null : adDis);
				builder.AddAttribute(104, "data-bs-display", FormMD ? "static" : "dynamic");
				builder.AddAttribute(105, "aria-expanded", "false");
				builder.AddAttribute(106, "aria-haspopup", "true");
				builder.AddAttribute(107, "placeholder", "Spezies");
				builder.AddAttribute(108, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnInputKeyUp(e, 2)));
				builder.AddAttribute(109, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnInputKeyDown(e, 2)));
				builder.AddAttribute(110, "autocomplete", "off");
				builder.AddAttribute(111, "autocorrect", "false");
				builder.AddAttribute(112, "spellcheck", "false");
				builder.AddAttribute(113, "value", BindConverter.FormatValue(inpSpe));
				builder.AddAttribute(114, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => inpSpe = v, inpSpe));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
				builder.AddMarkupContent(115, "\r\n\t\t\t\t\t\t");
				builder.OpenElement(116, "ul");
				// showSpe is cleared by UpdF when the typed species text matches nothing, which
				// hides an empty menu.
				builder.AddAttribute(117, "class", "dropdown-menu dropdown-menu-dark " + (showSpe ? "" : "d-none"));
				builder.AddAttribute(118, "role", "menu");
				builder.AddAttribute(119, "tabindex", "0");
				builder.AddAttribute(120, "aria-labelledby", "inpSpe");
				if (inpGenValid)
				{
					// Reuses gsel, then requires the exact genus. With species text it keeps
					// records whose Art contains it; without text it keeps one record per Art,
					// which can include a null Art.
					IEnumerable<BFArt> ssel = inpSpe.Length > 0
						? gsel.Where(p => p.Gatt.Equals(inpGen, StringComparison.CurrentCultureIgnoreCase)
							&& p.Art != null && p.Art.Contains(inpSpe, StringComparison.CurrentCultureIgnoreCase))
						: gsel.Where(p => p.Gatt.Equals(inpGen, StringComparison.CurrentCultureIgnoreCase)).DistinctBy(p => p.Art);
					// Distinct again because the text branch above does not dedupe by Art.
					List<string> slst = ssel.Select(p => p.Art).Distinct().OrderBy(p => p).ToList();
					fspe = slst.Count > 0 ? slst.First() : null;
					foreach (string spnm in slst)
					{
						RenderDropItem(builder, 121, 2, spnm, false);
					}
				}
				builder.CloseElement();
				builder.AddMarkupContent(128, "\r\n\t\t\t\t\t\t");
				RenderClearBtn(builder, 129, 2);
				builder.CloseElement();
			}
			else
			{
				// ger name
				builder.OpenElement(135, "div");
				builder.AddAttribute(136, "class", "dropdown acddown");
				builder.OpenElement(137, "input");
				builder.AddAttribute(138, "id", "inpGNm");
				builder.AddAttribute(139, "class", "dropdown-toggle form-control");
				builder.AddAttribute(140, "type", "text");
				builder.AddAttribute(141, "role", "button");
				builder.AddAttribute(142, "data-bs-toggle", "dropdown");
				builder.AddAttribute(143, "data-bs-display", FormMD ? "static" : "dynamic");
				builder.AddAttribute(144, "aria-expanded", "false");
				builder.AddAttribute(145, "aria-haspopup", "true");
				builder.AddAttribute(146, "placeholder", "Gebrauchsname");
				builder.AddAttribute(147, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnInputKeyUp(e, 5)));
				builder.AddAttribute(148, "autocomplete", "off");
				builder.AddAttribute(149, "autocorrect", "false");
				builder.AddAttribute(150, "spellcheck", "false");
				builder.AddAttribute(151, "value", BindConverter.FormatValue(inpGNm));
				builder.AddAttribute(152, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => inpGNm = v, inpGNm));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
				builder.AddMarkupContent(153, "\r\n\t\t\t\t\t\t");
				builder.OpenElement(154, "ul");
				builder.AddAttribute(155, "class", "dropdown-menu dropdown-menu-dark");
				builder.AddAttribute(156, "role", "menu");
				builder.AddAttribute(157, "tabindex", "0");
				builder.AddAttribute(158, "aria-labelledby", "inpGNm");
				if (flst != null)
				{
					// Records without a common name are skipped; the rest go through ChkWlfk like
					// the genus list.
					IEnumerable<BFArt> nsel = inpGNm.Length > 0
						? flst.Where(p => p.GNm != null && p.GNm.Contains(inpGNm, StringComparison.CurrentCultureIgnoreCase) && ChkWlfk(p))
						: flst.Where(p => p.GNm != null && ChkWlfk(p));
					foreach (string snm in nsel.Select(p => p.GNm).Distinct().OrderBy(p => p).ToList())
					{
						RenderDropItem(builder, 159, 5, snm, false);
					}
				}
				builder.CloseElement();
				builder.AddMarkupContent(166, "\r\n\t\t\t\t\t\t");
				RenderClearBtn(builder, 167, 5);
				builder.CloseElement();
			}

			builder.OpenElement(173, "div");
			builder.AddAttribute(174, "class", "ctlst");

			// kat / filter
			builder.OpenElement(175, "div");
			builder.AddAttribute(176, "id", "selKat");
			builder.AddAttribute(177, "class", "dropdown position-static d-flex");
			builder.OpenElement(178, "button");
			builder.AddAttribute(179, "class", "btn btn-sm btn-secondary dropdown-toggle");
			builder.AddAttribute(180, "role", "button");
			builder.AddAttribute(181, "data-bs-toggle", "dropdown");
			builder.AddAttribute(182, "data-bs-display", FormMD ? "static" : "dynamic");
			builder.AddAttribute(183, "aria-expanded", "false");
			builder.AddAttribute(184, "aria-haspopup", "true");
			// A plain string attribute, so the browser runs it as inline script; it does not go
			// through a Blazor event.
			builder.AddAttribute(185, "onkeydown", "bfapp.bfCt.onCtdSelKeyDown()");
			builder.AddMarkupContent(186, "<i class=\"bi bi-funnel\"></i>");
			builder.CloseElement();
			builder.AddMarkupContent(187, "\r\n\t\t\t\t\t\t");
			builder.OpenElement(188, "ul");
			builder.AddAttribute(189, "class", "dropdown-menu dropdown-menu-end dropdown-menu-dark");
			builder.AddAttribute(190, "role", "menu");
			builder.AddAttribute(191, "tabindex", "0");
			// Each region gets its own sequence base so the helper can be called several times.
			// Unchecking a category passes the category value halved to cKat through
			// OnCurKatChange.
			RenderFltOpt(builder, 192, "ipKIndEx", "Heimische Erw.", "Weitere", cKat >= SPKat.IndEx, e => OnCurKatChange(e, SPKat.IndEx));
			builder.AddMarkupContent(203, "\r\n\t\t\t\t\t\t\t");
			RenderFltOpt(builder, 204, "ipKRa", "Raritäten", "Seltene", cKat >= SPKat.Rare, e => OnCurKatChange(e, SPKat.Rare));
			builder.AddMarkupContent(215, "\r\n\t\t\t\t\t\t\t");
			RenderFltOpt(builder, 216, "ipKExot", "Exoten", "Exoten", cKat >= SPKat.Exotic, e => OnCurKatChange(e, SPKat.Exotic));
			builder.AddMarkupContent(227, "\r\n\t\t\t\t\t\t\t");
			builder.AddMarkupContent(228, "<li><div class=\"dropdown-divider\"></div></li>\r\n\t\t\t\t\t\t\t");
			// Checked means the conifer filter is off, which is why the flag is negated.
			RenderFltOpt(builder, 229, "ipBKon", "Koniferen", "Konifere Arten", !FltKonif, e => OnExOptChange(e, 0));
			builder.AddMarkupContent(240, "\r\n\t\t\t\t\t\t\t");
			RenderFltOpt(builder, 241, "ipBShrub", "Strauchige", "Strauchige", !FltShrub, e => OnExOptChange(e, 1));
			builder.CloseElement();
			builder.CloseElement();

			// The cultivar input needs both cultivars to choose from and a resolved record they
			// belong to.
			if (edSorte && resId != null)
			{
				// sorte
				builder.OpenElement(252, "div");
				builder.AddAttribute(253, "class", (FormMD ? "dropdown" : "dropup") + " acddown");
				builder.OpenElement(254, "input");
				builder.AddAttribute(255, "id", "inpSorte");
				builder.AddAttribute(256, "class", "dropdown-toggle form-control");
				builder.AddAttribute(257, "type", "text");
				builder.AddAttribute(258, "role", "button");
				builder.AddAttribute(259, "data-bs-toggle", "dropdown");
				builder.AddAttribute(260, "aria-expanded", "false");
				builder.AddAttribute(261, "data-bs-display", FormMD ? "static" : "dynamic");
				builder.AddAttribute(262, "aria-haspopup", "true");
				builder.AddAttribute(263, "placeholder", "Varietät/Sorte");
				builder.AddAttribute(264, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnInputKeyUp(e, 10)));
				builder.AddAttribute(265, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnInputKeyDown(e, 10)));
				builder.AddAttribute(266, "autocomplete", "off");
				builder.AddAttribute(267, "spellcheck", "false");
				builder.AddAttribute(268, "value", BindConverter.FormatValue(inpSo));
				builder.AddAttribute(269, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => inpSo = v, inpSo));
				builder.SetUpdatesAttributeName("value");
				builder.CloseElement();
				builder.AddMarkupContent(270, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(271, "ul");
				builder.AddAttribute(272, "class", "dropdown-menu dropdown-menu-end dropdown-menu-dark");
				builder.AddAttribute(273, "role", "menu");
				builder.AddAttribute(274, "tabindex", "0");
				// Blank or whitespace-only input lists all cultivars; otherwise a case-insensitive
				// substring match on gnm.
				IEnumerable<BFCtv> osel = inpSo.Trim().Length <= 0
					? lstSo
					: lstSo.Where(p => p.gnm != null && p.gnm.Contains(inpSo, StringComparison.CurrentCultureIgnoreCase));
				// Entries without a name are dropped after sorting; the sort key maps null to an
				// empty string so ordering does not fail.
				foreach (BFCtv so in osel.OrderBy(p => p.gnm != null ? p.gnm : "").Where(p => p.gnm != null))
				{
					// wrap is true here, so the name sits in a div that the inline CSS can cut
					// with an ellipsis.
					RenderDropItem(builder, 275, 10, so.gnm, true);
				}
				builder.CloseElement();
				builder.AddMarkupContent(283, "\r\n\t\t\t\t\t\t\t");
				RenderClearBtn(builder, 284, 10);
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.CloseElement();

		builder.AddMarkupContent(290, "\r\n");
		builder.OpenElement(291, "div");
		builder.AddAttribute(292, "id", "PopDrop");
		// Covers the area behind the open container so a click outside closes it.
		builder.AddAttribute(293, "class", hideDrop ? "d-none" : "position-absolute d-block");
		builder.AddAttribute(294, "style", "top: 0;height: 100%;background-color:rgba(255,255,255,.4);");
		// Source 1 closes the container without taking over the resolved record.
		builder.AddAttribute(295, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectBtnClick(1)));
		builder.CloseElement();
	}

	// dropdown menu item
	private void RenderDropItem(RenderTreeBuilder builder, int seq, int iip, string snm, bool wrap)
	{
		// The region restarts sequence numbers at 0, so the same helper can run inside loops and
		// at several call sites without frame sequences colliding.
		builder.OpenRegion(seq);
		builder.OpenElement(0, "li");
		builder.OpenElement(1, "a");
		builder.AddAttribute(2, "class", "dropdown-item");
		builder.AddAttribute(3, "href", "javascript:void(0)");
		// snm and iip are captured per item, so each entry reports its own text and source input
		// to OnCtItemSelect.
		builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCtItemSelect(iip, snm)));
		// Default handling is prevented so the javascript:void link never navigates.
		builder.AddEventPreventDefaultAttribute(5, "onclick", true);
		if (wrap)
		{
			builder.OpenElement(6, "div");
			builder.AddContent(7, snm);
			builder.CloseElement();
		}
		else
		{
			builder.AddContent(8, snm);
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}

	// clear input button
	private void RenderClearBtn(RenderTreeBuilder builder, int seq, int iip)
	{
		// iip names the input to clear: 1 genus, 2 species, 5 common name, 10 cultivar, the same
		// codes used by UpdF.
		builder.OpenRegion(seq);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "btn-x");
		builder.OpenElement(2, "button");
		builder.AddAttribute(3, "class", "btn");
		builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClearInputClick(iip)));
		builder.AddMarkupContent(5, "<i class=\"bi bi-x-lg\"></i>");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}

	// filter checkbox in kat menu
	private void RenderFltOpt(RenderTreeBuilder builder, int seq, string id, string aria, string label, bool chk, Func<ChangeEventArgs, Task> onChg)
	{
		builder.OpenRegion(seq);
		builder.OpenElement(0, "li");
		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "class", "dropdown-item");
		builder.OpenElement(3, "input");
		builder.AddAttribute(4, "id", id);
		builder.AddAttribute(5, "class", "form-check-input");
		builder.AddAttribute(6, "type", "checkbox");
		builder.AddAttribute(7, "aria-label", aria);
		builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChg));
		// The static dictionaries set or remove checked depending on chk.
		builder.AddMultipleAttributes(9, chk ? adChk : adUnChk);
		builder.CloseElement();
		builder.OpenElement(10, "label");
		builder.AddAttribute(11, "for", id);
		builder.AddContent(12, label);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}

	// growth form within shrub filter
	protected bool ChkWlfk(BFArt p)
	{
		// Records without a growth-form value always pass the filter.
		if (p.wlfk == null)
		{
			return true;
		}
		int wl = p.wlfk.Value;
		// Subtracting the value shifted right and then left by 12 keeps only its low 12 bits. For
		// example wl 4098 gives 2, which fails with FltShrub on (limit 1) and passes with it off
		// (limit 8).
		return wl - (wl >> 12 << 12) <= (FltShrub ? 1 : 8);
	}

	/// <summary>
	/// OnKatChanged is called without await, so loading continues after init and renders through
	/// its own StateHasChanged.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		Console.WriteLine("ArtSel control loading");
		if (IsEdit)
		{
			OnKatChanged();
		}
		// The handler is attached here and removed in Dispose.
		_net.StateChanged += OnlineChanged;
	}

	/// <summary>
	/// Detaches the handler so the service no longer calls into a removed component.
	/// </summary>
	public void Dispose()
	{
		_net.StateChanged -= OnlineChanged;
	}

	// Art/sel item clicked
	protected  async Task OnArtItmClick(MouseEventArgs e, string csid, bool ctxC=false)
	{
		// Plain clicks and all clicks in Single mode do nothing; only Shift-click or context menu
		// in Multi mode toggles the highlight.
		if ((e.ShiftKey || ctxC) && selMd == SelMd.Multi)
		{
			Console.WriteLine("onArtItm Click");
			// Clicking the highlighted tile again removes the highlight.
			if (itmSel == csid)
			{ itmSel = null; } else { itmSel = csid; }

			StateHasChanged();
		}
	}

	protected async Task OnArtItmCtx()
	{
		Console.WriteLine("Art Itm Context M");
	}

	protected async Task OnChangeLangMdClick()
	{
		// The container is closed and rendered once before the mode flips, so the open state is
		// rebuilt with the inputs of the other language.
		ctdClass = ""; StateHasChanged();
		if (LMode == LangMd.lat)
		{
			LMode = LangMd.ger;
		} else
		{
			LMode = LangMd.lat;
		}
		ctdClass = "show";
		StateHasChanged();
        // UpdInputs runs without being awaited so this handler returns at once; it waits 50 ms
        // before filling the new inputs.
        _ = Task.Run(async () =>
        {
			await UpdInputs();
        });
	}

	/// <summary>
	/// Moves the resolved record into the inputs of the current language mode, or clears the other
	/// mode's inputs when nothing is resolved.
	/// </summary>
	protected async Task UpdInputs()
	{
		await Task.Delay(50);
		if (resId != null)
		{
			// flst must be loaded here, since resId always comes from a flst lookup.
			BFArt sa = flst.FirstOrDefault(p => p.sid == resId);
			if (sa != null)
			{
				if (LMode == LangMd.ger)
				{
					inpGNm = sa.GNm ?? "";
					UpdF(5);
				}
				else
				{
					inpGen = sa.Gatt;
					inpSpe = sa.Art ?? "";
					// A record with a species re-resolves through the species path (2); a
					// genus-only record goes through the genus path (1).
					UpdF((sa.Art?.Length > 0) ? 2 : 1);
				}
			}
		}
		else if (LMode == LangMd.ger)
		{
			inpGen = "";
			inpSpe = "";
		}
		else if (LMode == LangMd.lat)
		{
			inpGNm = "";
		}
   }

	/// <summary>
	/// src 0 comes from the confirm button and toggles the container; any src above 0 only closes
	/// it. Both paths then reset all inputs.
	/// </summary>
	protected async Task OnSelectBtnClick(int src = 0)
	{
		// The overlay passes 1. The closed state then makes the later lstSel check short-circuit,
		// so this path works even when lstSel is null.
		if (src > 0)
		{
			ctdClass = "";
		}
		else
		{
			/*
			 * Auswahl von der Liste übernehmen
			 */
			if (resId != null)
			{
				if (selMd == SelMd.Multi)
				{
					// First throws if resId is no longer in flst; resId always comes from a lookup
					// in flst.
					lstSel.Add(flst.First(p => p.sid == resId));
				}
				else
				{
					// Single mode shows only lstSel[0], so the new record goes in front.
					lstSel.Insert(0, flst.First(p => p.sid == resId));
				}

				if (resOS != null)
				{
					// The cultivar is looked up again from the service by resOS. It is cleared
					// when it does not belong to the confirmed species.
					selOS = (await _pts.GetSortenBySpe(resId))?.FirstOrDefault(p => p.sid == resOS);
				} else
				{
					selOS = null;
				}
				// Fired without await; the parent is notified after lstSel and selOS are updated.
				OnSelChanged.InvokeAsync();
			}

			// Confirming while open closes the container; confirming while closed opens it.
			ctdClass = ctdClass == "show" ? "" : "show";
		}


		// Every open or close starts from empty inputs and no cultivars.
		resId = null;
		inpGen = "";
		inpGNm = "";
		inpSpe = "";
		inpSo = "";
		lstSo = null;
		edSorte = false;


		// When opening in Single mode with an existing selection, the inputs are prefilled from it
		// so the user edits the current choice.
		if (ctdClass.Length > 0 && selMd == SelMd.Single && lstSel.Count > 0)
		{
			BFArt fsel = lstSel.First();

			// The current selection may come from a category that is not loaded. It is added to
			// flst so later lookups by resId, such as First() above and UpdInputs, can find it. Before
			// the catalogue is there, flst starts with it alone.
			flst ??= new List<BFArt>();
			if (flst.FirstOrDefault(p => p.sid == fsel.sid) == null)
			{
				flst.Add(fsel);
			}

			if (LMode == LangMd.lat)
			{
				inpGNm = "";
				inpGen = fsel.Gatt;
				inpSpe = fsel.Art ?? "";
				// Only a record with a species makes the genus valid, which enables the species
				// input.
				if (fsel.Art != null)
				{ inpGenValid = true; }
				else { inpGenValid = false; }
			} else if (LMode == LangMd.ger)
			{
				inpGNm = fsel.GNm ?? "";
				inpGen = "";
				inpSpe = "";
			}

			// The prefilled record counts as resolved, so confirming again without changes commits
			// it again.
			resId = fsel.sid;
		}

		// The overlay is shown exactly while the container is open.
		hideDrop = ctdClass.Length <= 0;        // click outside divs to close ledit
		if (ctdClass.Length > 0)
		{
			// Runs off the handler so the container can open first; the delay lets it finish
			// opening before overflow is allowed.
			_ = Task.Run(async () =>
			{ await Task.Delay(800);
				bCtOFlow = true;StateHasChanged();
			});
		} else
		{
			bCtOFlow = false;
		}
		StateHasChanged();
	}

	/*
	 *  Events
	 */
	/********************	cat		**********************/

	protected async Task OnCurKatChange(ChangeEventArgs e, SPKat spk)
	{
		Console.WriteLine("chkCh:: " + e.Value);
		// Checked sets cKat to this category, unchecked to the category value halved as an int,
		// and a null value to Follaceous. OnKatChanged is not awaited.
		cKat = (e.Value != null) ? ((bool)e.Value ? (spk) : (SPKat)((int)spk / 2)) : SPKat.Follaceous;
		OnKatChanged();
	}

	/********************	arten		**********************/

	// konifer arten
	protected async Task OnExOptChange(ChangeEventArgs e, int iopt)
	{
		// iopt 0 is the conifer checkbox and reloads the list; 1 is the shrub checkbox, which
		// needs no reload because ChkWlfk is applied during rendering.
		if (iopt < 1)
		{
			// A missing value counts as unchecked, which turns the conifer filter on.
			FltKonif = !(bool)(e.Value ?? false);
													// filter for konifer
			OnKatChanged(true);         // spek bereits populated
		}
		else
		{
			FltShrub = !(bool)(e.Value ?? false);
		}
	}

	/// <summary>
	/// Rebuilds flst for cKat with the conifer filter applied and resets the resolved record and
	/// the inputs.
	/// </summary>
	protected async Task OnKatChanged(bool rsL = false)
	{
		// The lower categories, which the menu shows as checked, are loaded first: the cache joins them.
		for (var k = SPKat.IndEx; k < cKat; k = (SPKat)((int)k * 2)) await _pts.GetSpeByKat(k);
		// A null result leaves flst and the inputs as they were and only re-renders.
		var lrs = await _pts.GetSpeByKat(cKat);

		if (lrs != null)
		{
			IList<BFBFam> btl = null;
			// The family table is fetched only when the conifer filter needs it.
			if (FltKonif)
			{
				btl = await _pts.GetBFamAll();
			}
			flst = !FltKonif ? lrs : lrs.Where(p => {
				BFBFam fm = btl?.FirstOrDefault(q => q.fid == p.bf);
				// Records whose family is not found are kept; the record with sid "S1" is kept
				// even when its family is marked bkf.
				return !(fm?.bkf ?? false) || p.sid == "S1";
			}).ToList();


			resId = null; inpGen = ""; inpGNm = ""; inpSpe = "";
		}
		StateHasChanged();
	}


	/// <summary>
	/// Handles only Tab: it moves focus between inputs or completes the typed text to the first
	/// candidate.
	/// </summary>
	protected async Task OnInputKeyDown(KeyboardEventArgs e, int iip)
	{
		if (e.Key == "Tab")
		{
			// This check comes before the Shift test, so a valid genus also sends Shift+Tab to the
			// species input. From species it moves to the cultivar input and opens its dropdown.
			if ((iip == 1 && inpGenValid) || (iip == 2 && edSorte))
			{ await _js.InvokeVoidAsync("bfapp.bfCt.setElFocus", iip == 1 ? "#inpSpe" : "#inpSorte" , 0);
				if (iip == 2)
				{
					_js.InvokeVoidAsync("bfapp.bfCt.showDropDown", ".artct > .ctd > div > .ctlst > .acddown", ".artct .ctd > div > :first-child");
				}
				return;
			}

		}

		if (e.Key == "Tab")
		{
			// Shift+Tab from species goes back to genus, and from cultivar back to species.
			if (e.ShiftKey && (iip == 2 || iip == 10))
			{
				await _js.InvokeVoidAsync("bfapp.bfCt.setElFocus", iip == 2 ? "#inpGen" : "#inpSpe", 0);
				return;
			}

            BFArt sa = null;
            if (iip == 1 && fgen != null)
            {
                // Completes to fgen, the first genus shown in the menu. Focus then goes to species
                // unless showSpe was cleared.
                sa = flst.FirstOrDefault(p => p.Gatt.Equals(fgen, StringComparison.CurrentCultureIgnoreCase));
                if (sa != null)
                {
                    inpGen = sa.Gatt;
                    await UpdF(iip);
                    _js.InvokeVoidAsync("bfapp.bfCt.setElFocus", showSpe ? "#inpSpe" : "#inpGen", 0);
                }
            } else if (iip == 2 && fspe != null)
            {
                // The species match uses plain Equals, so it is case-sensitive, unlike the other
                // lookups.
                sa = flst.FirstOrDefault(p => p.Gatt.Equals(inpGen, StringComparison.CurrentCultureIgnoreCase) && p.Art != null && p.Art.Equals(fspe));
                if (sa != null)
                {
                    inpSpe = sa.Art;
                    UpdF(iip);
                }
            }
            else if (iip == 10 && lstSo != null)
            {
				// The cultivar completes to the first entry whose name contains the typed text, in
				// lstSo order.
				BFCtv bso = lstSo.FirstOrDefault(p => p.gnm != null && p.gnm.Contains(inpSo, StringComparison.CurrentCultureIgnoreCase));
				if (bso != null)
				{
					inpSo = bso.gnm;
					UpdF(iip);
				}
			}
        }
    }

    protected async Task OnInputKeyUp(KeyboardEventArgs e, int iip)
	{
		Console.WriteLine("KEY:: " + e.Key + " - " + iip + "- inpGen: " + inpGen);
		// Keys that do not change the text are ignored so they do not reset the match.
		if (e.Key == "Shift" || e.Key == "Home" || e.Key == "End") {
			return;
        }
		// The arrow key follows the menu direction: down for dropdown in form mode, up for dropup
		// otherwise.
		if ((e.Key == "ArrowDown" & FormMD) || (e.Key == "ArrowUp" & !FormMD))
		{
            await _js.InvokeVoidAsync("bfapp.bfCt.openInputDropDown");
			return;
		}

		// Any other key re-resolves the input; UpdF is not awaited but ends with its own
		// StateHasChanged.
		UpdF(iip);
	}

	// update inputs
	protected async Task UpdF(int iip)
	{
        // iip selects the input to resolve: 1 genus, 2 species, 5 common name, 10 cultivar. Each
        // branch sets or clears resId according to whether the text matches exactly.
        IEnumerable<BFArt> rs = null;

        if (iip == 1)
		{
			// gen
			rs = flst.Where(p => p.Gatt != null ? p.Gatt.Equals(inpGen, StringComparison.CurrentCultureIgnoreCase) : false);
			// Every record of the genus matches, one per species, so ctrs can be above 1 for a
			// valid genus.
			int ctrs = rs.Count();
            if (ctrs > 0)
			{
				// The input is rewritten with the stored casing, so "acer" becomes "Acer".
				inpGen = rs.First().Gatt;
				inpGenValid = true;
				
				// A genus with a single record and no species is itself the result.
				if (ctrs < 2 && rs.First().Art == null)
				{
					resId = rs.First().sid;
                }
				
				// Several records of the genus, all without species: their So names become
				// pseudo-cultivars so the user can choose among them, and the first record is
				// preselected.
				if (rs.All(p => p.Art == null) && ctrs > 1)        // so nehme   das erste. Die Liste wird vielleicht gefiltert
                {
                    List<BFCtv> vLst = new();
                    // Empty sid marks these entries as pseudo-cultivars; UpdF(10) then switches
                    // resId to aid instead of setting selOS.
                    foreach (BFArt i in rs) { vLst.Add(new() { sid="", aid=i.sid, gnm=i.So }); }
                    lstSo = vLst.OrderBy(p => p.gnm != null ? p.gnm : "").ToList();
					edSorte = true;
					resId = rs.First().sid;
					showSpe = false;
				}
			} else
			{
				// No exact genus: the list is reopened so the user can see the partial matches.
				showSpe = true;
				inpGenValid = false;
				resId = null;
				_ = _js.InvokeVoidAsync("bfapp.bfCt.openInputDropDown", true);
			}

            // Any genus change invalidates the species text.
            inpSpe = "";
        }
		else if (iip == 2)
		{
			// art
			BFArt ra = flst.FirstOrDefault(p => p.Gatt.Equals(inpGen, StringComparison.CurrentCultureIgnoreCase)
							&& p.Art != null ? p.Art.Equals(inpSpe, StringComparison.CurrentCultureIgnoreCase) : false);
			// Both genus and species must match exactly, ignoring case, before a record is
			// resolved.
			if (ra != null)
			{
                inpSpe = ra.Art;
				resId = ra.sid;
				// Cultivars load in the background, so this call returns before edSorte and lstSo
				// change.
				_ = Task.Run(async () => { return LoadSorten(resId); } );
			} else
			{
				// not found ---- contains?
				if (flst.Where(p => p.Gatt.Equals(inpGen, StringComparison.CurrentCultureIgnoreCase)
							&& p.Art != null ? p.Art.Contains(inpSpe, StringComparison.CurrentCultureIgnoreCase) : false).Count() > 0)  
				{
					// Partial species matches keep the menu shown and open; no partial match hides
					// it.
					showSpe = true; _ = _js.InvokeVoidAsync("bfapp.bfCt.openInputDropDown", true ); 
				}
				else { showSpe = false; }
				resId = null;
			}
        } else if (iip == 5)        // ger name
		{
			// The first record with that common name wins if several share it.
			BFArt rsa = flst.FirstOrDefault(p => p.GNm != null ? p.GNm.Equals(inpGNm, StringComparison.CurrentCultureIgnoreCase) : false);
			if (rsa != null)
			{
				inpGNm = rsa.GNm;
				resId = rsa.sid;
				_ = Task.Run(async () => { return LoadSorten(resId); } );
			} else
			{
				resId = null;
			}
		} else if (iip == 10)
		{
			// sorte
			BFCtv rsa = lstSo.FirstOrDefault(p => p.gnm != null && inpSo.Length > 0 ? p.gnm.Equals(inpSo, StringComparison.CurrentCultureIgnoreCase) : false);
			// Matches only on an exact name, and only when text was typed.
			if (rsa != null)
			{
				// A non-empty sid marks a real cultivar of the species.
				if (rsa.sid.Length > 0)
				{
					inpSo = rsa.gnm;
					selOS = rsa;
				} else
				{
					// einhemisch ... kann kein id finden   ?? 
					if (resId != rsa.aid)
					{
						// Picking a pseudo-cultivar changes the resolved record to the genus-only
						// record it came from.
						resId = rsa.aid;
						Console.WriteLine("changed resId by arten.sorte to " + resId);
					}
				}
			} else
			{
				// liste oeffnen wenn inpSo > 0
				if (lstSo.Where(p => p.gnm != null && inpSo.Trim().Length > 0 ? p.gnm.Contains(inpSo, StringComparison.CurrentCultureIgnoreCase) : false).Count() > 0)
					_ = _js.InvokeVoidAsync("bfapp.bfCt.openInputDropDown", true,599);

				// No exact cultivar: any earlier cultivar match is dropped.
				selOS = null;

			}
		}

		StateHasChanged();
    }

    /// <summary>
    /// With a tile highlighted only that record is removed; otherwise the whole list is cleared.
    /// Both paths notify the parent without awaiting.
    /// </summary>
    protected async Task OnDelClick()
    {
        if (itmSel != null)
        {
            BFArt rs = lstSel.FirstOrDefault(p => p.sid == itmSel);
            if (rs != null) { lstSel.Remove(rs); }
            itmSel = null;
            OnSelChanged.InvokeAsync();
        }
        else
        {
            lstSel.Clear();
            OnSelChanged.InvokeAsync();
        }
    }


    /// <summary>
    /// Shows or hides the cultivar input depending on whether the species has any cultivars.
    /// </summary>
    protected async Task LoadSorten(string sid)
	{
		soLoading = true; StateHasChanged();
		IList<BFCtv> ls = await _pts.GetSortenBySpe(sid);
		// A null result and an empty list are treated the same.
		if (ls != null ? ls.Count > 0 : false)
		{
			lstSo = ls;
			edSorte = true;
		} else
		{
			lstSo = null; edSorte = false;
		}
		soLoading = false; StateHasChanged();
	}

	// item selected - DropDow menu - setzen als value, updaten Suche UpdF(int iip)
	protected async Task OnCtItemSelect(int iip, string sgn)
	{
		// Puts the menu text into the matching input, then resolves it the same way as typed text.
		if (iip == 1)
		{
			// gen
			inpGen = sgn;
		} else if (iip == 2)
		{
			//art
			inpSpe = sgn;
		} else if (iip == 5)
		{
			//ger name
			inpGNm = sgn;
		} else if (iip == 10)
		{
			// sorte
			inpSo = sgn;
		}

		await UpdF(iip);
		Console.WriteLine("CLICKED " + sgn);
	}

	protected async Task OnClearInputClick(int iip)
	{
		// Each clear also drops everything that depends on that input: genus clears species,
		// cultivar and resId; species clears cultivar and resId; the cultivar clear keeps resId.
		if (iip == 1)
		{
			inpGen = "";
			inpSpe = "";
			inpSo = "";
			selOS = null;
			inpGenValid = false;
			resId = null;
		} else if (iip == 2)
		{
			inpSpe = "";
			inpSo = "";
			selOS = null;
			resId = null;
		} else if (iip == 5)
		{
			inpGNm = "";
			resId = null;
		} else if (iip == 10)
		{
			inpSo = "";
			selOS = null;
		}

		StateHasChanged();
    }

	/*
	 *  Events from Server
	 */
	protected void OnlineChanged(object snd, NetInfEventArgs e)
	{
		// Raised by the network service; re-renders so the offline marker updates.
		bIsOnl = e.IsOnl;
		StateHasChanged();
    }

}
