/*
 * Renders a map layer menu as a hand-built Blazor render tree and forwards each user choice to
 * JavaScript functions under "bfmap". The menu has three parts: one base layer picked from radios,
 * an overlay that can be switched on or off and picked from radios with an opacity dropdown, and
 * an area layer toggle with its own opacity. Custom layers from the cascaded CstLayers list appear
 * only inside AuthorizeView blocks. Clicks map back to string keys ("bsmo"/"cbN" for base layers,
 * "bsms"/"osm"/"csN" for overlays). The fields cBsL and cSML hold the current keys, and the
 * handlers compare against them before changing anything.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Zalbezo.Client.Components
{
	public partial class LayerSwitcher : ComponentBase
	{
		[Inject] private IJSRuntime _js { get; set; }
		/// <summary>
		/// When true the whole menu renders with display:none. It starts hidden.
		/// </summary>
		[Parameter] public bool Hide { get; set; } = true;
		[CascadingParameter] public ClaimsPrincipal _curUsr { get; set; }
		/// <summary>
		/// A layer with tpu equal to 1 is listed as an overlay. A layer with tpu null or below 1 is
		/// listed as a base layer. A tpu above 1 shows in neither section.
		/// </summary>
		[CascadingParameter] public IList<WMS> CstLayers { get; set; }
		protected int OrthoMD { get; set; }

		/// <summary>
		/// Passed to AddMultipleAttributes: the null value in dcUnChk makes Blazor leave out the
		/// "checked" attribute, so one of these two sets marks each radio or checkbox as selected
		/// or not.
		/// </summary>
		protected Dictionary<string, object> dcChked = new() { { "checked", "true" } };
		protected Dictionary<string, object> dcUnChk = new() { { "checked", null } };

		/// <summary>
		/// Holds the last parameter value sent by OnOrthoLayerParam, one entry per layer key. A
		/// repeated key replaces the old entry.
		/// </summary>
		protected Dictionary<string, string> lport { get; set; } = new();
		protected Dictionary<string, string> lpst { get; set; } = new();

		/// <summary>
		/// The nine opacity choices offered by every opacity dropdown, shown as whole percents.
		/// </summary>
		protected List<float> prcStp = new() {
			0.15f, 0.25f, 0.35f, 0.45f, 0.55f, 0.65f, 0.75f, 0.85f, 0.95f
		};

		/// <summary>
		/// Current opacity per overlay key. During rendering each key gets stlOpc when it is first
		/// seen, and OnStLayerOpcClick overwrites it later.
		/// </summary>
		protected Dictionary<string, float> slOpc { get; set; } = new();

		protected bool CstLInit = false;

		/// <summary>
		/// Key of the visible base layer. It starts as "bsmo", matching the default radio, so that
		/// radio renders checked first.
		/// </summary>
		protected string cBsL = "bsmo";

		/// <summary>
		/// Builds the header, the base layer section, the overlay section and the area section in
		/// that order. The custom parts are drawn by separate fragments, each with its own sequence
		/// numbering.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "layer-men ol-unselectable ol-control");
			builder.AddAttribute(2, "style", Hide ? "display:none;" : "");

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "hd");
			builder.AddMarkupContent(5, "<div class=\"d-flex align-items-center\"><i class=\"bi bi-layers\"></i>Karten Einstellungen:</div>");
			builder.OpenElement(6, "button");
			builder.AddAttribute(7, "class", "btn");
			// Closing does not touch Hide. It asks the JavaScript side to hide the switcher.
			builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnHDCancelClick()));
			builder.AddMarkupContent(9, "<i class=\"bi bi-x-lg\"></i>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(10, "\r\n\t");

			// Ortho base layers
			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "class", "lsec");
			builder.AddMarkupContent(13, "<div class=\"hd\">Ortho-Basis Layer:</div>\r\n\t\t");
			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "litm");
			builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBsLayerClick(0)));
			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "form-check");
			builder.OpenElement(19, "input");
			builder.AddAttribute(20, "id", "mopArDef");
			builder.AddAttribute(21, "class", "form-check-input");
			builder.AddAttribute(22, "type", "radio");
			// Base layer index 0 always means "bsmo", the built-in aerial layer.
			builder.AddMultipleAttributes(23, cBsL == "bsmo" ? dcChked : dcUnChk);
			builder.CloseElement();
			builder.AddMarkupContent(24, "\r\n\t\t\t\t");
			builder.AddMarkupContent(25, "<label class=\"form-check-label\" for=\"mopArDef\">Basemap.at Luftbild</label>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(26, "\r\n\t\t");
			builder.OpenComponent<AuthorizeView>(27);
			// Custom base layers render only for authorized users. The AuthenticationState context
			// is not used.
			builder.AddAttribute(28, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildOrthoLayers));
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(29, "\r\n\r\n\t");

			// Overlay layers
			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "lsec");
			builder.OpenElement(32, "div");
			builder.AddAttribute(33, "class", "hd-opt litm");
			// Clicking the whole row flips uStL, which turns the current overlay on or off.
			builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOverlayOptClick()));
			builder.OpenElement(35, "div");
			builder.AddAttribute(36, "class", "form-check form-switch");
			builder.OpenElement(37, "input");
			builder.AddAttribute(38, "id", "mopStL");
			builder.AddAttribute(39, "class", "form-check-input");
			builder.AddAttribute(40, "type", "checkbox");
			builder.AddAttribute(41, "role", "switch");
			builder.AddMultipleAttributes(42, uStL ? dcChked : dcUnChk);
			builder.CloseElement();
			builder.AddMarkupContent(43, "\r\n\t\t\t\t");
			builder.AddMarkupContent(44, "<label class=\"form-check-label\" for=\"mopStL\">Overlay Karte</label>");
			builder.CloseElement();
			builder.CloseElement();

			// The default is added before the indexer reads it, so a first render never throws on
			// a missing key.
			if (!slOpc.ContainsKey("bsms")) slOpc.Add("bsms", stlOpc);
			float bsOpc = slOpc["bsms"];
			if (!slOpc.ContainsKey("osm")) slOpc.Add("osm", stlOpc);
			float osmOpc = slOpc["osm"];

			// Rebuilt on every render because "disabled" depends on uStL. A null value drops the
			// attribute, so the overlay radios are disabled only while the overlay is switched
			// off.
			var ovChked = new Dictionary<string, object>() { { "checked", "true" }, { "disabled", uStL ? null : "true" } };
			var ovUnChk = new Dictionary<string, object>() { { "checked", null }, { "disabled", uStL ? null : "true" } };
			// The trailing "disabled" class greys out the opacity buttons as well while the
			// overlay is off.
			string ovBtnCls = "btn btn-sm dropdown-toggle " + (uStL ? "" : "disabled");

			builder.OpenElement(45, "div");
			builder.AddAttribute(46, "class", "litm");
			builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStLayerClick(0)));
			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "form-check");
			builder.OpenElement(50, "input");
			builder.AddAttribute(51, "id", "most00");
			builder.AddAttribute(52, "class", "form-check-input");
			builder.AddAttribute(53, "type", "radio");
			builder.AddMultipleAttributes(54, cSML == "bsms" ? ovChked : ovUnChk);
			builder.CloseElement();
			builder.AddMarkupContent(55, "\r\n\t\t\t\t");
			builder.AddMarkupContent(56, "<label class=\"form-check-label\" for=\"most00\">basemap.at</label>");
			builder.CloseElement();
			builder.AddMarkupContent(57, "\r\n\t\t\t");
			// The dropdown is shown only for the selected overlay. Choosing a value sends index 0
			// with the new opacity.
			RenderOpcDropdown(builder, 58, cSML == "bsms", ovBtnCls, bsOpc, vf => OnStLayerOpcClick(0, vf));
			builder.CloseElement();
			builder.AddMarkupContent(59, "\r\n\t\t");

			builder.OpenElement(60, "div");
			builder.AddAttribute(61, "class", "litm");
			builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStLayerClick(1)));
			builder.OpenElement(63, "div");
			builder.AddAttribute(64, "class", "form-check");
			builder.OpenElement(65, "input");
			builder.AddAttribute(66, "id", "most01");
			builder.AddAttribute(67, "class", "form-check-input");
			builder.AddAttribute(68, "type", "radio");
			builder.AddMultipleAttributes(69, cSML == "osm" ? ovChked : ovUnChk);
			builder.CloseElement();
			builder.AddMarkupContent(70, "\r\n\t\t\t\t");
			builder.AddMarkupContent(71, "<label class=\"form-check-label\" for=\"most01\">Open Streetmap</label>");
			builder.CloseElement();
			builder.AddMarkupContent(72, "\r\n\t\t\t");
			RenderOpcDropdown(builder, 73, cSML == "osm", ovBtnCls, osmOpc, vf => OnStLayerOpcClick(1, vf));
			builder.CloseElement();
			builder.AddMarkupContent(74, "\r\n\t\t");

			builder.OpenComponent<AuthorizeView>(75);
			// The same ovChked/ovUnChk sets are passed in so custom overlay radios follow the same
			// disabled state as the built-in ones.
			builder.AddAttribute(76, "Authorized", (RenderFragment<AuthenticationState>)(context => b2 => RenderCstOverlays(b2, ovChked, ovUnChk)));
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(77, "\r\n\t");

			// Area layer
			builder.OpenComponent<AuthorizeView>(78);
			// The area layer section exists only for authorized users.
			builder.AddAttribute(79, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderFlaeSection));
			builder.CloseComponent();
			builder.CloseElement();
		}

		/// <summary>
		/// Lists custom overlays (tpu == 1). Each row's index must match the position
		/// OnStLayerClick and OnStLayerOpcClick get when they filter CstLayers the same way.
		/// </summary>
		private void RenderCstOverlays(RenderTreeBuilder builder, Dictionary<string, object> ovChked, Dictionary<string, object> ovUnChk) {
			if (CstLayers == null) return;
			// slc counts only the layers that pass the filter, so the third overlay gets slc 2 no
			// matter how many base layers come before it.
			int slc = -1;
			foreach (WMS wms in CstLayers) {
				if (wms.tpu != 1) continue;
				slc++;
				// A copy inside the loop gives each click lambda its own number. Capturing slc,
				// which is declared outside the loop, would give every lambda its final value.
				int ci = slc;
				string cs = "cs" + ci.ToString();
				if (!slOpc.ContainsKey(cs)) slOpc.Add(cs, stlOpc);
				float opc = slOpc[cs];

				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "litm");
				// The offset of 3 keeps custom indexes clear of the built-in ones (0 and 1).
				// Overlay slc 2 becomes index 5, which the handlers turn back into "cs2".
				builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStLayerClick(ci + 3)));
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "form-check");
				builder.OpenElement(5, "input");
				builder.AddAttribute(6, "id", cs);
				builder.AddAttribute(7, "class", "form-check-input");
				builder.AddAttribute(8, "type", "radio");
				builder.AddMultipleAttributes(9, cSML == cs ? ovChked : ovUnChk);
				builder.CloseElement();
				builder.AddMarkupContent(10, "\r\n\t\t\t\t\t\t\t\t\t");
				builder.OpenElement(11, "label");
				builder.AddAttribute(12, "class", "form-check-label");
				builder.AddAttribute(13, "for", cs);
				builder.AddContent(14, wms.nm);
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(15, "\r\n\t\t\t\t\t\t\t\t");
				RenderOpcDropdown(builder, 16, cSML == cs, "btn btn-sm dropdown-toggle " + (uStL ? "" : "disabled"), opc, vf => OnStLayerOpcClick(ci + 3, vf));
				builder.CloseElement();
			}
		}

		/// <summary>
		/// Customer base layers (tpu null or below 1), counted as OnBsLayerClick counts them.
		/// </summary>
		private void BuildOrthoLayers(RenderTreeBuilder builder) {
			// With no cascaded list, no custom base rows render.
			if (CstLayers == null) return;
			int slc = -1;
			foreach (WMS wms in CstLayers) {
				if (wms.tpu.HasValue && wms.tpu >= 1) continue;
				slc++;
				int ci = slc;
				string cb = "cb" + ci.ToString();
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "litm");
				// OnBsLayerClick subtracts the same offset of 3 to rebuild "cbN" and to index its
				// filtered list.
				builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBsLayerClick(ci + 3)));
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "form-check");
				builder.OpenElement(5, "input");
				builder.AddAttribute(6, "id", cb);
				builder.AddAttribute(7, "class", "form-check-input");
				builder.AddAttribute(8, "type", "radio");
				builder.AddMultipleAttributes(9, cBsL == cb ? dcChked : dcUnChk);
				builder.CloseElement();
				builder.OpenElement(10, "label");
				builder.AddAttribute(11, "class", "form-check-label");
				builder.AddAttribute(12, "for", cb);
				builder.AddContent(13, wms.nm);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
		}

		/// <summary>
		/// Draws the area layer checkbox and its opacity dropdown. The dropdown button is never
		/// disabled here.
		/// </summary>
		private void RenderFlaeSection(RenderTreeBuilder builder) {
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "lsec");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "litm");
			builder.AddAttribute(4, "style", "margin-top:.1rem;");
			builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFlaeLayerClick()));
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "form-check");
			builder.OpenElement(8, "input");
			builder.AddAttribute(9, "id", "mofl");
			builder.AddAttribute(10, "class", "form-check-input");
			builder.AddAttribute(11, "type", "checkbox");
			// uFl is nullable, so only an exact true counts as checked. Null or false renders
			// unchecked and hides the dropdown.
			builder.AddMultipleAttributes(12, uFl == true ? dcChked : dcUnChk);
			builder.CloseElement();
			builder.AddMarkupContent(13, "\r\n\t\t\t\t\t\t");
			builder.AddMarkupContent(14, "<label class=\"form-check-label\" for=\"mofl\">Flächen</label>");
			builder.CloseElement();
			builder.AddMarkupContent(15, "\r\n\t\t\t\t\t");
			RenderOpcDropdown(builder, 16, uFl == true, "btn btn-sm dropdown-toggle", flOpc, vf => OnFlaeOpcClick(vf));
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Draws the percent button and the list of prcStp choices. onSel receives the chosen
		/// fraction, for example 0.55 for the 55 % item.
		/// </summary>
		private void RenderOpcDropdown(RenderTreeBuilder builder, int seq, bool vis, string btnCls, float opc, Func<float, Task> onSel) {
			// The region restarts sequence numbering, so the fixed numbers inside can be reused by
			// every call without clashing with the caller's numbers.
			builder.OpenRegion(seq);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "d-flex");
			builder.OpenElement(2, "div");
			// Hidden with d-none rather than left out, so the element keeps its place in the tree
			// between renders.
			builder.AddAttribute(3, "class", "btn-group dropdown " + (vis ? "" : "d-none"));
			builder.OpenElement(4, "button");
			builder.AddAttribute(5, "class", btnCls);
			builder.AddAttribute(6, "type", "button");
			builder.AddAttribute(7, "data-bs-toggle", "dropdown");
			builder.AddAttribute(8, "aria-expanded", "false");
			// Stops the click from reaching the row's own onclick. Without this, opening the
			// dropdown would also switch the layer.
			builder.AddEventStopPropagationAttribute(9, "onclick", true);
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "flex-grow-1 justify-content-end");
			// The cast truncates, so any fraction is shown as the whole percent below it.
			builder.AddContent(12, (int)(opc * 100f));
			builder.AddContent(13, " %");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(14, "\r\n\t\t\t\t\t");
			builder.OpenElement(15, "ul");
			builder.AddAttribute(16, "class", "dropdown-menu dropdown-menu-end");
			foreach (float vf in prcStp) {
				builder.OpenElement(17, "li");
				builder.OpenElement(18, "a");
				builder.AddAttribute(19, "href", "javascript:void(0)");
				builder.AddAttribute(20, "class", "dropdown-item");
				builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onSel(vf)));
				// Stops propagation for the same reason: picking an opacity must not select the
				// row's layer.
				builder.AddEventStopPropagationAttribute(22, "onclick", true);
				builder.AddContent(23, (int)(vf * 100f));
				builder.AddContent(24, " %");
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Any index below 3 selects "bsmo". Nothing happens when the key is already current.
		/// Otherwise the new layer is shown, then the previous one is hidden, and the key is
		/// stored.
		/// </summary>
		protected async Task OnBsLayerClick(int cl) {
			var cb = "bsmo";
			if (cl >= 3) cb = "cb" + (cl - 3).ToString();
			if (cBsL != cb) {
				if (cl >= 3) {
					// Uses the same filter as BuildOrthoLayers, so index cl − 3 points at the
					// layer whose row was clicked.
					WMS wms = CstLayers.Where(p => {
						return p.tpu.HasValue ? p.tpu < 1 : true;
					}).ToList()[cl - 3];
					_js.InvokeVoidAsync("bfmap.ToggleCstLayer", "cb" + (cl - 3).ToString(), wms);
				}
				else _js.InvokeVoidAsync("bfmap.ToggleLayer", cb, true);
				// The previous layer is hidden by key with ToggleLayer, even when it is a custom
				// "cbN" layer.
				_js.InvokeVoidAsync("bfmap.ToggleLayer", cBsL, false);
				cBsL = cb;
			}
		}
		/// <summary>
		/// Any ci of 3 or more maps to "cbN". Lower values leave the key empty. The value is stored
		/// in lport before the JavaScript call.
		/// </summary>
		protected async Task OnOrthoLayerParam(int ci, string pnm, string vl) {
			var cs = "";
			if (ci >= 3) cs = "cb" + (ci - 3).ToString();
			if (lport.ContainsKey(cs)) lport.Remove(cs);
			lport.Add(cs, vl);

			await _js.InvokeVoidAsync("bfmap.SetLayerParam", cs, pnm, vl);
		}

		/// <summary>
		/// Whether the overlay is on. While false, overlay clicks are ignored and the radios render
		/// disabled.
		/// </summary>
		protected bool uStL = true;
		protected async Task OnOverlayOptClick() {
			uStL = !uStL;
			// Only the overlay in cSML is toggled. The other overlays stay as they are.
			_js.InvokeVoidAsync("bfmap.ToggleLayer", cSML, uStL);
		}

		/// <summary>
		/// Key of the chosen overlay. It starts as "bsms", matching the first overlay radio.
		/// </summary>
		protected string cSML = "bsms";
		/// <summary>
		/// Default opacity given to each overlay key the first time it is rendered.
		/// </summary>
		protected float stlOpc = 0.45f;
		/// <summary>
		/// Index 0 gives "bsms", 1 gives "osm", 3 or more gives "csN", and any other value falls
		/// back to "bsms".
		/// </summary>
		protected async Task OnStLayerClick(int cl) {
			if (!uStL) return;
			string ls = "bsms";
			if (cl == 1) ls = "osm";
			else if (cl >= 3) {
				ls = "cs" + (cl - 3).ToString();
			}
			if (cSML != ls) {
				if (cl < 3) {
					_js.InvokeVoidAsync("bfmap.ToggleLayer", ls, true); //nicht bei Kunden Layer
					_js.InvokeVoidAsync("bfmap.ToggleLayer", cSML, false);
				}
				else {
					// Filters with tpu == 1 exactly as RenderCstOverlays does, so cl − 3 picks the
					// clicked overlay.
					WMS wms = CstLayers.Where(p => {
						return p.tpu == 1;
					}).ToList()[cl - 3];
					_js.InvokeVoidAsync("bfmap.ToggleCstLayer", "cs" + (cl - 3).ToString(), wms);
					// In both branches the previously current overlay is hidden after the new one
					// is requested.
					_js.InvokeVoidAsync("bfmap.ToggleLayer", cSML, false);
				}
				cSML = ls;
			}
		}
		/// <summary>
		/// Uses the same index-to-key mapping as OnStLayerClick and replaces any stored opacity, so
		/// the next render shows the new percent.
		/// </summary>
		protected async Task OnStLayerOpcClick(int cl, float vl) {
			string ls = "bsms";
			if (cl == 1) ls = "osm";
			else if (cl >= 3) ls = "cs" + (cl - 3).ToString();
			if (slOpc.ContainsKey(ls)) slOpc.Remove(ls);
			slOpc.Add(ls, vl);
			_js.InvokeVoidAsync("bfmap.SetLayerOpc", ls, vl);
		}

		/// <summary>
		/// Starts true. From then on it is replaced by whatever the JavaScript toggle returns.
		/// </summary>
		protected bool? uFl = true;
		protected float flOpc = 0.55f;
		protected async Task OnFlaeLayerClick() {
			// The state comes back from JavaScript rather than being flipped locally, so the
			// checkbox shows what the map reports.
			uFl = await _js.InvokeAsync<bool>("bfmap.ToggleLayer", "flv", !uFl);
		}
		/// <summary>
		/// flOpc is updated after the call is started, and the next render shows it on the area
		/// dropdown.
		/// </summary>
		protected async Task OnFlaeOpcClick(float vl) {
			_js.InvokeVoidAsync("bfmap.SetFlOpc", vl);
			flOpc = vl;
		}
		protected async Task OnHDCancelClick() {
			_js.InvokeVoidAsync("bfmap.ToggleLSwitcher", false);
		}
	}
}
