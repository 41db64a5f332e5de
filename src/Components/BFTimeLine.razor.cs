/*
 * Builds the whole view of a calendar timeline component frame by frame through a
 * RenderTreeBuilder. The view has a header with menus, a search box and mode buttons, then the
 * timeline container, then one panel below it. That panel is chosen from the component's state in
 * a fixed order: group selection first, then item edit or create, then exactly one selected item,
 * then several. A second page after it renders either an options view or a version history. Fields
 * such as curPg, lstSel, selMd, edMd, curItem, curGroup and the IsEditMd, IsNewMd and IsArchMd
 * flags drive every branch. Each EventCallback created here makes Blazor re-render the component
 * after its handler, so this method runs again with the new state.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Shared;
using Zalbezo.Client.Data;
using Zalbezo.Shared.BKat;
using Zalbezo.Client.UxS;

namespace Zalbezo.Client.Components
{
	public partial class BFTimeLine : ComponentBase
	{
		[Inject] IJSRuntime? JSRuntime { get; set; }
		[Inject] IHttpClientFactory? HttpClFctry { get; set; }
		[Inject] HttpClient? HttpCl { get; set; }
		[Inject] NavigationManager? NavMngr { get; set; }
		[Inject] AuthenticationStateProvider? AuthProv { get; set; }
		[Inject] UState? ust { get; set; }

		/// <summary>
		/// Blazor sets this parameter from the parent on every parent render, so a value written to
		/// it inside this component can be replaced by the parent's next render.
		/// </summary>
		[Parameter] public IList<IBFTLnDrop>? LGrpsCts { get; set; }

		/// <summary>
		/// Replaces the contact list used by the contact picker, the group member names and the
		/// staff checkboxes. A null argument becomes an empty list, and the two render differently:
		/// lstCt == null shows the loading spinner in the contact editor, while an empty list shows
		/// an empty dropdown. StateHasChanged is called at the end, so callers need not request a
		/// render themselves.
		/// </summary>
		public void SetLstCt(IList<BFCont> rLst)
		{
			if(rLst == null) lstCt = new List<BFCont>();
			else lstCt = rLst;
			// With CanLookup false the header renders no search box. JSIsLookupOn then sends the
			// stored CurSearch to the script, and it does so only when LookupOn is set and
			// CurSearch is non-null.
			if(!CanLookup) JSIsLookupOn();
			StateHasChanged();
		}

		/// <summary>
		/// The ValueTask returned by InvokeVoidAsync is discarded, so this method returns before
		/// the script has run, and errors raised by the call do not reach it. bfcal.FilterItems
		/// receives the raw CurSearch string.
		/// </summary>
		protected void JSIsLookupOn()
		{
			if (LookupOn && CurSearch != null) _js.InvokeVoidAsync("bfcal.FilterItems", CurSearch);
		}

		/// <summary>
		/// Two aliases for the injected UState. Both return the same instance as ust, so reading
		/// either one gives the same object.
		/// </summary>
		UState? spUsr => ust;
		UState? user => ust;

		/// <summary>
		/// Every call carries a constant sequence number. Blazor's diff pairs frames of the old and
		/// new render by these numbers, so each call site must keep its number. Calls inside loops
		/// reuse the same numbers on every pass, and the branches use separate ranges. Renumbering
		/// or reusing a number can make the diff match the wrong elements and lose DOM state such
		/// as typed input values.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			// An early return leaves the render tree empty. Everything below, including the
			// #visualization container, is removed from the DOM until ShowD is true again.
			if (!ShowD) return;

			__builder.OpenElement(0, "div");
			// The wrapper class is joined from independent flags with spaces, and empty pieces
			// only leave extra spaces. md-vw is set when something is selected outside edit and
			// new mode, and always in group selection. In group selection with edit or new,
			// md-edit appears twice, which changes nothing. Example: curPg 1, no mode active, two
			// items selected and no preCt give the classes subpg and md-vw.
			__builder.AddAttribute(1, "class", "tln-wrp " + (curPg == 1 ? "subpg" : "") + " " + (IsEditMd ? "md-edit" : "") + " " + (IsNewMd ? "md-new" : "") + " "
				+ ((lstSel.Count > 0 && !IsEditMd && !IsNewMd) || selMd == SelModes.grpSel ? "md-vw" : "") + " "
				+ (selMd == SelModes.grpSel && (IsEditMd || IsNewMd) ? "md-edit" : "") + " " + (preCt != null ? "psm" : ""));
			// Main page: header, timeline and the panel below it. The pgdetails block further down
			// is the second page. Both are always rendered, and the wrapper carries the subpg
			// class when curPg is 1.
			__builder.OpenElement(2, "div");
			__builder.AddAttribute(3, "class", "pgmain");
			// The main page renders the alert only while curPg is below 1, and the second page
			// renders its own at curPg == 1. Both capture into the same Alert field. For a curPg
			// of 2 or more, neither alert is rendered.
			if (curPg < 1)
			{
				__builder.OpenComponent<DlgAlert>(4);
				__builder.AddAttribute(5, "Justify", 2);
				__builder.AddComponentReferenceCapture(6, value => Alert = (DlgAlert)value);
				__builder.CloseComponent();
			}
			__builder.OpenElement(7, "div");
			// lkm and hst only change styling. The header content itself changes through the
			// IsArchMd and CanLookup branches below.
			__builder.AddAttribute(8, "class", "header " + (LookupOn ? "lkm" : "") + " " + (IsArchMd ? "hst" : ""));
			__builder.OpenElement(9, "div");
			__builder.AddAttribute(10, "class", "col-auto d-flex align-items-center");
			__builder.OpenElement(11, "div");
			__builder.AddAttribute(12, "class", "dropdown");
			// The calendar button opens its menu through Bootstrap's data-bs-toggle attribute
			// alone, with no Blazor handler attached.
			__builder.AddMarkupContent(13, "<button class=\"btn dropdown-toggle\" type=\"button\" data-bs-toggle=\"dropdown\" data-bs-offset=\"[-6,-3]\"><i class=\"bi bi-calendar-fill fs-2\" style=\"margin-top:-.15rem;\"></i></button>\r\n\t\t\t\t\t\t");
			__builder.OpenElement(14, "ul");
			__builder.AddAttribute(15, "class", "dropdown-menu dropdown-menu-dark");
			// Outside archive mode the menu offers creation, display scope, archive entry, export
			// and options. In archive mode it only offers leaving the archive. The two branches
			// use different sequence ranges, so switching mode replaces the whole menu content.
			if (!IsArchMd)
			{
				__builder.OpenElement(16, "li");
				__builder.AddAttribute(17, "class", "dropdown");
				// The submenu trigger's onclick is a plain JavaScript string, not a Blazor
				// callback. It runs only in the browser and never reaches C#, and the nested menu
				// is opened through Bootstrap data attributes.
				__builder.AddMarkupContent(18, "<a class=\"dropdown-toggle dropdown-item sub-lnk\" onclick=\"bfapp.bfCt.onDDownSubLinkClick()\" href=\"javascript:void(0)\" data-bs-toggle=\"dropdown\" data-bs-offset=\"[136,-32]\">Neu</a>\r\n\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(19, "ul");
				__builder.AddAttribute(20, "class", "dropdown-menu dropdown-menu-dark dropdown-sub");
				__builder.OpenElement(21, "li");
				__builder.OpenElement(22, "a");
				__builder.AddAttribute(23, "class", "dropdown-item");
				__builder.AddAttribute(24, "href", "javascript:void(0)");
				// Creating the callback with this as receiver makes Blazor re-render this
				// component after OnHDNewClick returns, and after its Task completes if it returns
				// one.
				__builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDNewClick));
				__builder.AddContent(26, "Termin");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(27, "\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(28, "li");
				__builder.OpenElement(29, "a");
				// With preCt set the entry gets Bootstrap's disabled class, which blocks pointer
				// clicks through CSS. The Blazor handler stays attached, so only the styling stops
				// the click.
				__builder.AddAttribute(30, "class", "dropdown-item " + (preCt != null ? "disabled" : ""));
				__builder.AddAttribute(31, "href", "javascript:void(0)");
				__builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDNewGroupClick));
				__builder.AddContent(33, "Gruppe/Partie");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(34, "\r\n\t\t\t\t\t\t\t\t");
				__builder.AddMarkupContent(35, "<li><hr class=\"dropdown-divider\"></li>\r\n\t\t\t\t\t\t\t\t");
				__builder.OpenElement(36, "li");
				__builder.AddAttribute(37, "class", "dropdown");
				// Display submenu: four scope radios, a divider, then the archive entry.
				__builder.AddMarkupContent(38, "<a class=\"dropdown-toggle dropdown-item sub-lnk\" onclick=\"bfapp.bfCt.onDDownSubLinkClick()\" href=\"javascript:void(0)\" data-bs-toggle=\"dropdown\" data-bs-offset=\"[136,-32]\">Anzeige</a>\r\n\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(39, "ul");
				__builder.AddAttribute(40, "class", "dropdown-menu dropdown-menu-dark dropdown-sub");

				// Attribute sets for the scope radios. A null value makes Blazor leave the
				// attribute out, so an unchecked radio has no checked attribute at all. Any
				// checked attribute that is present marks the radio as checked, whatever its text.
				var attrChecked = new Dictionary<string, object> { { "checked", "true" } };
				var attrUnchecked = new Dictionary<string, object> { { "checked", null! } };
				var attrDisChecked = new Dictionary<string, object> { { "disabled", "true" }, { "checked", "true" } };
				var attrDisUnchecked = new Dictionary<string, object> { { "disabled", "true" }, { "checked", null! } };
				// While an item is being edited or created, or the archive is open, the scope
				// cannot change. All four radios are disabled, and the current tlScope keeps its
				// checked mark.
				bool scopeLocked = IsEditMd || IsNewMd || IsArchMd;
				// Picks one of the four dictionaries for a radio. Example: with tlScope Quarter
				// and IsEditMd true, Quarter gets attrDisChecked and the other three get
				// attrDisUnchecked. With no mode active, Quarter gets attrChecked and the rest get
				// attrUnchecked.
				Dictionary<string, object> ScopeAttrs(BFTLScope scope) =>
					scopeLocked ? (tlScope == scope ? attrDisChecked : attrDisUnchecked) : (tlScope == scope ? attrChecked : attrUnchecked);

				__builder.OpenElement(41, "li");
				__builder.OpenElement(42, "div");
				__builder.AddAttribute(43, "class", "dropdown-item d-flex align-items-center pt-0");
				__builder.OpenElement(44, "input");
				__builder.AddAttribute(45, "id", "chk_tln-cur");
				__builder.AddAttribute(46, "class", "form-check-input");
				__builder.AddAttribute(47, "type", "radio");
				__builder.AddMultipleAttributes(48, ScopeAttrs(BFTLScope.Current));
				// The radios have no onchange binding. The click handler receives the constant
				// scope value, and on the next render the checked mark comes from tlScope, not
				// from the DOM.
				__builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLScopeChange(BFTLScope.Current)));
				__builder.CloseElement();
				__builder.AddMarkupContent(50, "<label class=\"ms-2\" for=\"chk_tln-cur\">Aktuelle</label>");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(51, "\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(52, "li");
				__builder.OpenElement(53, "div");
				__builder.AddAttribute(54, "class", "dropdown-item d-flex align-items-center pt-0");
				__builder.OpenElement(55, "input");
				__builder.AddAttribute(56, "id", "chk_tln-quart");
				__builder.AddAttribute(57, "class", "form-check-input");
				__builder.AddAttribute(58, "type", "radio");
				__builder.AddMultipleAttributes(59, ScopeAttrs(BFTLScope.Quarter));
				__builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLScopeChange(BFTLScope.Quarter)));
				__builder.CloseElement();
				__builder.AddMarkupContent(61, "<label class=\"ms-2\" for=\"chk_tln-quart\">Quartal</label>");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(62, "\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(63, "li");
				__builder.OpenElement(64, "div");
				__builder.AddAttribute(65, "class", "dropdown-item d-flex align-items-center pt-0");
				__builder.OpenElement(66, "input");
				__builder.AddAttribute(67, "id", "chk_tln-year");
				__builder.AddAttribute(68, "class", "form-check-input");
				__builder.AddAttribute(69, "type", "radio");
				__builder.AddMultipleAttributes(70, ScopeAttrs(BFTLScope.Year));
				__builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLScopeChange(BFTLScope.Year)));
				__builder.CloseElement();
				__builder.AddMarkupContent(72, "<label class=\"ms-2\" for=\"chk_tln-year\">Jahr</label>");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(73, "\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(74, "li");
				__builder.OpenElement(75, "div");
				__builder.AddAttribute(76, "class", "dropdown-item d-flex align-items-center pt-0");
				__builder.OpenElement(77, "input");
				__builder.AddAttribute(78, "id", "chk_tln-all");
				__builder.AddAttribute(79, "class", "form-check-input");
				__builder.AddAttribute(80, "type", "radio");
				__builder.AddMultipleAttributes(81, ScopeAttrs(BFTLScope.All));
				__builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLScopeChange(BFTLScope.All)));
				__builder.CloseElement();
				__builder.AddMarkupContent(83, "<label class=\"ms-2\" for=\"chk_tln-all\">Alle Termine</label>");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(84, "\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.AddMarkupContent(85, "<li><hr class=\"dropdown-divider\"></li>\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(86, "li");
				__builder.OpenElement(87, "a");
				__builder.AddAttribute(88, "href", "javascript:void(0)");
				__builder.AddAttribute(89, "class", "dropdown-item " + (preCt != null ? "disabled" : "") + " d-flex align-items-center pt-0");
				__builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHistModeToggle()));
				// preventDefault stops the anchor's own click action, so the javascript:void(0)
				// href is not followed and only the Blazor handler runs.
				__builder.AddEventPreventDefaultAttribute(91, "onclick", true);
				__builder.AddMarkupContent(92, "<i class=\"bi bi-clock-history\"></i>");
				__builder.AddMarkupContent(93, "<div class=\"dropdown-item-text\">Archiv</div>");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(94, "\r\n\t\t\t\t\t\t\t\t");
				__builder.AddMarkupContent(95, "<li><hr class=\"dropdown-divider\"></li>\r\n\t\t\t\t\t\t\t\t");
				__builder.OpenElement(96, "li");
				__builder.AddAttribute(97, "class", "dropdown");
				// Export submenu. Only its first entry is wired to a C# handler.
				__builder.AddMarkupContent(98, "<a class=\"dropdown-toggle dropdown-item sub-lnk\" onclick=\"bfapp.bfCt.onDDownSubLinkClick()\" href=\"javascript:void(0)\" data-bs-toggle=\"dropdown\" data-bs-offset=\"[136,-32]\">Export</a>\r\n\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(99, "ul");
				__builder.AddAttribute(100, "class", "dropdown-menu dropdown-menu-dark dropdown-sub");
				__builder.OpenElement(101, "li");
				__builder.OpenElement(102, "a");
				__builder.AddAttribute(103, "class", "dropdown-item d-flex align-items-center pt-0");
				__builder.AddAttribute(104, "href", "javascript:void(0)");
				// TLnExportClick receives 0 for the .svg entry, and the anchor's default action is
				// suppressed on the next line.
				__builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TLnExportClick(0)));
				__builder.AddEventPreventDefaultAttribute(106, "onclick", true);
				__builder.AddContent(107, ".svg");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(108, "\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.AddMarkupContent(109, "<li><a class=\"dropdown-item d-flex align-items-center pt-0\" href=\"javascript:void(0)\">.png</a></li>\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.AddMarkupContent(110, "<li><a class=\"dropdown-item d-flex align-items-center pt-0 disabled\" href=\"javascript:void(0)\">.csv</a></li>");
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(111, "\r\n\t\t\t\t\t\t\t\t");
				__builder.OpenElement(112, "li");
				__builder.OpenElement(113, "a");
				__builder.AddAttribute(114, "class", "dropdown-item disabled");
				__builder.AddAttribute(115, "href", "javascript:void(0)");
				// Setting curPg to 1 gives the wrapper its subpg class and makes the second page
				// render its own alert. The disabled class keeps pointer clicks from reaching this
				// handler.
				__builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { curPg = 1; }));
				__builder.AddContent(117, "Optionen");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(118, "li");
				__builder.OpenElement(119, "a");
				__builder.AddAttribute(120, "href", "javascript:void(0)");
				__builder.AddAttribute(121, "class", "dropdown-item d-flex align-items-center pt-0");
				__builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHistModeToggle()));
				__builder.AddEventPreventDefaultAttribute(123, "onclick", true);
				__builder.AddMarkupContent(124, "<i class=\"bi bi-box-arrow-left\"></i>");
				__builder.AddMarkupContent(125, "<div class=\"dropdown-item-text\">Archiv verlassen</div>");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(126, "\r\n\t\t\t\t\t");
			__builder.OpenElement(127, "div");
			// In archive mode the title reads "Archiv: Kalender". The two AddContent calls are
			// separate text frames, so only the prefix frame changes between modes.
			__builder.AddContent(128, IsArchMd ? "Archiv: " : "");
			__builder.AddContent(129, "Kalender");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(130, "\r\n\t\t\t\t");
			__builder.OpenElement(131, "div");
			__builder.AddAttribute(132, "class", "col-auto d-inline-flex");
			// The search controls exist only when CanLookup is set. When lookup is off the input
			// is hidden with d-none but stays in the DOM, so its text survives toggling. The
			// toggle button shows a search icon when lookup is off and a close icon when it is on.
			if (CanLookup)
			{
				__builder.OpenElement(133, "div");
				__builder.AddAttribute(134, "class", "form-group d-inline-flex align-items-center");
				__builder.OpenElement(135, "input");
				__builder.AddAttribute(136, "class", "form-control form-control-sm " + (LookupOn ? "" : "d-none"));
				__builder.AddAttribute(137, "type", "text");
				__builder.AddAttribute(138, "style", "background:transparent;");
				__builder.AddAttribute(139, "placeholder", "fish or cut bait");
				// oninput passes every keystroke to OnSearchTextInput. The value attribute is
				// written from CurSearch on each render, which is a one-way binding, so the box
				// shows whatever CurSearch holds after the handler has run.
				__builder.AddAttribute(140, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchTextInput));
				__builder.AddAttribute(141, "value", CurSearch);
				__builder.CloseElement();
				__builder.AddMarkupContent(142, "\r\n\t\t\t\t\t\t\t");
				__builder.OpenElement(143, "button");
				__builder.AddAttribute(144, "class", "btn bf-hd-btn");
				__builder.AddAttribute(145, "type", "button");
				__builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLookupToggle));
				__builder.OpenElement(147, "i");
				__builder.AddAttribute(148, "class", "bi bi-search " + (LookupOn ? "d-none" : ""));
				__builder.CloseElement();
				__builder.OpenElement(149, "i");
				__builder.AddAttribute(150, "class", "bi bi-x-lg " + (LookupOn ? "" : "d-none"));
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
			}
			// grpId is empty when no group is current. An empty id does not start with 'G', which
			// hides the edit button in group selection.
			string grpId = curGroup != null ? curGroup.id : "";
			__builder.OpenElement(151, "button");
			// The edit button is hidden in edit, new or archive mode, when more than one item is
			// selected, when nothing is selected outside group selection, and in group selection
			// when the group id is G0 or does not start with 'G'. Examples: one selected item with
			// no mode shows it; group selection on G3 shows it; G0, an M-prefixed id or no current
			// group hides it.
			__builder.AddAttribute(152, "class", "btn bf-hd-btn " + (IsEditMd || IsNewMd || IsArchMd || (lstSel.Count < 1 && selMd != SelModes.grpSel) || lstSel.Count > 1
				|| (selMd == SelModes.grpSel && (grpId == "G0" || !grpId.StartsWith('G'))) ? "d-none" : ""));
			__builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditStart));
			__builder.AddMarkupContent(154, "<i class=\"bi bi-pencil-fill\" style=\"font-size:1.2rem;margin-top:.1rem;\"></i>");
			__builder.CloseElement();
			__builder.AddMarkupContent(155, "\r\n\t\t\t\t\t");
			__builder.OpenElement(156, "div");
			__builder.AddAttribute(157, "class", "ed-btns");
			// The delete button appears only while an existing item is edited, never while one is
			// created. The cancel button after it is always rendered inside ed-btns.
			if (IsEditMd && !IsNewMd)
			{
				__builder.OpenElement(158, "button");
				__builder.AddAttribute(159, "class", "btn bf-hd-btn btn-del");
				__builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDDelClick));
				__builder.AddMarkupContent(161, "<i class=\"bi bi-trash3\"></i>");
				__builder.CloseElement();
			}
			__builder.OpenElement(162, "button");
			__builder.AddAttribute(163, "class", "btn bf-hd-btn btn-cancel");
			__builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDCancelClick));
			__builder.AddMarkupContent(165, "<i class=\"bi bi-x-lg\"></i>");
			__builder.CloseElement();
			if (IsEditMd || IsNewMd || IsArchMd)
			{
				__builder.OpenElement(166, "button");
				// In archive mode the OK button is disabled until an entry is selected, and its
				// icon switches from the check to bfi-arrow-back.
				__builder.AddAttribute(167, "class", "btn bf-hd-btn btn-ok " + (IsArchMd && lstSel.Count < 1 ? "disabled" : ""));
				__builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditOkClick));
				__builder.OpenElement(169, "i");
				__builder.AddAttribute(170, "class", !IsArchMd ? "bi bi-check-lg" : "bfi-arrow-back");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(171, " \r\n\r\n\t\t\t");
			__builder.OpenElement(172, "div");
			__builder.AddAttribute(173, "class", "tln-flex");
			__builder.OpenElement(174, "div");
			__builder.AddAttribute(175, "class", "tln-col");
			__builder.OpenElement(176, "div");
			__builder.AddAttribute(177, "class", "row w-100 tln-head");
			__builder.OpenElement(178, "div");
			__builder.AddAttribute(179, "class", "px-0");
			__builder.AddAttribute(180, "style", "flex:1 0 6rem;");
			__builder.OpenElement(181, "div");
			// With preCt present, the opacity button and the contact filter form one Bootstrap
			// button group. Otherwise the opacity button sits alone in a flex row.
			__builder.AddAttribute(182, "class", (preCt != null ? "btn-group btn-group-sm" : "d-flex") + " flex-grow-1");
			__builder.AddMarkupContent(183, "<button id=\"dd-opc\" class=\"btn btn-sm d-flex align-items-center\" style=\"flex:0 0 auto;\" type=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\" onclick=\"bfapp.bfCt.regRangeClose()\"><div class=\"bi bi-brilliance\" style=\"width:1.2rem;height:1.2rem;background-color:var(--bs-gray-800);\"></div></button>");
			__builder.OpenElement(184, "div");
			__builder.AddAttribute(185, "class", "dropdown-menu dropdown-menu-dark");
			__builder.AddAttribute(186, "style", "min-width:2rem;margin-left:.1rem;");
			__builder.OpenElement(187, "div");
			__builder.AddAttribute(188, "class", "d-flex flex-column");
			__builder.AddAttribute(189, "style", "height:8rem;");
			// Vertical range from 0 to 4 in steps of 1. Its value attribute is the constant "1"
			// and is bound to no field, so the diff never rewrites it and the slider keeps where
			// the user left it. The new value reaches C# only through onchange, which fires on
			// release rather than while dragging.
			__builder.OpenElement(190, "input");
			__builder.AddAttribute(191, "name", "ipopc");
			__builder.AddAttribute(192, "class", "form-range");
			__builder.AddAttribute(193, "type", "range");
			__builder.AddAttribute(194, "orient", "vertical");
			__builder.AddAttribute(195, "min", "0");
			__builder.AddAttribute(196, "max", "4");
			__builder.AddAttribute(197, "step", "1");
			__builder.AddAttribute(198, "style", "-webkit-appearance:slider-vertical;height:100%;position:relative;width:1rem;margin:0 0.6rem;");
			__builder.AddAttribute(199, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnItemOpacityChange));
			__builder.AddAttribute(200, "value", "1");
			// This onclick is a JavaScript string run in the browser. It works independently of
			// the Blazor onchange handler on the same element.
			__builder.AddAttribute(201, "onclick", "bfapp.bfCt.closeDDown()");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			// Filter button for the preset contact preCt. Anr is prefixed only when non-null: Anr
			// "123" and Name "X" show "123 X". Its active class and aria-pressed both follow
			// UseCtFilter on each render, and the click goes to OnCtFilterToggle.
			if (preCt != null)
			{
				__builder.OpenElement(202, "div");
				__builder.AddAttribute(203, "class", "d-flex flt-ct");
				__builder.AddMarkupContent(204, "<button class=\"btn btn-sm align-items-center\" type=\"button\" style=\"padding-right:.1rem;max-width:2rem;\"><i class=\"bi bi-people d-flex fs-5\" style=\"margin:-.3rem 0 0 -.3rem;\"></i><div class=\"d-flex\" style=\"margin-left:-.6rem;margin-bottom:-1rem;font-size:.8rem;\"><i class=\"bi bi-arrow-left-short d-flex\"></i><i class=\"bi bi-arrow-right-short d-flex\" style=\"margin-left:-.6rem;\"></i></div></button>\r\n\t\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(205, "button");
				__builder.AddAttribute(206, "class", "btn btn-sm d-flex " + (UseCtFilter ? "active" : ""));
				__builder.AddAttribute(207, "style", "flex:1 0 6rem;");
				__builder.AddAttribute(208, "type", "button");
				__builder.AddAttribute(209, "data-bs-toggle", "button");
				__builder.AddAttribute(210, "aria-pressed", UseCtFilter);
				__builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCtFilterToggle));
				__builder.OpenElement(212, "div");
				__builder.AddContent(213, (preCt.Anr != null ? preCt.Anr + " " : "") + preCt.Name);
				__builder.CloseElement();
				__builder.AddMarkupContent(214, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(215, "div");
				__builder.AddContent(216, preCt.Plz);
				__builder.AddContent(217, " ");
				__builder.AddContent(218, preCt.Ort);
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(219, "\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");
			__builder.OpenElement(220, "div");
			__builder.AddAttribute(221, "class", "col-auto d-flex px-0");
			__builder.OpenElement(222, "button");
			// The group toggle is disabled during group selection. The all-groups toggle below is
			// disabled in edit, new and archive mode, and is marked act while GrpShowAll is set.
			__builder.AddAttribute(223, "class", "btn btn-sm " + (selMd == SelModes.grpSel ? "disabled" : ""));
			__builder.AddAttribute(224, "style", "padding:.25rem .2rem;");
			__builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleShowGroups));
			__builder.AddMarkupContent(226, "<i class=\"bi bi-file-ruled d-flex\" style=\"font-size:1.2rem;margin:.1rem 0 0 .1rem;\"></i>");
			__builder.CloseElement();
			__builder.AddMarkupContent(227, "\r\n\t\t\t\t\t\t\t");
			__builder.OpenElement(228, "button");
			__builder.AddAttribute(229, "class", "btn btn-sm " + (GrpShowAll ? "act" : "") + " " + (IsEditMd || IsNewMd || IsArchMd ? "disabled" : ""));
			__builder.AddAttribute(230, "style", "display: flex;");
			__builder.AddAttribute(231, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAllGroups));
			__builder.AddMarkupContent(232, "<i class=\"bi bi-asterisk\" style=\"position: absolute;font-size: .725rem;margin-top: .2rem;margin-right: -.75rem;color: var(--bs-gray-700);\"></i><i class=\"bi bi-diagram-3\" style=\"position: absolute;margin-top: -0.3rem;margin-left: -1.125rem;transform: rotate(-90deg);clip-path: inset(50% 0 0 0);font-size: 1.25rem;\"></i>");
			__builder.CloseElement();
			__builder.AddMarkupContent(233, "\r\n\t\t\t\t\t\t\t");
			// The fit button calls bfcal.Fit directly through an inline onclick, so no C# code
			// runs.
			__builder.AddMarkupContent(234, "<button class=\"btn btn-sm align-items-center\" style=\"padding:.25rem .2rem;\" onclick=\"bfcal.Fit()\"><i class=\"bi bi-app d-flex\" style=\"font-size:1.5rem;\"></i><i class=\"bi bi-arrows-fullscreen\" style=\"font-size:.7rem;position:absolute;\"></i></button>\r\n\t\t\t\t\t\t\t");
			__builder.OpenElement(235, "div");
			__builder.AddAttribute(236, "id", "tlzoom");
			__builder.AddAttribute(237, "class", "dropdown btn-group");
			__builder.OpenElement(238, "button");
			__builder.AddAttribute(239, "class", "btn btn-sm dropdown-toggle dropdown-toggle-split");
			__builder.AddAttribute(240, "type", "button");
			__builder.AddAttribute(241, "data-bs-toggle", "dropdown");
			__builder.OpenElement(242, "i");
			// zopts is indexed by a TLZoomOptions value. Entry [0] is appended to "bi " as the
			// icon class and entry [1] is the label. The toggle shows the current selection, and
			// each menu item below shows its own option the same way.
			__builder.AddAttribute(243, "class", "bi " + zopts[curZoomSel][0] + " pe-1 d-flex");
			__builder.AddAttribute(244, "style", "font-size: 1rem;margin: .1rem .1rem 0 0;");
			__builder.CloseElement();
			__builder.AddContent(245, zopts[curZoomSel][1]);
			__builder.CloseElement();
			__builder.AddMarkupContent(246, "\r\n\t\t\t\t\t\t\t\t");
			__builder.OpenElement(247, "ul");
			__builder.AddAttribute(248, "class", "dropdown-menu dropdown-menu-end dropdown-menu-dark");
			__builder.OpenElement(249, "li");
			__builder.OpenElement(250, "a");
			__builder.AddAttribute(251, "class", "dropdown-item");
			__builder.AddAttribute(252, "href", "javascript:void(0)");
			// Each menu item passes its fixed option to OnTLZoomSelClick. ThisWeek additionally
			// shows "(aktuell)" next to its label.
			__builder.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLZoomSelClick(TLZoomOptions.Today)));
			__builder.OpenElement(254, "i");
			__builder.AddAttribute(255, "class", "bi " + zopts[TLZoomOptions.Today][0] + " pe-1");
			__builder.CloseElement();
			__builder.AddContent(256, zopts[TLZoomOptions.Today][1]);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(257, "\r\n\t\t\t\t\t\t\t\t\t");
			__builder.OpenElement(258, "li");
			__builder.OpenElement(259, "a");
			__builder.AddAttribute(260, "class", "dropdown-item d-flex");
			__builder.AddAttribute(261, "href", "javascript:void(0)");
			__builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLZoomSelClick(TLZoomOptions.ThisWeek)));
			__builder.AddAttribute(263, "style", "align-items:baseline;");
			__builder.OpenElement(264, "i");
			__builder.AddAttribute(265, "class", "bi " + zopts[TLZoomOptions.ThisWeek][0] + " pe-1");
			__builder.CloseElement();
			__builder.AddContent(266, zopts[TLZoomOptions.ThisWeek][1]);
			__builder.AddMarkupContent(267, "<div style=\"font-size:.8rem;margin-left:.5rem;\">(aktuell)</div>");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(268, "\r\n\t\t\t\t\t\t\t\t\t");
			__builder.AddMarkupContent(269, "<li><hr class=\"dropdown-divider\"></li>\r\n\t\t\t\t\t\t\t\t\t");
			__builder.OpenElement(270, "li");
			__builder.OpenElement(271, "a");
			__builder.AddAttribute(272, "class", "dropdown-item");
			__builder.AddAttribute(273, "href", "javascript:void(0)");
			__builder.AddAttribute(274, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLZoomSelClick(TLZoomOptions.SameWeek)));
			__builder.OpenElement(275, "i");
			__builder.AddAttribute(276, "class", "bi " + zopts[TLZoomOptions.SameWeek][0] + " pe-1");
			__builder.CloseElement();
			__builder.AddContent(277, zopts[TLZoomOptions.SameWeek][1]);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(278, "\r\n\t\t\t\t\t\t\t\t\t");
			__builder.OpenElement(279, "li");
			__builder.OpenElement(280, "a");
			__builder.AddAttribute(281, "class", "dropdown-item");
			__builder.AddAttribute(282, "href", "javascript:void(0)");
			__builder.AddAttribute(283, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLZoomSelClick(TLZoomOptions.SameMonth)));
			__builder.OpenElement(284, "i");
			__builder.AddAttribute(285, "class", "bi " + zopts[TLZoomOptions.SameMonth][0] + " pe-1");
			__builder.CloseElement();
			__builder.AddContent(286, zopts[TLZoomOptions.SameMonth][1]);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(287, "\r\n\t\t\t\t\t\t\t\t\t");
			__builder.OpenElement(288, "li");
			__builder.OpenElement(289, "a");
			__builder.AddAttribute(290, "class", "dropdown-item");
			__builder.AddAttribute(291, "href", "javascript:void(0)");
			__builder.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLZoomSelClick(TLZoomOptions.SameYear)));
			__builder.OpenElement(293, "i");
			__builder.AddAttribute(294, "class", "bi " + zopts[TLZoomOptions.SameYear][0] + " pe-1");
			__builder.CloseElement();
			__builder.AddContent(295, zopts[TLZoomOptions.SameYear][1]);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(296, "\r\n\t\t\t\t\t\t\t\t");
			__builder.OpenElement(297, "button");
			__builder.AddAttribute(298, "class", "btn btn-sm dropdown-toggle-split d-inline-flex");
			__builder.AddAttribute(299, "type", "button");
			// The split button applies the current zoom again. The lambda reads curZoomSel when
			// clicked, not when rendered, so it passes the value in effect at click time.
			__builder.AddAttribute(300, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTLZoomSelClick(curZoomSel)));
			__builder.AddMarkupContent(301, "<i></i>");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			// Empty container with id visualization, sized by the CSS variable --bf-cal-box-h.
			// This method never writes content into it.
			__builder.AddMarkupContent(302, "\r\n\t\t\t\t\t<div id=\"visualization\" class=\"vis-container\" style=\"height:var(--bf-cal-box-h);width:100%;\"></div>");
			// In archive mode an extra background layer follows the container.
			if (IsArchMd)
			{
				__builder.AddMarkupContent(303, "<div class=\"tln-bg hst-bg\"></div>");
			}
			__builder.CloseElement();

			// The panel below the timeline is chosen in this order: group selection, then item
			// edit or create, then exactly one selected item, then several. When none of these
			// holds, no panel is rendered.
			if (selMd == SelModes.grpSel)
			{
				__builder.OpenElement(304, "div");
				// grp-ma marks editing or creating a group while edMd is eUser. erm marks the
				// delete confirmation of an existing group. In every other case no extra class is
				// added.
				__builder.AddAttribute(305, "class", "fgrp d-flex " + ((IsEditMd || IsNewMd) && edMd == EDModes.eUser ? "grp-ma" : !IsNewMd && IsEditMd && edMd == EDModes.Del ? "erm" : ""));
				// Read-only group card, shown outside edit and new mode once curGroup is set.
				if (!IsEditMd && !IsNewMd && curGroup != null)
				{
					// groupKind classifies the id by prefix: "M" gives 2, anything not starting
					// with "G0" gives 1, and "G0…" gives 0. Examples: "M-12" → 2, "G7" → 1, "G0" →
					// 0. "G05" also starts with "G0" and gives 0, while an id such as "X1" gives
					// 1.
					int groupKind = curGroup.id.StartsWith("M") ? 2 : !curGroup.id.StartsWith("G0") ? 1 : 0;
					__builder.OpenElement(306, "div");
					__builder.AddAttribute(307, "class", "gvw");
					__builder.OpenElement(308, "div");
					__builder.AddAttribute(309, "class", "d-flex");
					__builder.AddAttribute(310, "style", "flex:1 1 0");
					__builder.OpenElement(311, "div");
					__builder.AddAttribute(312, "class", "d-flex");
					__builder.AddAttribute(313, "style", "padding:.4rem 0 .3rem .2rem;");
					__builder.AddMarkupContent(314, "<i class=\"bi bi-square d-flex\" style=\"font-size:3rem;color:var(--bs-gray-500);\"></i>\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(315, "i");
					__builder.AddAttribute(316, "class", "bi bi-" + (groupKind == 2 ? "person" : groupKind == 1 ? "people" : "list") + " d-flex");
					__builder.AddAttribute(317, "style", "position:absolute;font-size:2.2rem;margin:.6rem 0 0 .375rem;color:var(--bs-gray-500);");
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.AddMarkupContent(318, "\r\n\t\t\t\t\t\t\t\t");
					__builder.OpenElement(319, "div");
					__builder.OpenElement(320, "div");
					__builder.AddAttribute(321, "style", "font-size:1.46rem;");
					__builder.OpenElement(322, "div");
					// Kinds 0 and 1 show the group's gname. Kind 2 shows the selected contact as
					// "Anr Name, VName", or nothing until selCt is set.
					__builder.AddContent(323, groupKind < 2 ? curGroup.gname : selCt != null ? selCt.Anr + " " + selCt.Name + ", " + selCt.VName : "");
					__builder.CloseElement();
					__builder.AddContent(324, " ");
					__builder.OpenElement(325, "i");
					__builder.AddAttribute(326, "style", "font-size:1.125rem;");
					__builder.AddContent(327, "(");
					__builder.AddContent(328, curGroup.nsrt);
					__builder.AddContent(329, ")");
					__builder.CloseElement();
					__builder.CloseElement();
					// The line under the title depends on the kind: 1 shows gtxt, 2 a fixed
					// placeholder, and 0 a fixed note about ungrouped entries.
					if (groupKind == 1)
					{
						__builder.OpenElement(330, "div");
						__builder.AddContent(331, curGroup.gtxt);
						__builder.CloseElement();
					}
					else if (groupKind == 2)
					{
						__builder.AddMarkupContent(332, "<div>(todo: fkt auf BFCont ds)</div>");
					}
					else
					{
						__builder.AddMarkupContent(333, "<div>Keiner Gruppe Zugewiesene / ungruppiert</div>");
					}
					__builder.CloseElement();
					// The member list exists only for kind 1 with a non-null usr.
					if (groupKind == 1 && curGroup.usr != null)
					{
						__builder.OpenElement(334, "div");
						__builder.AddAttribute(335, "class", "d-flex align-items-end");
						__builder.AddAttribute(336, "style", "padding:0 .3rem;");
						// Entries are rendered only when usr is non-empty and contacts are loaded.
						// Each member id is matched to the contact whose Id is "M-" plus that id,
						// so "17" looks up "M-17". With no match, the null-conditional reads leave
						// the name blank instead of throwing.
						if (curGroup.usr.Count() > 0 && lstCt != null)
						{
							__builder.OpenElement(337, "ul");
							foreach (string mid in curGroup.usr)
							{
								BFCont usrCt = lstCt.FirstOrDefault(p => p.Id == "M-" + mid);
								__builder.OpenElement(338, "li");
								__builder.OpenElement(339, "i");
								__builder.AddContent(340, usrCt?.Name);
								__builder.AddContent(341, " ");
								__builder.AddContent(342, usrCt?.VName);
								__builder.CloseElement();
								__builder.CloseElement();
							}
							__builder.CloseElement();
						}
						__builder.CloseElement();
					}
					__builder.CloseElement();
					__builder.CloseElement();
				}
				else if (IsEditMd || IsNewMd)
				{
					// A null value omits the attribute. An active group gets checked on the
					// switch; an inactive one gets disabled on the three text inputs. Example:
					// gact false leaves the switch unchecked and disables the inputs.
					var gActAttr = new Dictionary<string, object> { { "checked", curGroup.gact ? "true" : null! } };
					var gInpDis = new Dictionary<string, object> { { "disabled", curGroup.gact ? null! : "true" } };
					// dlMd means deleting an existing group. In that mode the active switch is
					// locked as well.
					bool dlMd = !IsNewMd && edMd == EDModes.Del;
					if (dlMd)
					{
						gActAttr.Add("disabled", "true");
					}
					// Passing Model makes EditForm create its own EditContext for curGroup,
					// separate from the edContext of the item form below. DataAnnotationsValidator
					// checks curGroup's annotations.
					__builder.OpenComponent<EditForm>(343);
					__builder.AddAttribute(344, "class", "justify-content-start");
					__builder.AddAttribute(345, "Model", curGroup);
					__builder.AddAttribute(346, "ChildContent", (RenderFragment<EditContext>)(context => __builder2 =>
					{
						__builder2.OpenComponent<DataAnnotationsValidator>(347);
						__builder2.CloseComponent();
						__builder2.AddMarkupContent(348, "\r\n\t\t\t\t\t\t\t");
						__builder2.OpenElement(349, "div");
						__builder2.AddAttribute(350, "class", "gp-sel d-flex");
						__builder2.OpenElement(351, "div");
						__builder2.AddAttribute(352, "class", "d-flex align-items-center");
						__builder2.OpenElement(353, "div");
						__builder2.AddAttribute(354, "class", "ms-1 me-2");
						__builder2.AddAttribute(355, "style", "display: flex;justify-content: center;color: var(--bs-gray-600);border-radius: 50%;width:2.1rem;");
						__builder2.AddMarkupContent(356, "<i class=\"bi bi-people fs-3\" style=\"margin:-.15rem 0 0 -.15rem;\"></i>");
						__builder2.OpenElement(357, "i");
						__builder2.AddAttribute(358, "class", "bi bi-" + (dlMd ? "x" : "pencil-fill"));
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(359, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(360, "div");
						__builder2.AddAttribute(361, "class");
						__builder2.AddContent(362, "Gruppe ");
						__builder2.AddContent(363, IsNewMd ? "neu" : dlMd ? "löschen" : "ändern");
						__builder2.AddContent(364, ":");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(365, "\r\n\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(366, "div");
						__builder2.AddAttribute(367, "class", "form-check form-switch");
						__builder2.OpenElement(368, "input");
						__builder2.AddAttribute(369, "id", "ipGrpAct");
						__builder2.AddAttribute(370, "class", "form-check-input");
						__builder2.AddAttribute(371, "type", "checkbox");
						__builder2.AddAttribute(372, "role", "switch");
						__builder2.AddMultipleAttributes(373, gActAttr);
						// The switch has no two-way binding. OnGrpActSwitchChange receives the
						// ChangeEventArgs, and the checked state on the next render comes from
						// curGroup.gact through gActAttr.
						__builder2.AddAttribute(374, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGrpActSwitchChange));
						__builder2.CloseElement();
						__builder2.AddMarkupContent(375, "\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.AddMarkupContent(376, "<label for=\"ipGrpAct\">aktiv</label>");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(377, "\r\n\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(378, "button");
						// Hidden in delete mode. Each click flips edMd between eUser and eTopic,
						// and any other edMd becomes eUser on the first click. The icon shows an
						// arrow while eUser is active and people with an arrow otherwise.
						__builder2.AddAttribute(379, "class", "btn btn-outline-secondary " + (dlMd ? "d-none" : ""));
						__builder2.AddAttribute(380, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { edMd = edMd == EDModes.eUser ? EDModes.eTopic : EDModes.eUser; }));
						if (edMd == EDModes.eUser)
						{
							__builder2.AddMarkupContent(381, "<i class=\"bi bi-arrow-left-short\" style=\"position:absolute;display:flex;min-width:2.35rem;margin-left:-.4rem;margin-top:-.2rem;font-size:1.65rem;\"></i>");
						}
						else
						{
							__builder2.AddMarkupContent(382, "<i class=\"bi bi-people\" style=\"display:flex;margin-left:-.35rem;font-size:1.1rem;\"></i><i class=\"bi bi-arrow-right\" style=\"position:absolute;margin-left:.3rem;margin-top:.4rem;font-size:.85rem;\"></i>");
						}
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(383, "\r\n\t\t\t\t\t\t\t");
						__builder2.OpenElement(384, "div");
						__builder2.AddAttribute(385, "class", "d-flex");
						__builder2.OpenElement(386, "div");
						__builder2.AddAttribute(387, "class", "grp-grid");
						__builder2.OpenElement(388, "div");
						__builder2.AddAttribute(389, "class", "d-flex align-items-start");
						// Delete mode replaces the three text inputs with a confirmation question
						// that names the group's nsrt.
						if (dlMd)
						{
							__builder2.OpenElement(390, "div");
							__builder2.AddContent(391, "Soll die aktuelle Gruppe '");
							__builder2.AddContent(392, curGroup.nsrt);
							__builder2.AddMarkupContent(393, "' wirklich gelöscht werden?");
							__builder2.CloseElement();
							__builder2.AddMarkupContent(394, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.AddMarkupContent(395, "<div class=\"d-flex\"><div><i>Details zum Löschen von Gruppen finden Sie in der Hilfe</i></div></div>\r\n\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.AddMarkupContent(396, "<div class=\"d-flex justify-content-end\" style=\"flex:0 0 auto;column-gap:.75rem;\"><button class=\"btn btn-outline-danger\" type=\"button\">Löschen</button><button class=\"btn btn-outline-secondary\">Zurück</button></div>");
						}
						else
						{
							// The three InputText components take Value, ValueChanged and
							// ValueExpression directly. ValueExpression names the bound field so
							// EditForm can attach validation messages to it, and ValueChanged
							// writes the typed text back into curGroup. Attributes the component
							// does not declare, such as id, class and disabled, are passed on to
							// the rendered input.
							__builder2.OpenElement(397, "div");
							__builder2.AddAttribute(398, "id", "edGpTitle");
							__builder2.AddAttribute(399, "class", "form-flt");
							__builder2.AddAttribute(400, "style", "flex:0 1 5rem;");
							__builder2.OpenComponent<InputText>(401);
							__builder2.AddAttribute(402, "id", "ipGpTitle");
							__builder2.AddAttribute(403, "class", "form-control ");
							__builder2.AddMultipleAttributes(404, gInpDis);
							__builder2.AddAttribute(405, "Value", curGroup.nsrt);
							__builder2.AddAttribute(406, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => curGroup.nsrt = value));
							__builder2.AddAttribute(407, "ValueExpression", (Expression<Func<string>>)(() => curGroup.nsrt));
							__builder2.CloseComponent();
							__builder2.AddMarkupContent(408, "\t\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.AddMarkupContent(409, "<label for=\"ipGpTitle\">Bez</label>");
							__builder2.CloseElement();
							__builder2.AddMarkupContent(410, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.OpenElement(411, "div");
							__builder2.AddAttribute(412, "id", "edGpNm");
							__builder2.AddAttribute(413, "class", "form-flt");
							__builder2.OpenComponent<InputText>(414);
							__builder2.AddAttribute(415, "id", "ipGpNm");
							__builder2.AddAttribute(416, "class", "form-control");
							__builder2.AddMultipleAttributes(417, gInpDis);
							__builder2.AddAttribute(418, "Value", curGroup.gname);
							__builder2.AddAttribute(419, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => curGroup.gname = value));
							__builder2.AddAttribute(420, "ValueExpression", (Expression<Func<string>>)(() => curGroup.gname));
							__builder2.CloseComponent();
							__builder2.AddMarkupContent(421, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.AddMarkupContent(422, "<label for=\"ipGpNm\">Name</label>");
							__builder2.CloseElement();
							__builder2.AddMarkupContent(423, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.OpenElement(424, "div");
							__builder2.AddAttribute(425, "id", "edGpTxt");
							__builder2.AddAttribute(426, "class", "form-flt");
							__builder2.AddAttribute(427, "style", "flex:1 1 8rem;");
							__builder2.OpenComponent<InputText>(428);
							__builder2.AddAttribute(429, "id", "ipGpTxt");
							__builder2.AddAttribute(430, "class", "form-control ");
							__builder2.AddMultipleAttributes(431, gInpDis);
							__builder2.AddAttribute(432, "Value", curGroup.gtxt);
							__builder2.AddAttribute(433, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => curGroup.gtxt = value));
							__builder2.AddAttribute(434, "ValueExpression", (Expression<Func<string>>)(() => curGroup.gtxt));
							__builder2.CloseComponent();
							__builder2.AddMarkupContent(435, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.AddMarkupContent(436, "<label for=\"ipGpTxt\">Funktion/Beschreibung</label>");
							__builder2.CloseElement();
						}
						__builder2.CloseElement();
						__builder2.AddMarkupContent(437, "\r\n\t\t\t\t\t\t\t\t\t<div></div>\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(438, "div");
						__builder2.AddAttribute(439, "class", "align-items-start");
						__builder2.AddMarkupContent(440, "<small style=\"font-size:.825rem;\">Zugewiesene Mitarbeiter:</small>\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(441, "div");
						__builder2.AddAttribute(442, "class", "lsusr");
						__builder2.OpenElement(443, "ul");
						__builder2.AddAttribute(444, "class", "list-group");
						if (lstCt != null)
						{
							// The staff list holds every contact whose Id starts with 'M'. The
							// group's usr stores ids without the two-character prefix, so "M-17"
							// is checked when usr contains "17". Each such Id must be at least two
							// characters long for Substring(2).
							foreach (BFCont staff in lstCt.Where(p => p.Id.StartsWith('M')))
							{
								// Per-iteration copy of the id. The onchange closure captures it
								// and passes its stripped form to OnGrpMACheckChanged.
								string maid = staff.Id;
								bool assigned = curGroup.usr != null ? curGroup.usr.Contains(staff.Id.Substring(2)) : false;
								var chkAttr = new Dictionary<string, object> { { "checked", assigned ? "true" : null! } };
								// Checkboxes of an inactive group are disabled, like the text
								// inputs above.
								if (!curGroup.gact)
								{
									chkAttr.Add("disabled", "true");
								}
								__builder2.OpenElement(445, "li");
								__builder2.AddAttribute(446, "class", "list-group-item");
								__builder2.OpenElement(447, "input");
								__builder2.AddAttribute(448, "class", "form-check-input");
								__builder2.AddAttribute(449, "type", "checkbox");
								__builder2.AddAttribute(450, "id", "gcb-" + maid);
								__builder2.AddMultipleAttributes(451, chkAttr);
								__builder2.AddAttribute(452, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnGrpMACheckChanged(e, maid.Substring(2))));
								__builder2.CloseElement();
								__builder2.AddMarkupContent(453, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
								__builder2.OpenElement(454, "label");
								__builder2.AddAttribute(455, "class", "form-check-label");
								__builder2.AddAttribute(456, "for", "gcb-" + maid);
								__builder2.AddContent(457, staff.Name);
								__builder2.CloseElement();
								__builder2.CloseElement();
							}
						}
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}));
					__builder.CloseComponent();
				}
				__builder.CloseElement();
			}
			else if (IsNewMd || IsEditMd)
			{
				// Message counts are taken once per render, before the form is built, and read
				// inside the child content. valMsgCount counts all messages of edContext;
				// dtMsgCount counts only those on the fields named start and end. Example: one
				// message on end and one on stxt give valMsgCount 2 and dtMsgCount 1.
				int valMsgCount = edContext.GetValidationMessages().Count();
				int dtMsgCount = edContext.GetValidationMessages(edContext.Field("start")).Count() + edContext.GetValidationMessages(edContext.Field("end")).Count();
				__builder.OpenComponent<EditForm>(458);
				__builder.AddAttribute(459, "class", "ms-0 justify-content-start");
				// Passing EditContext rather than Model makes the form use edContext, the same
				// context whose messages were counted above. The counts and the form therefore
				// share one validation state.
				__builder.AddAttribute(460, "EditContext", edContext);
				__builder.AddAttribute(461, "ChildContent", (RenderFragment<EditContext>)(context => __builder2 =>
				{
					__builder2.OpenComponent<DataAnnotationsValidator>(462);
					__builder2.CloseComponent();
					__builder2.AddMarkupContent(463, "\r\n\r\n\t\t\t\t\t\t");
					__builder2.OpenElement(464, "div");
					// mdel marks delete mode. edo marks the date editor once EdOkState is true.
					__builder2.AddAttribute(465, "class", "card " + (edMd == EDModes.Del ? "mdel" : "") + " " + (edMd == EDModes.eDate && EdOkState ? "edo" : ""));
					__builder2.OpenElement(466, "div");
					__builder2.AddAttribute(467, "class", "d-flex");
					// Summary cards, one per part of the item. Each card is left out while its own
					// editor is open, so that editor takes its place. Clicking a card opens its
					// editor through OnChangeEditMD. The contact card needs selCt.
					if (selCt != null && edMd != EDModes.eCt)
					{
						__builder2.OpenElement(468, "div");
						__builder2.AddAttribute(469, "id", "card-ct");
						__builder2.AddAttribute(470, "class", "col-auto card tln-card " + (UseSmallCards ? "tln-card-sm" : ""));
						__builder2.OpenElement(471, "button");
						__builder2.AddAttribute(472, "class", "btn d-flex");
						__builder2.AddAttribute(473, "type", "button");
						__builder2.AddAttribute(474, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChangeEditMD(EDModes.eCt)));
						__builder2.AddMarkupContent(475, "<i class=\"bi bi-person-bounding-box d-flex\"></i><i class=\"bi d-flex\"></i>");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(476, "\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(477, "div");
						__builder2.AddAttribute(478, "class", "tln-card-txt");
						__builder2.OpenElement(479, "div");
						__builder2.AddContent(480, selCt.Anr != null ? selCt.Anr : "");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(481, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(482, "div");
						__builder2.AddContent(483, selCt.Name);
						__builder2.AddContent(484, selCt.VName != null ? ", " + selCt.VName : "");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(485, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(486, "div");
						__builder2.AddContent(487, selCt.Plz);
						__builder2.AddContent(488, " ");
						__builder2.AddContent(489, selCt.Ort);
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					// The date card needs a start, and it is hidden while the date editor is open.
					if (curItem.start.HasValue && edMd != EDModes.eDate)
					{
						__builder2.OpenElement(490, "div");
						__builder2.AddAttribute(491, "id", "card-dt");
						__builder2.AddAttribute(492, "class", "col-auto card tln-card " + (UseSmallCards ? "tln-card-sm" : ""));
						__builder2.OpenElement(493, "button");
						__builder2.AddAttribute(494, "class", "btn d-flex");
						__builder2.AddAttribute(495, "type", "button");
						__builder2.AddAttribute(496, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChangeEditMD(EDModes.eDate)));
						__builder2.AddMarkupContent(497, "<i class=\"bi bi-calendar d-flex\"></i><i class=\"bi d-flex\"></i>");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(498, "\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(499, "div");
						__builder2.AddAttribute(500, "class", "tln-card-txt");
						__builder2.OpenElement(501, "div");
						// The start's current-culture text loses its last three characters. For
						// formats that end in seconds this drops ":ss", so "… 14:30:00" becomes "…
						// 14:30". For a culture whose format ends differently, the cut falls
						// elsewhere.
						string startText = curItem.start.ToString();
						__builder2.AddContent(502, startText.Substring(0, startText.Length - 3));
						__builder2.CloseElement();
						__builder2.AddMarkupContent(503, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(504, "div");
						// endText is typed object so one AddContent call can take either the
						// DateTime? or a string. The DateTime is written in the current culture's
						// format.
						object endText;
						// Bit 8 of pri switches the end display from an absolute end time to a
						// duration, so 2 h 30 min is shown as "02:30 h" and a day as "1T00:00 h".
						if (!curItem.end.HasValue)
							endText = "";
						else if ((curItem.pri & (short)EvPrio.allday) <= 0)
							endText = curItem.end;
						else
							endText = FormatTSpan(curItem.end.Value.Subtract(curItem.start.Value)) + " h";
						__builder2.AddContent(505, endText);
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					if (edMd != EDModes.eTopic)
					{
						// Error count for the topic card: messages on stxt and exTxt, plus one
						// when stxt is null or empty. An item without a title is therefore flagged
						// even when no validation message exists yet. Example: stxt null with no
						// messages gives 1 and the valerr class.
						IEnumerable<string> topicMsgs = edContext.GetValidationMessages(edContext.Field("stxt"));
						IEnumerable<string> extraMsgs = edContext.GetValidationMessages(edContext.Field("exTxt"));
						int topicErrs = topicMsgs.Count() + extraMsgs.Count();
						topicErrs += (curItem.stxt?.Length ?? 0) < 1 ? 1 : 0;
						__builder2.OpenElement(506, "div");
						__builder2.AddAttribute(507, "id", "card-tx");
						__builder2.AddAttribute(508, "class", "col-auto card tln-card " + (UseSmallCards ? "tln-card-sm" : "") + " " + (topicErrs > 0 ? "valerr" : ""));
						__builder2.OpenElement(509, "button");
						__builder2.AddAttribute(510, "class", "btn d-flex");
						__builder2.AddAttribute(511, "type", "button");
						__builder2.AddAttribute(512, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChangeEditMD(EDModes.eTopic)));
						__builder2.AddMarkupContent(513, "<i class=\"bi bi-stickies d-flex\"></i>");
						__builder2.AddMarkupContent(514, "<i class=\"d-flex\">...</i><i class=\"bi d-flex\"></i>");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(515, "\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(516, "div");
						__builder2.AddAttribute(517, "class", "tln-card-txt");
						__builder2.OpenElement(518, "div");
						__builder2.AddContent(519, curItem.stxt);
						__builder2.CloseElement();
						__builder2.AddMarkupContent(520, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(521, "div");
						__builder2.AddContent(522, curItem.exTxt != null ? curItem.exTxt : "");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					// Group card: shown when the item has a group other than G0 and the group
					// editor is closed. Its click goes through OnPopBarClick rather than
					// OnChangeEditMD.
					if (curItem.group != null && edMd != EDModes.eUser && curItem.group != "G0")
					{
						bool isUser = curItem.group.StartsWith('M');
						// For a member target ('M' prefix) the name comes from selUsr. Otherwise
						// it comes from lstGrp, where First needs a group with exactly that id and
						// throws InvalidOperationException if none matches. A null lstGrp gives a
						// null name, which renders as nothing.
						string grpName = !isUser
							? lstGrp?.First(p => p.id == curItem.group).nsrt
							: (selUsr != null ? selUsr.Name : "");
						__builder2.OpenElement(523, "div");
						__builder2.AddAttribute(524, "id", "card-grp");
						__builder2.AddAttribute(525, "class", "col-auto card tln-card " + (UseSmallCards ? "tln-card-sm" : ""));
						__builder2.OpenElement(526, "button");
						__builder2.AddAttribute(527, "class", "btn d-flex");
						__builder2.AddAttribute(528, "type", "button");
						__builder2.AddAttribute(529, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPopBarClick(EDModes.eUser)));
						__builder2.OpenElement(530, "i");
						__builder2.AddAttribute(531, "class", "bi " + (isUser ? "bi-person" : "bi-people") + " d-flex");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(532, "<i class=\"bi bi-arrow-right d-flex\"></i><i class=\"bi d-flex\"></i>");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(533, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(534, "div");
						__builder2.AddAttribute(535, "class", "tln-card-txt");
						__builder2.OpenElement(536, "div");
						__builder2.AddContent(537, grpName);
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					// Info card, only for existing items because IsNewMd hides it, and not while
					// the info panel itself is open.
					if (!IsNewMd && edMd != EDModes.Inf)
					{
						__builder2.OpenElement(538, "div");
						__builder2.AddAttribute(539, "id", "card-inf");
						__builder2.AddAttribute(540, "class", "col-auto card tln-card " + (UseSmallCards ? "tln-card-sm" : ""));
						__builder2.OpenElement(541, "button");
						__builder2.AddAttribute(542, "class", "btn d-flex");
						__builder2.AddAttribute(543, "type", "button");
						__builder2.AddAttribute(544, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChangeEditMD(EDModes.Inf)));
						__builder2.AddMarkupContent(545, "<i class=\"bi bi-info-square d-flex\"></i><i class=\"bi d-none\"></i>");
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					__builder2.CloseElement();

					// Date editor: start date and time, end date and time, and the item type
					// picker.
					if (edMd == EDModes.eDate)
					{
						__builder2.OpenElement(546, "div");
						__builder2.AddAttribute(547, "id", "ipg_start");
						__builder2.AddAttribute(548, "class", "col-auto");
						__builder2.OpenElement(549, "div");
						__builder2.AddAttribute(550, "class", "input-group");
						__builder2.AddMarkupContent(551, "<span class=\"input-group-text\"><i class=\"bi bi-calendar-date\"></i></span>\r\n\t\t\t\t\t\t\t\t\t");
						// InputDate keeps its own change binding. The extra oninput attribute is
						// passed through to the input element, so OnStartDtInput sees each edit
						// before the component's own update.
						__builder2.OpenComponent<InputDate<DateTime?>>(552);
						__builder2.AddAttribute(553, "class", "form-control form-control-sm");
						__builder2.AddAttribute(554, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnStartDtInput(e)));
						// The lower bound is the first of January ten years before the current
						// year, computed anew on every render.
						__builder2.AddAttribute(555, "min", (DateTime.Now.Year - 10).ToString() + "-01-01");
						__builder2.AddAttribute(556, "max", "2034-12-31");
						__builder2.AddAttribute(557, "lang", "de-de");
						__builder2.AddAttribute(558, "Value", curItem.start);
						// The oninput handler sets the checked date with its time; the binding only fills a missing one.
						__builder2.AddAttribute(559, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => curItem.start ??= value));
						__builder2.AddAttribute(560, "ValueExpression", (Expression<Func<DateTime?>>)(() => curItem.start));
						__builder2.CloseComponent();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(561, "\r\n\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(562, "div");
						__builder2.AddAttribute(563, "class", "input-group");
						__builder2.AddMarkupContent(564, "<span class=\"input-group-text\"><i class=\"bi bi-watch\"></i></span>");
						string startTmCls = "";
						// valFields holds key/flag pairs. When "stm" is missing, FirstOrDefault
						// returns a pair with a null key and the class stays empty. A true flag
						// gives "modified valid"; a present false flag gives "modified invalid".
						KeyValuePair<string, bool> startTmVal = valFields.FirstOrDefault(p => p.Key == "stm");
						if (startTmVal.Value)
						{
							startTmCls = "modified valid";
						}
						else if (startTmVal.Key != null && !startTmVal.Value)
						{
							startTmCls = "modified invalid";
						}
						// Plain time input with two handlers. oninput calls OnStartTmInput on each
						// edit, and the onchange binder parses the "HH:mm:ss" invariant text into
						// curItem.tms when the field is committed. The value attribute is
						// formatted the same way.
						__builder2.OpenElement(565, "input");
						__builder2.AddAttribute(566, "type", "time");
						__builder2.AddAttribute(567, "class", "form-control form-control-sm " + startTmCls);
						__builder2.AddAttribute(568, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnStartTmInput(e)));
						__builder2.AddAttribute(569, "value", BindConverter.FormatValue(curItem.tms, "HH:mm:ss", CultureInfo.InvariantCulture));
						__builder2.AddAttribute(570, "onchange", EventCallback.Factory.CreateBinder(this, (TimeOnly? value) => curItem.tms = value, curItem.tms, "HH:mm:ss", CultureInfo.InvariantCulture));
						// SetUpdatesAttributeName tells the renderer that onchange updates value.
						// The diff then knows the DOM value may differ from the last rendered one.
						__builder2.SetUpdatesAttributeName("value");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(571, "\r\n\t\t\t\t\t\t\t");
						__builder2.OpenElement(572, "div");
						__builder2.AddAttribute(573, "id", "ipg_end");
						// mdur is added when the allday bit of pri is on.
						__builder2.AddAttribute(574, "class", "col-auto " + ((curItem.pri & (short)EvPrio.allday) > 0 ? "mdur" : ""));
						__builder2.OpenElement(575, "div");
						__builder2.AddAttribute(576, "class", "input-group input-group-sm");
						__builder2.OpenElement(577, "div");
						__builder2.AddAttribute(578, "class", "input-group-text");
						__builder2.AddAttribute(579, "style", "padding:.25rem .5rem;");
						__builder2.OpenElement(580, "div");
						__builder2.AddAttribute(581, "class", "dropup dropup-center");
						__builder2.AddMarkupContent(582, "<button class=\"btn dropdown-toggle\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\"><i class=\"bi bi-calendar-range\"></i></button>\r\n\t\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(583, "ul");
						__builder2.AddAttribute(584, "class", "dropdown-menu dropdown-menu-dark");
						__builder2.OpenElement(585, "li");
						__builder2.OpenElement(586, "a");
						__builder2.AddAttribute(587, "class", "dropdown-item");
						__builder2.AddAttribute(588, "href", "javascript:void(0)");
						// The two menu entries pass true for "Dauer (h)" and false for
						// "Datum/Zeit" to SetSpan, and store its result as the new pri. The dropup
						// itself opens through Bootstrap data attributes.
						__builder2.AddAttribute(589, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { curItem.pri = SetSpan(curItem.pri, true); }));
						__builder2.AddContent(590, "Dauer (h)");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(591, " \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(592, "li");
						__builder2.OpenElement(593, "a");
						__builder2.AddAttribute(594, "class", "dropdown-item");
						__builder2.AddAttribute(595, "href", "javascript:void(0)");
						__builder2.AddAttribute(596, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { curItem.pri = SetSpan(curItem.pri, false); }));
						__builder2.AddContent(597, "Datum/Zeit");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						// The end time class is computed only when an "etm" entry exists and the
						// item has an end. A true flag gives valid. Otherwise, messages on the
						// field tme make it invalid, and without such messages it is only invwarn.
						// Example: etm false, end set, no tme message → "modified invwarn".
						KeyValuePair<string, bool> endTmVal = valFields.FirstOrDefault(p => p.Key == "etm");
						IEnumerable<string> endTmMsgs = edContext.GetValidationMessages(edContext.Field("tme"));
						string endTmCls = "";
						if (endTmVal.Key != null && curItem.end.HasValue)
						{
							endTmCls = endTmVal.Value ? "modified valid" : endTmMsgs.Count() > 0 ? "modified invalid" : "modified invwarn";
						}
						// The end date input is rendered only while the allday bit is clear. With
						// the bit set, only the time input remains.
						if ((curItem.pri & (short)EvPrio.allday) < 1)
						{
							__builder2.OpenComponent<InputDate<DateTime?>>(598);
							__builder2.AddAttribute(599, "class", "form-control form-control-sm");
							__builder2.AddAttribute(600, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnEndDtInput(e)));
							__builder2.AddAttribute(601, "Value", curItem.end);
							// The oninput handler sets the checked end. The binding fills a missing one only with a date from the
							// start's day on: a date before it is refused, a same-day date waits for its end time.
							__builder2.AddAttribute(602, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => curItem.end ??= value >= curItem.start?.Date ? value : null));
							__builder2.AddAttribute(603, "ValueExpression", (Expression<Func<DateTime?>>)(() => curItem.end));
							__builder2.CloseComponent();
						}
						// End time input, built like the start time: oninput goes to OnEndTmInput,
						// and onchange parses the text into curItem.tme.
						__builder2.OpenElement(604, "input");
						__builder2.AddAttribute(605, "type", "time");
						__builder2.AddAttribute(606, "class", "form-control " + endTmCls);
						__builder2.AddAttribute(607, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnEndTmInput(e)));
						__builder2.AddAttribute(608, "value", BindConverter.FormatValue(curItem.tme, "HH:mm:ss", CultureInfo.InvariantCulture));
						__builder2.AddAttribute(609, "onchange", EventCallback.Factory.CreateBinder(this, (TimeOnly? value) => curItem.tme = value, curItem.tme, "HH:mm:ss", CultureInfo.InvariantCulture));
						__builder2.SetUpdatesAttributeName("value");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.OpenElement(610, "div");
						__builder2.AddAttribute(611, "id", "ip_tp");
						// fmx is added only when there are no validation messages, and lr when the
						// allday bit is set.
						__builder2.AddAttribute(612, "class", (valMsgCount < 1 ? "fmx" : "") + " grp-col " + ((curItem.pri & (short)EvPrio.allday) > 0 ? "lr" : ""));
						__builder2.OpenElement(613, "div");
						__builder2.AddAttribute(614, "class", "btn-group dropup");
						EField typeField = EField.typ;
						// The item type is the low four bits of ctp: 0 shows the box icon, 1 the
						// span icon, and any other value the back icon. Examples: ctp 17 → 17 & 15
						// = 1 → span; ctp 34 → 2 → back.
						int itemType = curItem.ctp & 15;
						__builder2.OpenElement(615, "button");
						__builder2.AddAttribute(616, "class", "btn btn-sm dropdown-toggle");
						__builder2.AddAttribute(617, "data-bs-toggle", "dropdown");
						__builder2.OpenElement(618, "i");
						__builder2.AddAttribute(619, "class", itemType == 1 ? "bf-span" : itemType == 0 ? "bf-box" : "bi bi-back");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(620, "\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(621, "ul");
						__builder2.AddAttribute(622, "class", "dropdown-menu");
						__builder2.OpenElement(623, "li");
						__builder2.OpenElement(624, "a");
						__builder2.AddAttribute(625, "class", "dropdown-item");
						__builder2.AddAttribute(626, "style", "");
						__builder2.AddAttribute(627, "href", "javascript:void(0)");
						// Box is always offered and sets type 0 through OnEdItemChange.
						__builder2.AddAttribute(628, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdItemChange(typeField, 0)));
						__builder2.AddMarkupContent(629, "<i class=\"bf-box\"></i>");
						__builder2.AddMarkupContent(630, "<div>Box</div>");
						__builder2.CloseElement();
						__builder2.CloseElement();
						// Span (1) and back (2) are offered only when both start and end are set.
						if (curItem.start.HasValue && curItem.end.HasValue)
						{
							__builder2.OpenElement(631, "li");
							__builder2.OpenElement(632, "a");
							__builder2.AddAttribute(633, "class", "dropdown-item");
							__builder2.AddAttribute(634, "style", "");
							__builder2.AddAttribute(635, "href", "javascript:void(0)");
							__builder2.AddAttribute(636, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdItemChange(typeField, 1)));
							__builder2.AddMarkupContent(637, "<i class=\"bf-span\"></i>");
							__builder2.AddMarkupContent(638, "<div>Spanne</div>");
							__builder2.CloseElement();
							__builder2.CloseElement();
							__builder2.AddMarkupContent(639, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
							__builder2.OpenElement(640, "li");
							__builder2.OpenElement(641, "a");
							__builder2.AddAttribute(642, "class", "dropdown-item");
							__builder2.AddAttribute(643, "style", "");
							__builder2.AddAttribute(644, "href", "javascript:void(0)");
							__builder2.AddAttribute(645, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdItemChange(typeField, 2)));
							__builder2.AddMarkupContent(646, "<i class=\"bi bi-back\"></i>");
							__builder2.AddMarkupContent(647, "<div>Hinten</div>");
							__builder2.CloseElement();
							__builder2.CloseElement();
						}
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					else if (edMd == EDModes.eTopic)
					{
						// The priority is the low three bits of pri. Only 1 to 3 have their own
						// color; 0 and the values 4 to 7 fall to the default color. Example: pri
						// 10 → 10 & 7 = 2 → the second color.
						int prio = curItem.pri & 7;
						__builder2.OpenElement(648, "div");
						__builder2.AddAttribute(649, "class", "col-auto card tln-card ed-prio");
						__builder2.OpenElement(650, "div");
						__builder2.AddAttribute(651, "class", "btn-group dropup");
						__builder2.AddAttribute(652, "style", "margin:0 .2rem;height:100%;width:100%;");
						__builder2.OpenElement(653, "button");
						__builder2.AddAttribute(654, "class", "btn btn-sm dropdown-toggle");
						__builder2.AddAttribute(655, "data-bs-toggle", "dropdown");
						string prioColor = prio switch
						{
							3 => "rgba(253,68,68,.8)",
							2 => "rgba(252,108,8,.8)",
							1 => "rgba(255,198,110,.8)",
							_ => "rgba(143,223,130,.8)"
						};
						__builder2.AddAttribute(656, "style", "background-color: " + prioColor + ";");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(657, "\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(658, "ul");
						__builder2.AddAttribute(659, "class", "dropdown-menu dropdown-menu-end");
						__builder2.AddAttribute(660, "style", "min-width:3.2rem;padding:0 .1rem;");
						__builder2.OpenElement(661, "li");
						__builder2.OpenElement(662, "a");
						__builder2.AddAttribute(663, "class", "dropdown-item");
						__builder2.AddAttribute(664, "style", "background-color: rgba(253,68,68,.8);");
						// The four swatches pass the fixed priorities 3, 2, 1 and 0 to
						// OnSetItemPrio. They carry no text, only their background color.
						__builder2.AddAttribute(665, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetItemPrio(3)));
						__builder2.AddAttribute(666, "href", "javascript:void(0)");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(667, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(668, "li");
						__builder2.OpenElement(669, "a");
						__builder2.AddAttribute(670, "class", "dropdown-item");
						__builder2.AddAttribute(671, "style", "background-color: rgba(252,108,8,.8);");
						__builder2.AddAttribute(672, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetItemPrio(2)));
						__builder2.AddAttribute(673, "href", "javascript:void(0)");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(674, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(675, "li");
						__builder2.OpenElement(676, "a");
						__builder2.AddAttribute(677, "class", "dropdown-item");
						__builder2.AddAttribute(678, "style", "background-color: rgba(255,198,110,.8);");
						__builder2.AddAttribute(679, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetItemPrio(1)));
						__builder2.AddAttribute(680, "href", "javascript:void(0)");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(681, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(682, "li");
						__builder2.OpenElement(683, "a");
						__builder2.AddAttribute(684, "class", "dropdown-item");
						__builder2.AddAttribute(685, "style", "background-color: rgba(143,223,130,.8);");
						__builder2.AddAttribute(686, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetItemPrio(0)));
						__builder2.AddAttribute(687, "href", "javascript:void(0)");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.OpenElement(688, "div");
						__builder2.AddAttribute(689, "id", "ed_tt");
						__builder2.AddAttribute(690, "class", "col-auto px-0");
						__builder2.AddAttribute(691, "style", "display:flex;align-items:center;");
						__builder2.OpenElement(692, "div");
						__builder2.AddAttribute(693, "class", "input-group");
						__builder2.AddMarkupContent(694, "<div class=\"input-group-text\"><i class=\"bi bi-pencil\"></i></div>\r\n\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t\t");
						// Title input. The component's binding writes stxt on change, and the
						// extra oninput, passed through to the input element, calls
						// OnItemTextInput on each keystroke.
						__builder2.OpenComponent<InputText>(695);
						__builder2.AddAttribute(696, "class", "form-control");
						__builder2.AddAttribute(697, "placeholder", "Titel / Kurzbeschreibung");
						__builder2.AddAttribute(698, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnItemTextInput));
						__builder2.AddAttribute(699, "Value", curItem.stxt);
						__builder2.AddAttribute(700, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => curItem.stxt = value));
						__builder2.AddAttribute(701, "ValueExpression", (Expression<Func<string>>)(() => curItem.stxt));
						__builder2.CloseComponent();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.OpenElement(702, "div");
						__builder2.AddAttribute(703, "id", "ed_etx");
						__builder2.AddAttribute(704, "class", "col-auto px-0");
						__builder2.AddAttribute(705, "style", "display:flex;align-items:center;");
						__builder2.OpenElement(706, "div");
						__builder2.AddAttribute(707, "class", "input-group");
						__builder2.AddMarkupContent(708, "<div class=\"input-group-text\"><i class=\"bi bi-pencil\"></i></div>\r\n\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t\t");
						// Extra text input, bound the same way as the title but without an input
						// handler.
						__builder2.OpenComponent<InputText>(709);
						__builder2.AddAttribute(710, "class", "form-control");
						__builder2.AddAttribute(711, "placeholder", "Zusatz-Text");
						__builder2.AddAttribute(712, "Value", curItem.exTxt);
						__builder2.AddAttribute(713, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => curItem.exTxt = value));
						__builder2.AddAttribute(714, "ValueExpression", (Expression<Func<string>>)(() => curItem.exTxt));
						__builder2.CloseComponent();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.OpenElement(715, "div");
						__builder2.AddAttribute(716, "id", "ip_ico");
						// col is added only when no validation messages exist.
						__builder2.AddAttribute(717, "class", (valMsgCount < 1 ? "col" : "") + " px-0");
						__builder2.OpenElement(718, "div");
						__builder2.AddAttribute(719, "class", "btn-group dropup");
						__builder2.AddMarkupContent(720, "<button class=\"btn dropdown-toggle\" type=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\"><i class=\"bi bi-circle-square fs-5\" style=\"color: var(--bs-gray-800);\"></i></button>\r\n\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(721, "ul");
						__builder2.AddAttribute(722, "class", "dropdown-menu dropdown-menu-lg-end");
						__builder2.OpenElement(723, "li");
						__builder2.AddAttribute(724, "style", "display: flex;flex-direction: row;flex-wrap:wrap;");
						// Icon picker, rendered only when lstIco is loaded. Its first button
						// passes 0, which clears the icon.
						if (lstIco != null)
						{
							__builder2.OpenElement(725, "button");
							__builder2.AddAttribute(726, "class", "btn");
							__builder2.AddAttribute(727, "type", "button");
							__builder2.AddAttribute(728, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdItemChange(EField.ico, 0)));
							__builder2.AddMarkupContent(729, "<i class=\"bi bi-circle d-flex\"></i><i class=\"bi bi-slash-lg d-flex\"></i><i class=\"bi bi-circle-square d-flex\"></i>");
							__builder2.CloseElement();
							foreach (short isi in lstIco)
							{
								__builder2.OpenElement(730, "button");
								// The class is built from the icon code in lowercase hex. Below
								// 256 the prefix is bfi-, otherwise bic-. Examples: 255 →
								// "bfi-ff", 256 → "bic-100". A negative short also counts as below
								// 256 and is written as four hex digits, so -1 → "bfi-ffff".
								__builder2.AddAttribute(731, "class", "btn " + (isi < 256 ? "bfi-" : "bic-") + Convert.ToString(isi, 16));
								__builder2.AddAttribute(732, "type", "button");
								__builder2.AddAttribute(733, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdItemChange(EField.ico, isi)));
								__builder2.AddMarkupContent(734, "<i></i>");
								__builder2.CloseElement();
							}
						}
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					else if (edMd == EDModes.eUser)
					{
						// Target editor, which assigns the item to a group or to a member.
						__builder2.OpenElement(735, "div");
						__builder2.AddAttribute(736, "class", "col-auto grp-col");
						__builder2.OpenElement(737, "div");
						__builder2.AddAttribute(738, "class", "input-group input-group-sm");
						__builder2.OpenElement(739, "div");
						__builder2.AddAttribute(740, "class", "input-group-text");
						__builder2.OpenElement(741, "div");
						__builder2.AddAttribute(742, "class", "dropup dropup-center");
						__builder2.OpenElement(743, "button");
						__builder2.AddAttribute(744, "class", "btn dropdown-toggle d-flex");
						__builder2.AddAttribute(745, "data-bs-toggle", "dropdown");
						__builder2.AddAttribute(746, "aria-expanded", "false");
						__builder2.OpenElement(747, "i");
						// InpGroupMD switches the choice list between groups and members. The two
						// menu entries only set it, and the next render rebuilds the choices.
						__builder2.AddAttribute(748, "class", "bi " + (InpGroupMD ? "bi-people" : "bi-person"));
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(749, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(750, "ul");
						__builder2.AddAttribute(751, "class", "dropdown-menu dropdown-menu-dark");
						__builder2.OpenElement(752, "li");
						__builder2.OpenElement(753, "a");
						__builder2.AddAttribute(754, "class", "dropdown-item d-flex");
						__builder2.AddAttribute(755, "href", "javascript:void(0)");
						__builder2.AddAttribute(756, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { InpGroupMD = false; }));
						__builder2.AddMarkupContent(757, "<i class=\"bi bi-person-fill\"></i>");
						__builder2.AddMarkupContent(758, "<div class=\"ms-1\">Mitarbeiter</div>");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(759, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(760, "li");
						__builder2.OpenElement(761, "a");
						__builder2.AddAttribute(762, "class", "dropdown-item d-flex");
						__builder2.AddAttribute(763, "href", "javascript:void(0)");
						__builder2.AddAttribute(764, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { InpGroupMD = true; }));
						__builder2.AddMarkupContent(765, "<i class=\"bi bi-people-fill\"></i>");
						__builder2.AddMarkupContent(766, "<div class=\"ms-1\">Gruppe</div>");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						// selGrp is the lstGrp entry for the item's group, or G0 when the item has
						// none. First needs that id in lstGrp and throws InvalidOperationException
						// otherwise, so lstGrp must hold G0 and every group an item refers to.
						BFUGroup selGrp = curItem.group != null
							? lstGrp.First(p => p.id == curItem.group)
							: lstGrp.First(p => p.id == "G0");
						// In group mode the choices are all ids starting with 'G', which includes
						// G0. In member mode they are all ids starting with 'M', with G0 inserted
						// first so the item can be set back to ungrouped.
						List<BFUGroup> grpChoices = lstGrp.Where(p => p.id.StartsWith(InpGroupMD ? "G" : "M")).ToList();
						if (!InpGroupMD)
						{
							grpChoices.Insert(0, lstGrp.First(p => p.id == "G0"));
						}
						// noGrpSet is true unless the selection fits the current mode: a real
						// group other than G0 in group mode, or a member in member mode. Example:
						// group mode with item group "M-3" counts as not set, so the field loses
						// its set class and the clear button is hidden.
						bool noGrpSet = !((InpGroupMD && selGrp.id.StartsWith('G') && !selGrp.id.Equals("G0")) || (!InpGroupMD && selGrp.id.StartsWith("M")));
						__builder2.OpenElement(767, "div");
						__builder2.AddAttribute(768, "class", "dropdown form-control d-flex " + (noGrpSet ? "" : "set"));
						__builder2.AddAttribute(769, "style", "padding:0;border:none;");
						__builder2.OpenElement(770, "button");
						__builder2.AddAttribute(771, "class", "dropdown-toggle btn");
						__builder2.AddAttribute(772, "data-bs-toggle", "dropdown");
						__builder2.AddContent(773, selGrp.nsrt + "(" + selGrp.gname + ")");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(774, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(775, "ul");
						__builder2.AddAttribute(776, "class", "dropdown-menu");
						if (grpChoices != null)
						{
							foreach (BFUGroup gpi in grpChoices)
							{
								__builder2.OpenElement(777, "li");
								__builder2.OpenElement(778, "a");
								__builder2.AddAttribute(779, "href", "javascript:void(0)");
								__builder2.AddAttribute(780, "class", "dropdown-item");
								// foreach gives gpi a fresh variable on each pass, so every
								// entry's closure passes its own id to OnGroupChange.
								__builder2.AddAttribute(781, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGroupChange(gpi.id)));
								// Label per entry: G0 gets a fixed text, groups show "nsrt
								// (gname)", and members show "gname ('nsrt')".
								__builder2.AddContent(782, gpi.id == "G0" ? "Ungruppiert (ung)" : gpi.id.StartsWith('G') ? gpi.nsrt + " (" + gpi.gname + ")" : gpi.gname + " ('" + gpi.nsrt + "')");
								__builder2.CloseElement();
								__builder2.CloseElement();
							}
						}
						__builder2.CloseElement();
						__builder2.AddMarkupContent(783, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(784, "div");
						__builder2.AddAttribute(785, "class", "d-flex align-items-center");
						__builder2.OpenElement(786, "button");
						__builder2.AddAttribute(787, "class", "btn btn-sm " + (noGrpSet ? "d-none" : ""));
						__builder2.AddAttribute(788, "type", "button");
						__builder2.AddAttribute(789, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGroupInpDelClick));
						__builder2.AddMarkupContent(790, "<i class=\"bi bi-x-lg\"></i>");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					else if (edMd == EDModes.eCt)
					{
						__builder2.OpenElement(791, "div");
						__builder2.AddAttribute(792, "id", "ipg_ct");
						__builder2.AddAttribute(793, "class", "col grp-col");
						__builder2.AddMarkupContent(794, "<div class=\"gico\"><i class=\"bi bi-person-bounding-box\"></i></div>\r\n\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(795, "div");
						__builder2.AddAttribute(796, "class", "btn-group " + (selCt != null ? "sct" : ""));
						// Contact editor. A null lstCt shows the loading spinner. After SetLstCt
						// has supplied a list, the picker is shown even when that list is empty.
						if (lstCt == null)
						{
							__builder2.OpenElement(797, "div");
							__builder2.AddAttribute(798, "class", "d-flex align-items-center");
							__builder2.AddAttribute(799, "style", "flex:1;padding-left:.8rem;");
							__builder2.OpenComponent<SvgSpinnerSm>(800);
							__builder2.AddAttribute(801, "AutoRun", true);
							__builder2.AddAttribute(802, "Width", "2.4rem");
							__builder2.AddAttribute(803, "AlignV", false);
							__builder2.AddAttribute(804, "ColGap", "1.2rem");
							__builder2.AddAttribute(805, "Subj", "Kontakte werden geladen...");
							__builder2.CloseComponent();
							__builder2.CloseElement();
						}
						else if (selCt != null)
						{
							__builder2.OpenElement(806, "div");
							__builder2.AddAttribute(807, "class", "ctsel d-flex flex-grow-1");
							__builder2.AddMarkupContent(808, "<div><i class=\"bi bi-person\"></i></div>");
							__builder2.OpenElement(809, "label");
							// Name, Plz and Ort are HTML-encoded before being joined into raw
							// markup, because a MarkupString is inserted into the page without
							// further escaping.
							__builder2.AddContent(810, (MarkupString)("<div>" + System.Net.WebUtility.HtmlEncode(selCt.Name) + "</div><small>" + System.Net.WebUtility.HtmlEncode(selCt.Plz + " " + selCt.Ort) + "</small>"));
							__builder2.CloseElement();
							__builder2.CloseElement();
						}
						__builder2.OpenElement(811, "div");
						__builder2.AddAttribute(812, "class", "d-flex");
						__builder2.OpenElement(813, "div");
						__builder2.AddAttribute(814, "class", "dropup");
						__builder2.AddAttribute(815, "style", "flex:1 1 0;");
						__builder2.OpenElement(816, "input");
						__builder2.AddAttribute(817, "id", "ipctn");
						__builder2.AddAttribute(818, "class", "form-control dropdown-toggle h-100");
						__builder2.AddAttribute(819, "type", "text");
						__builder2.AddAttribute(820, "role", "button");
						__builder2.AddAttribute(821, "data-bs-toggle", "dropdown");
						__builder2.AddAttribute(822, "data-bs-offset", "[30,4]");
						__builder2.AddAttribute(823, "placeholder", "Kontaktauswahl");
						__builder2.AddAttribute(824, "style", "border:none;");
						// Text typed here goes to OnCtDropdownInput. The list below is filtered by
						// ctFilt as it stands at render time.
						__builder2.AddAttribute(825, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCtDropdownInput(e)));
						__builder2.CloseElement();
						__builder2.AddMarkupContent(826, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(827, "ul");
						__builder2.AddAttribute(828, "class", "dropdown-menu dropdown-menu-dark dropdown-menu-end");
						if (lstCt != null)
						{
							// The list is filtered by ctFilt on Corp or Name, ignoring case under
							// the invariant culture; a null ctFilt shows the full list. An empty
							// string behaves differently from null: it matches every contact with
							// a non-null Corp or Name but drops contacts where both are null.
							// Example: "ÄR" matches a Name containing "är".
							IList<BFCont> ctList = ctFilt != null
								? lstCt.Where(p => (p.Corp != null && p.Corp.Contains(ctFilt, StringComparison.InvariantCultureIgnoreCase))
									|| (p.Name != null && p.Name.Contains(ctFilt, StringComparison.InvariantCultureIgnoreCase))).ToList()
								: lstCt;
							foreach (BFCont ct in ctList)
							{
								string ctId = ct.Id;
								__builder2.OpenElement(829, "li");
								__builder2.OpenElement(830, "a");
								__builder2.AddAttribute(831, "href", "javascript:void(0)");
								__builder2.AddAttribute(832, "class", "dropdown-item");
								// ctId is copied per contact, so each entry's closure passes its
								// own id. The false argument goes to UpdateItemCt unchanged.
								__builder2.AddAttribute(833, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateItemCt(ctId, false)));
								__builder2.OpenElement(834, "i");
								// Private contacts get the bfi-cont icon; every other type gets
								// the person icon.
								__builder2.AddAttribute(835, "class", ct.tp == BFCType.Private ? "bfi-cont" : "bi bi-person-fill");
								__builder2.CloseElement();
								__builder2.OpenElement(836, "div");
								__builder2.OpenElement(837, "div");
								__builder2.AddContent(838, ct.Name);
								__builder2.AddContent(839, " ");
								__builder2.AddContent(840, ct.VName);
								__builder2.AddContent(841, " ");
								__builder2.AddContent(842, ct.Corp);
								__builder2.CloseElement();
								__builder2.OpenElement(843, "small");
								__builder2.AddContent(844, ct.Plz);
								__builder2.AddContent(845, " ");
								__builder2.AddContent(846, ct.Ort);
								__builder2.CloseElement();
								__builder2.CloseElement();
								__builder2.CloseElement();
								__builder2.CloseElement();
							}
						}
						__builder2.CloseElement();
						// This arrow button opens the dropup through an inline JavaScript call
						// rather than through Bootstrap data attributes.
						__builder2.AddMarkupContent(847, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t<button class=\"btn dropdown-toggle\" type=\"button\" onclick=\"bfapp.bfCt.showEdDropUp()\"></button>");
						__builder2.CloseElement();
						__builder2.AddMarkupContent(848, "\r\n\t\t\t\t\t\t\t\t\t\t");
						__builder2.OpenElement(849, "button");
						__builder2.AddAttribute(850, "class", "btn");
						__builder2.AddAttribute(851, "type", "button");
						__builder2.AddAttribute(852, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCtDlg));
						__builder2.AddMarkupContent(853, "<i class=\"bi bi-box-arrow-up-right\"></i>");
						__builder2.CloseElement();
						if (selCt != null)
						{
							__builder2.OpenElement(854, "button");
							__builder2.AddAttribute(855, "class", "btn");
							__builder2.AddAttribute(856, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveSelCt));
							__builder2.AddMarkupContent(857, "<i class=\"bi bi-x-lg\"></i>");
							__builder2.CloseElement();
						}
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					else if (edMd == EDModes.Inf)
					{
						// Info panel, only for items with mdt set; the markup labels that value as
						// the last modification. mus is checked before its Name is read.
						if (curItem.mdt.HasValue)
						{
							__builder2.OpenElement(858, "div");
							__builder2.AddAttribute(859, "id", "ip_inf");
							__builder2.AddAttribute(860, "class", "col grp-col");
							__builder2.OpenElement(861, "div");
							__builder2.AddAttribute(862, "class", "d-flex");
							__builder2.AddMarkupContent(863, "<div class=\"bfi\"><i class=\"bi bi-info-square\"></i></div>\r\n\t\t\t\t\t\t\t\t\t");
							__builder2.OpenElement(864, "div");
							__builder2.AddAttribute(865, "style", "line-height:1.2rem;margin-right:.4rem;");
							__builder2.OpenElement(866, "div");
							__builder2.AddMarkupContent(867, "<small style=\"font-size:.8rem;\">last time modified:</small>");
							__builder2.OpenElement(868, "div");
							__builder2.AddAttribute(869, "class", "ms-2");
							__builder2.AddAttribute(870, "style", "font-size:.825rem;font-weight:600;");
							__builder2.AddContent(871, curItem.mdt);
							__builder2.CloseElement();
							__builder2.CloseElement();
							if (curItem.mus != null)
							{
								__builder2.OpenElement(872, "div");
								__builder2.AddMarkupContent(873, "<small style=\"font-size:.8rem;\">by user:</small>");
								__builder2.OpenElement(874, "div");
								__builder2.AddContent(875, curItem.mus?.Name);
								__builder2.CloseElement();
								__builder2.CloseElement();
							}
							__builder2.CloseElement();
							__builder2.CloseElement();
							__builder2.AddMarkupContent(876, "\r\n\t\t\t\t\t\t\t\t");
							__builder2.OpenElement(877, "div");
							__builder2.AddAttribute(878, "class", "d-flex");
							__builder2.AddMarkupContent(879, "<div class=\"inl-alert me-2 align-items-center\"><i class=\"bi bi-exclamation-square fs-2 me-2\" style=\"color:var(--bs-warning)\"></i><small class=\"text-black-50\" style=\"line-height: 1.125rem;font-size: .82rem;\">Verlauf nur bei aktiver Netzverbindung</small></div>\r\n\t\t\t\t\t\t\t\t\t");
							__builder2.OpenElement(880, "button");
							// The history button is disabled when lstHst is null or empty.
							// Otherwise it switches history mode through OnHistModeToggle.
							__builder2.AddAttribute(881, "class", "btn btn-secondary d-flex align-items-center justify-content-center" + (lstHst == null ? " disabled" : lstHst.Count > 0 ? "" : " disabled"));
							__builder2.AddAttribute(882, "type", "button");
							__builder2.AddAttribute(883, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHistModeToggle()));
							__builder2.AddMarkupContent(884, "<i class=\"bi bi-clock-history d-flex\" style=\"font-size:1.5rem;\"></i>");
							__builder2.CloseElement();
							__builder2.CloseElement();
							__builder2.CloseElement();
						}
					}
					// Quick "next" button, only while creating an item. In the date editor it
					// needs no messages on start or end; in the topic editor it needs no messages
					// at all; in other editors it always shows. In the topic editor its icon
					// becomes a check.
					if (IsNewMd && (edMd != EDModes.eDate || dtMsgCount < 1) && (edMd != EDModes.eTopic || valMsgCount < 1))
					{
						__builder2.OpenElement(885, "div");
						// d-none hides the button in delete and info mode.
						__builder2.AddAttribute(886, "class", "ed-qbtn " + (edMd == EDModes.Del || edMd == EDModes.Inf ? "d-none" : ""));
						__builder2.OpenElement(887, "button");
						__builder2.AddAttribute(888, "class", "btn nxt");
						__builder2.AddAttribute(889, "type", "button");
						__builder2.AddAttribute(890, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEdQBtnClick));
						__builder2.OpenElement(891, "i");
						__builder2.AddAttribute(892, "class", "bi bi-" + (edMd == EDModes.eTopic ? "check-lg" : "arrow-right"));
						__builder2.CloseElement();
						__builder2.AddMarkupContent(893, "<div></div><div></div>");
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					__builder2.OpenElement(894, "div");
					// The summary area is hidden in delete and info mode and when there are no
					// messages. The TimeLnValidation instance is captured into valSum; Blazor
					// fills such references only after the child has been rendered.
					__builder2.AddAttribute(895, "class", "val-sum " + (edMd == EDModes.Del || edMd == EDModes.Inf || valMsgCount < 1 ? "d-none" : ""));
					__builder2.OpenComponent<TimeLnValidation>(896);
					__builder2.AddComponentReferenceCapture(897, value => valSum = (TimeLnValidation)value);
					__builder2.CloseComponent();
					__builder2.AddMarkupContent(898, "\r\n\t\t\t\t\t\t\t\t");
					__builder2.OpenComponent<TLnValidationSum>(899);
					__builder2.CloseComponent();
					__builder2.CloseElement();
					// Confirmation for deleting the selected items. The cancel button sets edMd to
					// eNone, which removes this block on the next render.
					if (edMd == EDModes.Del)
					{
						__builder2.OpenElement(900, "div");
						__builder2.AddAttribute(901, "class", "alert alert-danger d-flex align-items-center");
						__builder2.AddAttribute(902, "style", "height:calc(var(--tln-card-h) - .6rem);padding:.3rem 1rem;margin:0 0 0 .4rem;align-self:center;flex:1 0 0%;justify-content:space-between;");
						__builder2.AddMarkupContent(903, "<div>Ausgew&auml;hlte(n) Termin(e) wirklich l&ouml;schen?</div>");
						__builder2.OpenElement(904, "div");
						__builder2.AddAttribute(905, "class", "btn-group btn-group-sm");
						__builder2.OpenElement(906, "button");
						__builder2.AddAttribute(907, "class", "btn btn-danger");
						__builder2.AddAttribute(908, "type", "button");
						__builder2.AddAttribute(909, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnItemDelConfirmed));
						__builder2.AddMarkupContent(910, "Löschen");
						__builder2.CloseElement();
						__builder2.OpenElement(911, "button");
						__builder2.AddAttribute(912, "class", "btn btn-secondary");
						__builder2.AddAttribute(913, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { edMd = EDModes.eNone; }));
						__builder2.AddMarkupContent(914, "<i class=\"bi bi-x-lg\"></i>");
						__builder2.CloseElement();
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					// Decides which quick buttons show. The contact button needs no preset contact
					// and no ctid on the item. The group button needs the group to be exactly
					// "G0", so a null group hides it. The third button always shows.
					bool[] popBtns = new bool[] { true, true, true };
					popBtns[0] = preCt == null && curItem.ctid == null;
					popBtns[1] = curItem.group == "G0";
					popBtns[2] = true;
					__builder2.OpenElement(915, "div");
					// fmx depends on the numeric value of edMd: with no messages, only modes whose
					// value is below 6 get it. The numbering comes from the EDModes declaration,
					// so reordering that enum changes which modes qualify.
					__builder2.AddAttribute(916, "class", "col pop-ct d-flex " + (valMsgCount < 1 && (int)edMd < 6 ? "fmx" : ""));
					__builder2.OpenElement(917, "div");
					__builder2.AddAttribute(918, "class", "col d-flex flex-nowrap pop-right");
					__builder2.OpenElement(919, "div");
					__builder2.AddAttribute(920, "class", "d-flex");
					__builder2.OpenElement(921, "button");
					__builder2.AddAttribute(922, "type", "button");
					// In the date editor the toggle is disabled until EdOkState is true; in other
					// modes it is always enabled. Its click runs togglePopRight in the browser.
					__builder2.AddAttribute(923, "class", "btn btn-primary p-0 " + (edMd == EDModes.eDate ? (!EdOkState ? "disabled" : "") : ""));
					__builder2.AddAttribute(924, "onclick", "bfapp.bfCt.togglePopRight()");
					__builder2.AddMarkupContent(925, "<i class=\"bi bi-caret-left-fill\"></i>");
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.AddMarkupContent(926, "\r\n\t\t\t\t\t\t\t\t\t");
					__builder2.OpenElement(927, "div");
					__builder2.AddAttribute(928, "class", "card");
					__builder2.OpenElement(929, "div");
					__builder2.AddAttribute(930, "class", "d-inline-flex btn-group");
					if (popBtns[0])
					{
						__builder2.OpenElement(931, "button");
						__builder2.AddAttribute(932, "class", "btn d-flex");
						__builder2.AddAttribute(933, "type", "button");
						__builder2.AddAttribute(934, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPopBarClick(EDModes.eCt)));
						__builder2.AddMarkupContent(935, "<i class=\"bi bi-person-bounding-box\"></i>");
						__builder2.CloseElement();
					}
					if (popBtns[1])
					{
						__builder2.OpenElement(936, "button");
						__builder2.AddAttribute(937, "class", "btn d-flex");
						__builder2.AddAttribute(938, "type", "button");
						__builder2.AddAttribute(939, "style", "padding-left:.5rem;padding-right:.3rem;");
						__builder2.AddAttribute(940, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPopBarClick(EDModes.eUser)));
						__builder2.AddMarkupContent(941, "<i class=\"bi bi-people d-flex\" style=\"font-size:1.3rem;\"></i><i class=\"bi bi-arrow-right-short d-flex fs-6\" style=\"margin-left: -.4rem;margin-top: 1.2rem;\"></i>");
						__builder2.CloseElement();
					}
					if (popBtns[2])
					{
						__builder2.OpenElement(942, "button");
						__builder2.AddAttribute(943, "class", "btn d-flex");
						__builder2.AddAttribute(944, "type", "button");
						__builder2.AddAttribute(945, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPopBarClick(EDModes.eObj)));
						__builder2.AddMarkupContent(946, "<i class=\"bi bi-pin-map\"></i>");
						__builder2.CloseElement();
					}
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.CloseElement();
					__builder2.CloseElement();
				}));
				__builder.CloseComponent();
				// Hidden overlay whose inline onclick closes the pop-right panel in the browser.
				__builder.AddMarkupContent(947, "<div id=\"tl-drp\" class=\"d-none\" onclick=\"bfapp.bfCt.closeTlnPopRight()\"></div>");
			}
			else if (lstSel.Count == 1)
			{
				// View of one selected item. lstItm must contain lstSel[0], because First throws
				// if it does not.
				BFTLnItem citm = lstItm?.First(p => p.Id == lstSel[0]);
				// Same priority mapping as in the editor: pri & 7, with own colors for 1 to 3 and
				// the default for the rest.
				int prio = citm.pri & 7;
				string prioColor = prio switch
				{
					3 => "rgba(253,68,68,.8)",
					2 => "rgba(252,108,8,.8)",
					1 => "rgba(255,198,110,.8)",
					_ => "rgba(143,223,130,.8)"
				};
				__builder.OpenElement(948, "div");
				__builder.AddAttribute(949, "id", "vw-pri");
				__builder.AddAttribute(950, "class", "row");
				// The color fills the middle of a horizontal gradient that fades out at both ends.
				__builder.AddAttribute(951, "style", "background: linear-gradient(90deg, rgba(250,250,250,.1) 5%, " + prioColor + " 10%, " + prioColor + " 80%, rgba(250,250,250,.1) 100%);");
				__builder.OpenElement(952, "div");
				__builder.AddAttribute(953, "class", "text-muted");
				__builder.AddMarkupContent(954, "Priorität:&nbsp;");
				// Label text: 3 gives "sehr hoch", 2 "hoch", 1 "normal", and anything else
				// "niedrig". Example: pri 11 → 11 & 7 = 3 → "sehr hoch".
				__builder.AddContent(955, prio switch
				{
					3 => "sehr hoch",
					2 => "hoch",
					1 => "normal",
					_ => "niedrig"
				});
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.OpenElement(956, "div");
				__builder.AddAttribute(957, "id", "vw-itm");
				__builder.AddAttribute(958, "class", "ms-0");
				__builder.AddAttribute(959, "style", "justify-content:start;");
				__builder.OpenElement(960, "div");
				__builder.AddAttribute(961, "id", "vwdt");
				__builder.AddAttribute(962, "class", "d-flex ms-0 card tln-card");
				// Empty when there is no start. Otherwise it shows the short date followed by the
				// short time passed through NormTm.
				string dateText = !citm.start.HasValue ? "" : citm.start.Value.ToShortDateString() + " " + NormTm(citm.start.Value.ToShortTimeString());
				__builder.OpenElement(963, "div");
				__builder.AddAttribute(964, "class", "fs-2");
				__builder.OpenElement(965, "i");
				// Types 1 and 2 get the range icon; type 0 and types 3 to 15 get the event icon.
				__builder.AddAttribute(966, "class", "bi bi-calendar" + ((citm.ctp & 15) > 0 && (citm.ctp & 15) < 3 ? "-range" : "-event"));
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(967, "\r\n\t\t\t\t\t\t\t");
				__builder.OpenElement(968, "div");
				__builder.AddAttribute(969, "class", "tln-card-txt");
				__builder.OpenElement(970, "div");
				__builder.AddContent(971, dateText);
				__builder.CloseElement();
				__builder.OpenElement(972, "div");
				// Same choice as the edit card, with two differences. A missing start measures the
				// span from end to itself, which gives zero. FormatTSpan also receives false, and
				// the suffix "h" has no space before it.
				object endInfo;
				if (!citm.end.HasValue)
					endInfo = "";
				else if ((citm.pri & (short)EvPrio.allday) <= 0)
					endInfo = citm.end;
				else
					endInfo = FormatTSpan(citm.end.Value.Subtract(citm.start.HasValue ? citm.start.Value : citm.end.Value), false) + "h";
				__builder.AddContent(973, endInfo);
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(974, "\r\n\r\n\t\t\t\t\t\t");
				__builder.OpenElement(975, "div");
				__builder.AddAttribute(976, "id", "vwtxt");
				__builder.AddAttribute(977, "class", "col-auto card tln-card");
				__builder.AddMarkupContent(978, "<div class=\"fs-2\" style=\"width:2.2rem;\"><i class=\"bi bi-stickies d-flex\"></i><i class=\"d-flex fs-5\" style=\"margin:-1em 0 0 calc(-.8em - .2vw);\">...</i></div>\r\n\t\t\t\t\t\t\t");
				__builder.OpenElement(979, "div");
				__builder.AddAttribute(980, "class", "tln-card-txt");
				__builder.AddAttribute(981, "style", "justify-content:center;");
				__builder.OpenElement(982, "div");
				__builder.AddContent(983, citm.stxt);
				__builder.CloseElement();
				__builder.OpenElement(984, "div");
				__builder.AddContent(985, citm.exTxt);
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				if (selCt != null)
				{
					// The first character of the contact id decides the type: "K" means customer,
					// anything else private. Substring(0, 1) needs a non-empty Id.
					BFCType ctType = selCt.Id.Substring(0, 1) == "K" ? BFCType.Customer : BFCType.Private;
					__builder.OpenElement(986, "div");
					__builder.AddAttribute(987, "id", "vwct");
					__builder.AddAttribute(988, "class", "col-auto card tln-card ms-0");
					__builder.AddAttribute(989, "title", ctType == BFCType.Customer ? "Kunden-Kontakt" : "Kontakt");
					__builder.AddAttribute(990, "aria-label", ctType == BFCType.Customer ? "Kunden-Kontakt" : "Kontakt");
					__builder.OpenElement(991, "div");
					__builder.AddAttribute(992, "class", "fs-2");
					__builder.OpenElement(993, "i");
					__builder.AddAttribute(994, "class", "bi " + (ctType == BFCType.Customer ? "bi-person-bounding-box" : "bi-person-vcard"));
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.AddMarkupContent(995, "\r\n\t\t\t\t\t\t\t\t");
					__builder.OpenElement(996, "div");
					__builder.AddAttribute(997, "class", "tln-card-txt");
					__builder.OpenElement(998, "div");
					__builder.AddContent(999, selCt.Anr);
					__builder.AddContent(1000, ". ");
					__builder.AddContent(1001, selCt.Name);
					__builder.CloseElement();
					__builder.OpenElement(1002, "div");
					__builder.AddContent(1003, selCt.Plz);
					__builder.AddContent(1004, " ");
					__builder.AddContent(1005, selCt.Ort);
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.CloseElement();
				}
				else if (citm.ctid != null)
				{
					// The item has a contact id but selCt is not set yet, so a spinner stands in
					// until it is.
					__builder.AddMarkupContent(1006, "<div id=\"vwct\" class=\"col-auto card align-items-center tln-card\" style=\"opacity:.85;\"><svg class=\"spinner-sm\" viewBox=\"0 0 50 50\"><circle class=\"cpth\" cx=\"25\" cy=\"25\" r=\"20\" fill=\"none\" stroke-width=\"5\"></circle></svg>\r\n\t\t\t\t\t\t\t\t<div style=\"margin:0 .4rem 0 .2rem;\">Kontakt laden...</div></div>");
				}
				if (citm.group != null && citm.group != "G0")
				{
					// When lstGrp is set it must contain the item's group. A null lstGrp leaves
					// grp null, and both text lines stay empty.
					BFUGroup grp = lstGrp?.First(p => p.id == citm.group);
					__builder.OpenElement(1007, "div");
					__builder.AddAttribute(1008, "id", "vwgrp");
					// ms adds spacing only when a contact card comes before this one.
					__builder.AddAttribute(1009, "class", "col-auto card tln-card " + (selCt != null ? "ms" : ""));
					__builder.OpenElement(1010, "div");
					__builder.AddAttribute(1011, "class", "fs-2");
					__builder.AddAttribute(1012, "style", "height:2.4rem;");
					__builder.OpenElement(1013, "i");
					__builder.AddAttribute(1014, "class", "bi " + (citm.group.StartsWith('M') ? "bi-person" : "bi-people") + " d-flex");
					__builder.CloseElement();
					__builder.AddMarkupContent(1015, "<i class=\"bi bi-arrow-right d-flex\" style=\"font-size:.7em;margin-top:calc(1.1em + 1vw);margin-left:-1em;\"></i>");
					__builder.CloseElement();
					__builder.AddMarkupContent(1016, "\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1017, "div");
					__builder.AddAttribute(1018, "class", "tln-card-txt");
					__builder.OpenElement(1019, "div");
					__builder.AddContent(1020, grp?.gname);
					__builder.CloseElement();
					__builder.OpenElement(1021, "div");
					__builder.AddContent(1022, grp?.nsrt);
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.CloseElement();
				}
				__builder.CloseElement();
			}
			else if (lstSel.Count > 1)
			{
				__builder.OpenElement(1023, "div");
				__builder.AddAttribute(1024, "class", "row msel");
				__builder.OpenElement(1025, "div");
				__builder.AddAttribute(1026, "class", "col-auto d-flex align-items-center");
				__builder.AddAttribute(1027, "style", "width: 100%;height: var(--bf-cal-vrow-h);border: 1px solid var(--bs-gray-300);margin-top: .35rem;border-radius: .3rem;background: var(--bs-gray-200);");
				__builder.AddMarkupContent(1028, "<div class=\"d-flex\" style=\"width:2em;\"><i class=\"bi bi-calendar2-fill fs-2\" style=\"color: var(--bs-gray-600);\"></i><i style=\"margin-left: -1.2em;margin-top: .5em;color: var(--bs-light);\" class=\"bi bi-check2-all fs-4\"></i></div>\r\n\t\t\t\t\t\t\t");
				__builder.OpenElement(1029, "div");
				__builder.AddAttribute(1030, "class", "d-flex justify-content-start");
				__builder.AddAttribute(1031, "style", "flex:1 1 0%;");
				__builder.AddContent(1032, "Mehrfach-Auswahl (");
				__builder.AddContent(1033, lstSel.Count);
				__builder.AddContent(1034, ")");
				__builder.CloseElement();
				__builder.AddMarkupContent(1035, "\r\n\t\t\t\t\t\t\t");
				__builder.AddMarkupContent(1036, "<div><div class=\"btn-group\"><button class=\"btn btn-del\"><i class=\"bi bi-trash\"></i></button>\r\n\t\t\t\t\t\t\t\t\t<button class=\"btn btn-cancel\"><i class=\"bi bi-x-lg\"></i></button></div></div>");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(1037, " \r\n\r\n\t\t");
			// Second page. Its header shows a back button outside archive mode, and the cancel and
			// OK pair in archive mode, where flex-row-reverse swaps the title's order.
			__builder.OpenElement(1038, "div");
			__builder.AddAttribute(1039, "class", "pgdetails");
			__builder.OpenElement(1040, "div");
			__builder.AddAttribute(1041, "class", "row ms-0 w-100 header" + (IsArchMd ? " hst" : ""));
			__builder.AddAttribute(1042, "style", "height:var(--bf-cal-header-h);");
			if (!IsArchMd)
			{
				__builder.OpenElement(1043, "div");
				__builder.OpenElement(1044, "button");
				__builder.AddAttribute(1045, "class", "btn bf-hd-btn");
				__builder.AddAttribute(1046, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSPgBackClick));
				__builder.AddMarkupContent(1047, "<i class=\"bi bi-arrow-left\"></i>");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.OpenElement(1048, "div");
			__builder.AddAttribute(1049, "class", "col-auto d-flex " + (IsArchMd ? "flex-row-reverse" : ""));
			__builder.OpenElement(1050, "div");
			// me-3 adds margin only in history mode, where the collection icon follows the title.
			__builder.AddAttribute(1051, "class", subPgMD == SPGMD.hst ? "me-3" : "");
			__builder.AddContent(1052, "Kalender - ");
			// Any subPgMD other than opt is titled "Verlauf".
			__builder.AddContent(1053, subPgMD == SPGMD.opt ? "Optionen" : "Verlauf");
			__builder.CloseElement();
			if (subPgMD == SPGMD.hst)
			{
				__builder.AddMarkupContent(1054, "<i class=\"bi bi-collection\"></i>");
			}
			__builder.CloseElement();
			if (IsArchMd)
			{
				__builder.OpenElement(1055, "div");
				__builder.AddAttribute(1056, "class", "d-flex");
				__builder.OpenElement(1057, "button");
				__builder.AddAttribute(1058, "class", "btn bf-hd-btn btn-cancel");
				__builder.AddAttribute(1059, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHistModeToggle()));
				__builder.AddMarkupContent(1060, "<i class=\"bi bi-x-lg\"></i>");
				__builder.CloseElement();
				__builder.OpenElement(1061, "button");
				// Like the OK button in the main header, it is disabled until an entry is selected
				// and calls OnEditOkClick.
				__builder.AddAttribute(1062, "class", "btn bf-hd-btn btn-ok " + (lstSel.Count < 1 ? "disabled" : ""));
				__builder.AddAttribute(1063, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditOkClick()));
				__builder.AddMarkupContent(1064, "<i class=\"bfi-arrow-back\"></i>");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			if (curPg == 1)
			{
				__builder.OpenComponent<DlgAlert>(1065);
				__builder.AddAttribute(1066, "Justify", 2);
				__builder.AddComponentReferenceCapture(1067, value => Alert = (DlgAlert)value);
				__builder.CloseComponent();
			}
			// Options page with fixed content. "to main" sets curPg to 0, which brings back the
			// main page's alert.
			if (subPgMD == SPGMD.opt)
			{
				__builder.OpenElement(1068, "div");
				__builder.AddAttribute(1069, "class", "d-flex flex-column");
				__builder.AddMarkupContent(1070, "<div><div class=\"ico-squirrel\" style=\"background-color:rgba(124,16,8,.8);height:28px;width:2rem;\"></div>\r\n\t\t\t\t\t\t<div class=\"d-flex\" style=\"height:28px\"><i class=\"ico-owl\" style=\"background-color: rgba(112,42,16,.8);\"></i></div>\r\n\t\t\t\t\t\t<div class=\"d-flex\" style=\"height:1.8rem;width:2.4rem;\"><i class=\"ico-tree\" style=\"background-color: rgba(112,42,16,.8);\"></i><i style=\"position: absolute;margin-top: 12px;margin-left: 10px;color: var(--bs-success);\" class=\"bi bi-check\"></i></div></div>\r\n\t\t\t\t\t");
				__builder.AddMarkupContent(1071, "<div>? options:</div>\r\n\t\t\t\t\t");
				__builder.AddMarkupContent(1072, "<div class=\"d-flex\" style=\"overflow-y:auto;flex:1 1 auto;\"><ul class=\"list-group\" style=\"width:45%;margin:.1rem 0 .3rem 0;\"><li class=\"list-group-item\" style=\"padding:.2rem .4rem;display:flex;align-items:center;\"><div style=\"border-radius: 50%;height: .6rem;width: .6rem;background-color: var(--bs-success);margin-right: .4rem;opacity: .8;\"></div>disable/enable stacking of non-overlapping items</li></ul></div>\r\n\t\t\t\t\t");
				__builder.OpenElement(1073, "button");
				__builder.AddAttribute(1074, "class", "btn btn-sm");
				__builder.AddAttribute(1075, "style", "border:1px solid var(--bs-gray-200)");
				__builder.AddAttribute(1076, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { curPg = 0; }));
				__builder.AddContent(1077, "to main");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			else if (subPgMD == SPGMD.hst)
			{
				__builder.OpenElement(1078, "div");
				__builder.AddAttribute(1079, "class", "hst-det d-flex flex-column");
				__builder.OpenElement(1080, "div");
				__builder.AddAttribute(1081, "class", "d-flex");
				__builder.OpenElement(1082, "ul");
				__builder.AddAttribute(1083, "class", "list-group");
				__builder.AddMarkupContent(1084, "<li class=\"list-group-item hd d-flex disabled\"><div class=\"mdt\">ge&auml;ndert</div><div class=\"usr\">von</div><div class=\"pri\"></div><div class=\"cdt\">Datum/Zeit</div><div class=\"stx\">Titel</div><div class=\"opt\">Opt</div></li>");
				// History rows; lstHst must be non-null here. Each entry is compared with the one
				// after it through GetItemChanges, and the last entry with null. Only change flags
				// 0 and 6 are used, marking the stx and opt cells with mod. Example: with three
				// entries, row 0 is compared with row 1, row 1 with row 2, and row 2 with null.
				for (int idx = 0; idx < lstHst.Count; idx++)
				{
					BFTLnItem hItm = lstHst[idx];
					string hId = hItm.Id;
					// A row is active when its Id is in lstSel. Clicking it passes that Id to
					// OnItemHistClick.
					bool isSel = lstSel.Contains(hId);
					bool[] chg = GetItemChanges(idx + 1 == lstHst.Count ? null : lstHst[idx + 1], hItm);
					int hPrio = lstHst[idx].pri & 7;
					__builder.OpenElement(1085, "li");
					__builder.AddAttribute(1086, "class", "list-group-item list-group-item-action d-flex" + (isSel ? " active" : ""));
					__builder.AddAttribute(1087, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnItemHistClick(hId)));
					__builder.OpenElement(1088, "div");
					__builder.AddAttribute(1089, "class", "mdt");
					// minf[1] goes through DateFromS64 for the date column, and minf[0] is shown
					// unchanged in the user column. Every entry therefore needs at least two minf
					// values, and its start must be set because .Value is read below.
					__builder.AddContent(1090, DateFromS64(hItm.minf[1]).ToString());
					__builder.CloseElement();
					__builder.OpenElement(1091, "div");
					__builder.AddAttribute(1092, "class", "usr");
					__builder.AddContent(1093, hItm.minf[0]);
					__builder.CloseElement();
					__builder.AddMarkupContent(1094, "\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1095, "div");
					// Priority class from pri & 7: 0 default, 1 low, 2 medium, and 3 to 7 high.
					__builder.AddAttribute(1096, "class", "pri " + (hPrio < 1 ? "tl-default" : hPrio < 2 ? "tl-prio-low" : hPrio < 3 ? "tl-prio-med" : "tl-prio-high"));
					__builder.CloseElement();
					__builder.AddMarkupContent(1097, "\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1098, "div");
					__builder.AddAttribute(1099, "class", "cdt");
					__builder.AddContent(1100, hItm.start.Value.ToShortDateString() + " " + hItm.start.Value.ToShortTimeString());
					__builder.CloseElement();
					__builder.AddMarkupContent(1101, "\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1102, "div");
					__builder.AddAttribute(1103, "class", "stx " + (chg[0] ? "mod" : ""));
					__builder.AddContent(1104, hItm.stxt);
					__builder.CloseElement();
					__builder.AddMarkupContent(1105, "\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1106, "div");
					__builder.AddAttribute(1107, "class", "opt " + (chg[6] ? "mod" : ""));
					__builder.AddMarkupContent(1108, "<div></div>");
					__builder.CloseElement();
					__builder.CloseElement();
				}
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(1109, "\r\n\t\t\t\t\t");
				__builder.OpenElement(1110, "div");
				__builder.AddAttribute(1111, "class", "d-flex");
				__builder.OpenElement(1112, "div");
				__builder.AddAttribute(1113, "class", "dti");
				// Details of the first selected entry. hSel is looked up in lstHst with First,
				// which throws when the selected Id is not in the list.
				if (lstSel.Count > 0)
				{
					BFTLnItem hSel = lstHst != null ? lstHst.First(p => p.Id == lstSel.First()) : null;
					__builder.OpenElement(1114, "div");
					__builder.AddAttribute(1115, "class");
					// minf[0] is HTML-encoded before it goes into the markup string.
					// Null-conditional access leaves the text empty when hSel or minf is null.
					__builder.AddMarkupContent(1116, "<div><label>Update von:</label><small>" + System.Net.WebUtility.HtmlEncode(hSel?.minf?[0]) + "</small></div>\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1117, "div");
					__builder.AddMarkupContent(1118, "<label>vom:</label>");
					__builder.OpenElement(1119, "small");
					__builder.AddContent(1120, hSel == null ? "" : DateFromS64(hSel.minf[1]).ToString());
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.AddMarkupContent(1121, "\r\n\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1122, "div");
					__builder.AddAttribute(1123, "class");
					__builder.OpenElement(1124, "div");
					__builder.OpenElement(1125, "div");
					__builder.AddMarkupContent(1126, "<label>start:</label>");
					__builder.OpenElement(1127, "small");
					// Without a selected entry the start shows "n.v.". The end row appears only
					// when the entry has an end.
					__builder.AddContent(1128, hSel == null ? "n.v." : hSel.start.ToString());
					__builder.CloseElement();
					__builder.CloseElement();
					if (hSel != null && hSel.end.HasValue)
					{
						__builder.OpenElement(1129, "div");
						__builder.AddMarkupContent(1130, "<label>ende:</label>");
						__builder.OpenElement(1131, "small");
						__builder.AddContent(1132, hSel.end?.ToString());
						__builder.CloseElement();
						__builder.CloseElement();
					}
					__builder.CloseElement();
					__builder.AddMarkupContent(1133, "\t\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1134, "div");
					__builder.AddContent(1135, hSel.stxt);
					__builder.CloseElement();
					__builder.AddMarkupContent(1136, "\r\n\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(1137, "div");
					__builder.AddContent(1138, hSel.exTxt);
					__builder.CloseElement();
					__builder.CloseElement();
				}
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.AddMarkupContent(1139, "\r\n\t\t\t\t\t");
				__builder.AddMarkupContent(1140, "<div class=\"btn-gp\"><div class=\"hst-bg\"><div></div></div></div>");
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
		}
	}
}
