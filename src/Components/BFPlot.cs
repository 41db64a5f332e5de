/*
 * Renders a Blazor plot dialog and drives a script-side chart through IJSRuntime. The dialog has a
 * header menu, category and plot-type dropdowns, and a chart container. Each plot type packs its
 * category and index into one integer, and the current selection decides the chart. Show makes the
 * dialog visible, hands the script a .NET reference, then calls UpdatePlot, which builds the data
 * for the current selection and passes it to bfapp.InitBFPlot. Hide asks the script to dispose the
 * chart and clears the visibility flag. Selecting another plot type repeats UpdatePlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;

namespace Zalbezo.Client.Components 
{
	public class BFPlot: ComponentBase
	{
		#region local types
		/// <summary>
		/// Values are shifted by 16, so after the further 12-bit shift in PlotTp.pi they land in
		/// bits 28 to 30. The low 12 bits stay free for the plot index.
		/// </summary>
		public enum BFPKat 
		{
			TreeCm = 1 << 16,
			PhaeDt = 2 << 16,
			KtmCm = 4 << 16
		};
		public enum BFPlotMD
		{
			line,
			boxbar
		}
		#endregion

		#region statics
		/// <summary>
		/// Gives the label for each category, used both on the category button and in its menu. It
		/// covers every enum value, so indexing by a BFPKat cannot miss.
		/// </summary>
		public static Dictionary<BFPKat, string> PKats = new Dictionary<BFPKat, string>
		{
			{BFPKat.TreeCm, "Baumdaten" },
			{BFPKat.PhaeDt, "Phänologie" },
			{BFPKat.KtmCm, "Kontrolle & Pflege" },
		};

		/// <summary>
		/// pi is category &lt;&lt; 12 | index. For example, TreeCm &lt;&lt; 12 is 65536 * 4096 =
		/// 268435456, so the Stammumfang entry has pi 268435457. Shifting pi right by 12 gives
		/// 65536 back, which is TreeCm.
		/// </summary>
		public static List<PlotTp> PlotTypes= new List<PlotTp>
		{
			new PlotTp{pi = (int)BFPKat.TreeCm << 12 | 1, pt="&#x2205; Stammumfang"},
			new PlotTp{pi = (int)BFPKat.TreeCm << 12 | 2, pt = "&#x2205; Baumalter" },
			new PlotTp{pi = (int)BFPKat.TreeCm << 12 | 5, pt = "Baumalter/Stammumfang", bon = false},
			new PlotTp{pi = (int)BFPKat.TreeCm << 12 | 6, pt = "&#x2205; Ausfälle" },
			new PlotTp{pi = (int)BFPKat.PhaeDt << 12 | 1, pt = "Blüte" },
		};
		#endregion

		#region Properties	
		/// <summary>
		/// Starts on TreeCm index 1, so the first Show draws the box-bar plot.
		/// </summary>
		protected PlotTp cPlt { get; set; } = PlotTypes.First(p => p.pi == ((int)BFPKat.TreeCm << 12 | 1));
		protected BFPKat ckat 
		{ 
			get => (BFPKat)(cPlt.pi >> 12);
			// Picks the first plot type of the category. First throws if the category has no entry
			// in PlotTypes; KtmCm has none.
			set => cPlt = PlotTypes.First(p => p.pi >> 12 == (int)value);
		}
		protected BFPlotMD pMd {  get; set; }

		protected bool showDlg { get; set; }
		// The one reference the script calls back through, made on the first Show.
		private DotNetObjectReference<BFPlot> dnRef;

			// binding to javascript client interop
		[Inject] private IJSRuntime _js { get; set; }

			// binding to authentication state
		[CascadingParameter]
		private ClaimsPrincipal _curUsr { get; set; }
		/// <summary>
		/// Read-only view of showDlg for callers outside the component.
		/// </summary>
		public bool IsVisible { get { return showDlg; } }
		#endregion

		#region rendering
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Emitted before the visibility check, so this element is rendered even while the
			// dialog is hidden.
			builder.AddMarkupContent(0, "<style type=\"text/css\"></style>");
			if (!showDlg)
				return;

			// True when there is no principal, no identity, or the identity is not authenticated.
			// It disables the export entries and both dropdown buttons.
			bool noAuth = _curUsr?.Identity?.IsAuthenticated != true;

			builder.OpenElement(1, "div");
			// The box-bar class follows pMd, which UpdatePlot sets before it requests a render.
			builder.AddAttribute(2, "class", "plot-ct " + (pMd == BFPlotMD.boxbar ? "box-bar" : ""));

			// header with menu and close button
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "header");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "col-auto d-flex align-items-center");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "dropdown");
			builder.AddMarkupContent(9, "<button class=\"btn dropdown-toggle\" type=\"button\" data-bs-toggle=\"dropdown\" data-bs-offset=\"[-6,-3]\"><i class=\"bi bi-graph-up fs-3\"></i></button>\r\n\t\t\t\t\t");
			builder.OpenElement(10, "ul");
			builder.AddAttribute(11, "class", "dropdown-menu dropdown-menu-dark");
			builder.OpenElement(12, "li");
			builder.AddAttribute(13, "class", "dropdown");
			builder.AddMarkupContent(14, "<a class=\"dropdown-toggle dropdown-item sub-lnk\" onclick=\"bfapp.bfCt.onDDownSubLinkClick()\" href=\"javascript:void(0)\" data-bs-toggle=\"dropdown\" data-bs-offset=\"[136,-32]\">Export</a>\r\n\t\t\t\t\t\t\t");
			builder.OpenElement(15, "ul");
			builder.AddAttribute(16, "class", "dropdown-menu dropdown-menu-dark dropdown-sub");

			builder.OpenElement(17, "li");
			builder.OpenElement(18, "a");
			builder.AddAttribute(19, "class", "dropdown-item " + (noAuth ? "disabled" : ""));
			builder.AddAttribute(20, "href", "javascript:void(0)");
			builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExportSelect(1)));
			builder.AddContent(22, ".svg");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(23, "\r\n\t\t\t\t\t\t\t\t");

			builder.OpenElement(24, "li");
			builder.OpenElement(25, "a");
			builder.AddAttribute(26, "class", "dropdown-item " + (noAuth ? "disabled" : ""));
			builder.AddAttribute(27, "href", "javascript:void(0)");
			builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExportSelect(2)));
			builder.AddContent(29, ".png");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(30, "\r\n\t\t\t\t\t\t\t\t");

			builder.OpenElement(31, "li");
			builder.OpenElement(32, "a");
			// The .csv entry is always disabled, whatever the auth state.
			builder.AddAttribute(33, "class", "dropdown-item disabled");
			builder.AddAttribute(34, "href", "javascript:void(0)");
			builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExportSelect(3)));
			builder.AddContent(36, ".csv");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(37, "\r\n\r\n\t\t\t\t\t\t");
			builder.AddMarkupContent(38, "<li><a class=\"dropdown-item\" href=\"javascript:void(0)\">Teilen</a></li>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(39, "\r\n\t\t\t\t");
			builder.AddMarkupContent(40, "<div>Statistik</div>");
			builder.CloseElement();
			builder.AddMarkupContent(41, "\r\n\t\t\t");

			builder.OpenElement(42, "div");
			builder.AddAttribute(43, "class", "col-auto d-inline-flex");
			builder.OpenElement(44, "button");
			builder.AddAttribute(45, "class", "btn bf-hd-btn btn-cancel");
			builder.AddAttribute(46, "type", "button");
			builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDCancelClick));
			builder.AddMarkupContent(48, "<i class=\"bi bi-x-lg\"></i>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(49, "\r\n\t\t");

			// plot selection bar
			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class", "plot-hd");
			builder.OpenElement(52, "div");
			builder.AddAttribute(53, "class", "d-inline-flex align-items-center w-100");

			builder.OpenElement(54, "div");
			builder.AddAttribute(55, "class", "dropdown");
			builder.OpenElement(56, "button");
			builder.AddAttribute(57, "class", "btn dropdown-toggle" + (noAuth ? " disabled" : ""));
			builder.AddAttribute(58, "type", "button");
			builder.AddAttribute(59, "data-bs-toggle", "dropdown");
			// The category label is cast to MarkupString, so it is written as raw markup.
			builder.AddContent(60, (MarkupString)PKats[ckat]);
			builder.CloseElement();
			builder.AddMarkupContent(61, "\r\n\t\t\t\t\t");
			builder.OpenElement(62, "ul");
			builder.AddAttribute(63, "class", "dropdown-menu");
			// Each category becomes a menu item. Only KtmCm is marked disabled, and the items
			// carry no click handler.
			foreach (BFPKat kat in Enum.GetValues<BFPKat>())
			{
				builder.OpenElement(64, "li");
				builder.OpenElement(65, "a");
				builder.AddAttribute(66, "class", "dropdown-item " + (kat == BFPKat.KtmCm ? "disabled" : ""));
				builder.AddAttribute(67, "href", "javascript:void(0)");
				builder.AddContent(68, PKats[kat]);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(69, "\r\n\r\n\t\t\t\t");

			builder.OpenElement(70, "div");
			builder.AddAttribute(71, "class", "dropdown");
			builder.OpenElement(72, "button");
			builder.AddAttribute(73, "class", "btn dropdown-toggle" + (noAuth ? " disabled" : ""));
			builder.AddAttribute(74, "type", "button");
			builder.AddAttribute(75, "data-bs-toggle", "dropdown");
			// Labels such as "&#x2205;" are entities and rely on raw markup to show the symbol.
			builder.AddContent(76, (MarkupString)cPlt.pt);
			builder.CloseElement();
			builder.AddMarkupContent(77, "\r\n\t\t\t\t\t");
			builder.OpenElement(78, "ul");
			builder.AddAttribute(79, "class", "dropdown-menu");
			// Only TreeCm plot types are listed, whatever the current category is.
			foreach (PlotTp plt in PlotTypes.Where(p => p.pi >> 12 == (int)BFPKat.TreeCm))
			{
				// Keeps the low 12 bits of pi, the plot index. For example, 268435458 - 268435456
				// = 2. OnPlotSelChange adds the category back to rebuild pi.
				int pid = plt.pi - (plt.pi >> 12 << 12);
				builder.OpenElement(80, "li");
				builder.OpenElement(81, "a");
				// Entries with bon false, such as Baumalter/Stammumfang, render disabled but still
				// get a click handler.
				builder.AddAttribute(82, "class", "dropdown-item " + (!plt.bon ? "disabled" : ""));
				builder.AddAttribute(83, "href", "javascript:void(0)");
				builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPlotSelChange(pid)));
				builder.AddContent(85, (MarkupString)plt.pt);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(86, "\r\n\t\t\t\t");
			// These two buttons call script functions straight from the markup, without going
			// through .NET.
			builder.AddMarkupContent(87, "<div class=\"col d-flex justify-content-end\"><button id=\"btTgShade\" class=\"btn\" type=\"button\" onclick=\"bfcal.TogglePlotShade()\"><i class=\"bi bi-square\"></i><i class=\"bi bi-paint-bucket\"></i></button>\r\n\t\t\t\t\t<button class=\"btn\" type=\"button\" onclick=\"bfcal.Fit()\"><i class=\"bi bi-arrows-fullscreen\"></i></button></div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(88, "\r\n\t\t");

			// plot area
			builder.AddMarkupContent(89, "<div id=\"visualization\" class=\"vis-container lt-theme\" style=\"height:var(--bf-plot-box-h);width:100%;background-color:var(--bs-white);z-index:3;\"><div class=\"bf-tooltip bk-light d-none\"><div class=\"inner\" style=\"width:100%;height:100%;\"></div></div></div>\r\n\t\t");
			// The text sits at z-index 1 under the chart container's z-index 3. The negative top
			// margin moves it up into the chart box.
			builder.AddMarkupContent(90, "<div class style=\"position: absolute;display: flex;align-items: center;justify-content: center;margin-top: calc(var(--bf-plot-box-h)/-2 - 2.5rem);width: var(--bf-cal-full-w);color:var(--bs-gray-800);z-index:1;\"><div class=\"fs-2\">aktualisiere daten...</div></div>\r\n\t\t");

			builder.OpenComponent<AuthorizeView>(91);
			// Authorized users see nothing extra. Others get the preRelLock overlay.
			builder.AddAttribute(92, "Authorized", (RenderFragment<AuthenticationState>)(context => inner => { }));
			builder.AddAttribute(93, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => inner =>
			{
				inner.AddMarkupContent(94, "<div class=\"preRelLock\"><div></div></div>");
			}));
			builder.CloseComponent();

			builder.CloseElement();
		}
		#endregion

		#region public interfaces
		public async Task Show()
		{
			// The flag is set and a render requested before the script calls, so the dialog markup
			// is being built when the script toggles the view.
			showDlg = true;
			StateHasChanged();
			await _js.InvokeVoidAsync("bfmap.ToggleContentView", "bfplot", dnRef ??= DotNetObjectReference.Create(this));
			await UpdatePlot();
		}
		#endregion

		#region event handler
		protected async Task OnExportSelect(int itp)
		{
			// Index 1 (.svg) passes null and index 2 (.png) passes 1 to bfcal.ExportSvg. Index 3
			// (.csv) does nothing.
			if (itp < 3)
				await _js.InvokeVoidAsync("bfcal.ExportSvg", itp>1?1:null);
		}

		protected async Task UpdatePlot()
		{
			List<BFPItem> bfps = null;
			List<XGrp> bfg = null;
			string axisTitle = null;

			// Only index 1 and index 2 of TreeCm produce data. For any other selection bfps stays
			// null, so the script is not called and pMd keeps its last value.
			if (cPlt.pi == ((int)BFPKat.TreeCm << 12 | 1))
			{
				pMd = BFPlotMD.boxbar;
				// Each box-bar item spans 2:00 to 22:00 of one day, with y as the bar height.
				// Groups run gp1 to gp3.
				bfps = new List<BFPItem>{
					new BFPItem{id = 1, x=new DateTime(2020,5,1,2,0,0), end=new DateTime(2020,5,1,22,0,0), y=60, group="gp1"},
					new BFPItem{id = 2, x=new DateTime(2020,5,2,2,0,0), end=new DateTime(2020,5,2,22,0,0), y=75, group="gp2"},
					new BFPItem{id = 3, x=new DateTime(2020,5,3,2,0,0), end=new DateTime(2020,5,3,22,0,0), y=50, group="gp3"},
				};
				bfg = new List<XGrp>
				{
					new XGrp{id = 1, ltx="Pyrus communis", dtx="Kultur Birne"},
					new XGrp{id = 2, ltx="Quercus rotundifolia", dtx="Eiche"},
					new XGrp{id = 3, ltx="Juglans nigra 'Bibergarten'", dtx="Schwarznuss"}
				};
				axisTitle = "Stammumfang";
			}
			else if (cPlt.pi == ((int)BFPKat.TreeCm << 12 | 2))
			{
				// Line mode sends every point in one group, and bfg stays null.
				pMd = BFPlotMD.line;
				bfps = new List<BFPItem>{
					new BFPItem{id = 1, x=new DateTime(2012,9,21), y=112.5f, group="gp1"},
					new BFPItem{id = 2, x=new DateTime(2015,9,12), y=116, group="gp1"},
					new BFPItem{id = 3, x=new DateTime(2018,9,16), y=118.5f, group="gp1"},
					new BFPItem{id = 4, x=new DateTime(2021,10,12), y=122, group="gp1"},
					new BFPItem{id = 5, x=new DateTime(2024,9,26), y=125.5f, group="gp1"},
					new BFPItem{id = 6, x=new DateTime(2027,10,2), y=128, group="gp1"},
				};
				axisTitle = "Jahre";
			}
			// Rendering before the script call applies the new pMd class to the container first.
			StateHasChanged();

			if (bfps != null)
				await _js.InvokeVoidAsync("bfapp.InitBFPlot", bfps, bfg, true, new f<string>(axisTitle));
		}

		protected async Task OnHDCancelClick()
		{
			// Closing is handed to the script rather than calling Hide directly.
			await _js.InvokeVoidAsync("bfmap.OnMapDropClick");
		}

		public void Hide()
		{
			// The dispose call is started but not awaited, so the flag clears and the render is
			// requested without waiting for it.
			_js.InvokeVoidAsync("bfcal.Dispose", "bfplot");
			showDlg = false;
			StateHasChanged();
		}

		protected async Task OnPlotSelChange(int ip)
		{
			// Rebuilds pi from the current category and the index from the menu. Values of 1000 or
			// more leave cPlt unchanged, but still re-render and rerun UpdatePlot.
			if (ip < 1000)
				cPlt = PlotTypes.First(p => p.pi == ((int)ckat << 12) + ip);
			StateHasChanged();
			await UpdatePlot();
		}

		/// <summary>
		/// Called from script. Both arguments are ignored, and it only forwards to
		/// bfmap.OnMapDropClick with true and false, without awaiting.
		/// </summary>
		[JSInvokable]
		public void OnBrowserBtn(string starg, string ssb = null)
		{
			_js.InvokeVoidAsync("bfmap.OnMapDropClick", true, false);
		}
		#endregion

		#region local classes
		public class PlotTp
		{
			/// <summary>
			/// Packed category and index. See PlotTypes for the layout.
			/// </summary>
			public int pi { get; set; }
			/// <summary>
			/// Label written as raw markup, so entities such as &amp;#x2205; show as symbols.
			/// </summary>
			public string pt { get; set; }
			/// <summary>
			/// Defaults to true. When false, the entry renders disabled in the plot-type menu.
			/// </summary>
			public bool bon { get; set; } = true;
		}
		public class BFPItem
		{
			public int id { get; set; }
			public DateTime x { get; set; }
			/// <summary>
			/// Set only for box-bar items, giving the end of the span that starts at x.
			/// </summary>
			public DateTime? end { get; set; }
			public float y { get; set; }
			public string group { get; set; }
		}
		public class XGrp
		{
			public int id { get; set; }
			public string ltx { get; set; }
			public string dtx { get; set; }
		}
		/// <summary>
		/// One value handed to the script as an object, v holding it.
		/// </summary>
		public class f<T>
		{
			public f(T v) { this.v = v; }
			public T v { get; }
		}
		#endregion
	}
}
