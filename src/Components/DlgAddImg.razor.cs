/*
 * Renders a dialog for adding a new photo. Show takes the source image's size, aspect ratio,
 * optional capture date and file size, and creates one WebThumbEd shared as img and edImg. It then
 * asks script to switch views and copy the current image to a canvas. When the preview image
 * loads, ImgContentChanged fetches the reduced size and estimated byte count, and when the hidden
 * thumbnail image loads, OnThumbLoaded stores its data on img. OnHDOkClick fetches the final
 * image, waits briefly for the thumbnail, raises OnDlgResult with img and hides the dialog, while
 * the cancel paths only hide it.
 */
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Shared;

namespace Zalbezo.Client.Components;

public class DlgAddImg: ComponentBase {
	/// <summary>
	/// Phenology options. Keys are multiples of 256, so through WebThumbEd.iPh they sit in the high
	/// byte of iTp, clear of the image type in the low byte.
	/// </summary>
	protected Dictionary<short, String> dcPhaeno = new Dictionary<short, String>() {
		{256,"Blüte"},
		{512,"Blattaustrieb"},
	};
	/// <summary>
	/// Image type options. Keys 1 to 4 fit in the low byte of iTp through WebThumbEd.Type; key 0 is
	/// offered separately as the k.A. entry.
	/// </summary>
	protected Dictionary<short, String> dcImgT = new Dictionary<short, String>() {
		{1,"Baumportr"},
		{2,"Kronenbild"},
		{3,"Schad-Doku"},
		{4,"Habitats Erf."},
	};
	[Parameter] public EventCallback<WebThumb> OnDlgResult { get; set; }	

	/// <summary>
	/// When false, BuildRenderTree emits nothing, so hiding removes the whole dialog from the DOM.
	/// </summary>
	public bool bShow { get; protected set; }
	/// <summary>
	/// Aspect ratio parts from Show. They decide the mode passed to GetFinalImg and, until redSz is
	/// known, the format code.
	/// </summary>
	protected int rtX { get; set; }
	protected int rtY { get; set; }
	/// <summary>
	/// Source width and height from Show, displayed as the original size in the property grid.
	/// </summary>
	protected int[] fullSz { get; set; } = null!;
	protected List<int>? redSz { get; set; } // img size after crop/scale
	/// <summary>
	/// Original file size in bytes, 0 when Show got null; the grid shows NaN for 0.
	/// </summary>
	protected int oFSz { get; set; }
	/// <summary>
	/// Estimated output size from GetImgProps. It stays null until the preview has loaded, and the
	/// property grid renders only when it has a value.
	/// </summary>
	protected int? szBt { get; set; }
	/// <summary>
	/// Adds the spg class to the header and the main area. The done button sets it; the back button
	/// and Show clear it.
	/// </summary>
	protected bool IsSpg { get; set; }

	public WebThumb img { get; set; } = null!;
	protected WebThumbEd edImg { get; set; } = null!;
	protected string sTmb { get; set; } = null!;
	/// <summary>
	/// Rating shown by RateCt; the same value is also packed into the low byte of edImg.rtp.
	/// </summary>
	protected int? RtVal { get; set; }
	protected EditContext edCtx { get; set; } = null!;
	[Inject] IJSRuntime _jsRt { get; set; }
	/// <summary>
	/// Created on the first Show and reused after that, so script keeps one handle for calling
	/// OnBrowserBtn.
	/// </summary>
	DotNetObjectReference<DlgAddImg>? dnRef;

	/// <summary>
	/// Sequence numbers are constant literals that the diffing relies on. EditFormContent uses 43
	/// to 162 and this method uses 0 to 42 and 163 upward, so any new node needs an unused constant
	/// number.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!bShow) return;
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "id", "imgnw");
		builder.AddAttribute(2, "class", "dlg-wrp");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "header " + (IsSpg ? "spg" : ""));
		builder.OpenElement(5, "div");
		builder.AddMarkupContent(6, "<div class=\"px-2 fs-3\"><i class=\"bi bi-card-image\"></i></div>");
		builder.OpenElement(7, "button");
		builder.AddAttribute(8, "class", "btn bf-hd-btn btn-back");
		builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMobilePgBackClick));
		builder.AddMarkupContent(10, "<i class=\"bi bi-arrow-left\"></i>");
		builder.CloseElement();
		builder.AddMarkupContent(11, "<div>Neues Foto</div>");
		builder.CloseElement();
		builder.OpenElement(13, "div");
		builder.OpenElement(14, "button");
		builder.AddAttribute(15, "class", "btn bf-hd-btn btn-cancel");
		builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDCancelClick));
		builder.AddMarkupContent(17, "<i class=\"bi bi-x-lg\"></i>");
		builder.CloseElement();
		builder.OpenElement(18, "button");
		builder.AddAttribute(19, "class", "btn bf-hd-btn btn-ok");
		builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDOkClick));
		builder.AddMarkupContent(21, "<i class=\"bi bi-check-lg\"></i>");
		builder.CloseElement();
		builder.OpenElement(22, "button");
		builder.AddAttribute(23, "class", "btn bf-hd-btn btn-done");
		builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMobileImgPgDone));
		builder.AddMarkupContent(25, "<i class=\"bi bi-check-lg\"></i>");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(27, "div");
		builder.AddAttribute(28, "class", "mn " + (IsSpg ? "spg" : ""));
		builder.OpenElement(29, "div");
		builder.OpenElement(30, "img");
		builder.AddAttribute(31, "id", "imgNew");
		// Each load of the preview image refreshes the reduced size and byte estimate through
		// ImgContentChanged.
		builder.AddAttribute(32, "onload", EventCallback.Factory.Create<ProgressEventArgs>(this, ImgContentChanged));
		builder.CloseElement();
		builder.AddMarkupContent(33, "<div class=\"img-cut\"><div class=\"cto\"></div></div>");
		builder.CloseElement();
		builder.AddMarkupContent(35, "<div class=\"txt-ct\"><div><div class=\"fs-2 me-3 text-warning\"><i class=\"bi bi-exclamation-triangle\"></i></div><div class=\"text-black-50\">Nur Bilder mit Seiten-Verhältnis 3:4 oder 4:3 zulässig. Bild wird zugeschnitten!</div></div></div>");

		builder.OpenElement(36, "div");
		builder.AddAttribute(37, "class", "imgdt");
		if (img != null) {
			builder.OpenComponent<EditForm>(38);
			builder.AddAttribute(39, "id", "formEdImg");
			builder.AddAttribute(40, "EditContext", edCtx);
			builder.AddAttribute(41, "style", "");
			builder.AddAttribute(42, "ChildContent", (RenderFragment<EditContext>)EditFormContent);
			builder.CloseComponent();
		}
		builder.OpenElement(163, "div");
		builder.AddAttribute(164, "class", "imgprps");
		if (szBt.HasValue) {
			// Six entries are built so that the loop below can split them into two columns.
			var props = new Dictionary<string, string>() { { "original:", fullSz[0].ToString() + " x " + fullSz[1].ToString() } };
			props.Add("format (x:y):", rtX.ToString() + ":" + rtY.ToString());
			// Example: 2,621,440 bytes / 1,048,576 = 2.5, shown as 2.5MB.
			props.Add("file sz:", oFSz == 0 ? "NaN" : Math.Round((decimal)oFSz / 1048576m, 2).ToString() + "MB");
			props.Add("new dim:", redSz?[0].ToString() + " x " + redSz?[1].ToString());
			props.Add("method:", "webp / 85%");
			// Example: szBt 153600 / 1024 = 150, shown as 150KB.
			props.Add("est. new:", Math.Round((decimal)szBt.Value / 1024m, 2).ToString() + "KB");
			var lst = props.ToList();
			// Count / 2 is 3, so row i pairs entry i in columns 1 and 2 with entry i + 3 in
			// columns 4 and 5. Original, format and file size go on the left; new size, method and
			// estimate go on the right.
			for (int i = 0; i < lst.Count / 2; i++) {
				builder.OpenElement(165, "div");
				builder.AddAttribute(166, "style", "grid-column:1");
				builder.AddContent(167, lst[i].Key);
				builder.CloseElement();
				builder.OpenElement(169, "div");
				builder.AddAttribute(170, "style", "grid-column:2");
				builder.AddContent(171, lst[i].Value);
				builder.CloseElement();
				builder.OpenElement(173, "div");
				builder.AddAttribute(174, "style", "grid-column:4");
				builder.AddContent(175, lst[i + 3].Key);
				builder.CloseElement();
				builder.OpenElement(177, "div");
				builder.AddAttribute(178, "style", "grid-column:5");
				builder.AddContent(179, lst[i + 3].Value);
				builder.CloseElement();
			}
		}
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(181, "img");
		builder.AddAttribute(182, "id", "tmbimg");
		builder.AddAttribute(183, "class", "d-none");
		// The hidden thumbnail image hands its loaded data to OnThumbLoaded, which OnHDOkClick
		// waits for.
		builder.AddAttribute(184, "onload", EventCallback.Factory.Create<ProgressEventArgs>(this, OnThumbLoaded));
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Builds the form body for the EditForm. The nv class marks empty fields: a null title, empty
	/// text, or a type or phenology below 1.
	/// </summary>
	private RenderFragment EditFormContent(EditContext context) => b => {
		b.OpenComponent<DataAnnotationsValidator>(43);
		b.CloseComponent();

		b.OpenElement(45, "div");
		b.AddAttribute(46, "class", "rw iptitle");
		b.OpenElement(47, "div");
		b.AddAttribute(48, "class", "form-flt " + (edImg.sTitle == null ? "nv" : ""));
		b.OpenComponent<InputText>(49);
		b.AddAttribute(50, "id", "ipTitle");
		b.AddAttribute(51, "class", "form-control");
		b.AddAttribute(52, "Value", edImg.sTitle);
		b.AddAttribute(53, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => edImg.sTitle = v));
		b.AddAttribute(54, "ValueExpression", (Expression<Func<string>>)(() => edImg.sTitle));
		b.CloseComponent();
		b.AddMarkupContent(56, "<label for=\"ipTitle\">Bild Titel</label>");
		b.OpenComponent<ValidationMessage<string>>(57);
		b.AddAttribute(58, "For", (Expression<Func<string>>)(() => edImg.sTitle));
		b.CloseComponent();
		b.CloseElement();
		b.CloseElement();

		b.OpenElement(60, "div");
		b.AddAttribute(61, "class", "form-flt");
		b.OpenElement(62, "input");
		b.AddAttribute(63, "id", "ipDt");
		b.AddAttribute(64, "type", "datetime-local");
		b.AddAttribute(65, "class", "form-control");
		// The value and the binder share the invariant format yyyy-MM-ddTHH:mm:ss used by
		// datetime-local inputs, so the round trip does not depend on the current culture.
		b.AddAttribute(66, "value", BindConverter.FormatValue(edImg.imgDt, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
		b.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime v) => edImg.imgDt = v, edImg.imgDt, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
		b.SetUpdatesAttributeName("value");
		b.CloseElement();
		b.AddMarkupContent(69, "<label for=\"ipDt\">Aufnahme-Datum</label>");
		b.CloseElement();

		b.OpenElement(71, "div");
		b.AddAttribute(72, "class", "rw justify-content-between");
		b.OpenElement(73, "div");
		b.AddAttribute(74, "class", "form-flt ddwn " + (edImg.Type < 1 ? "nv" : ""));
		b.OpenElement(75, "div");
		b.AddAttribute(76, "class", "dropdown");
		b.OpenElement(77, "a");
		b.AddAttribute(78, "href", "javascript:void(0)");
		b.AddAttribute(79, "class", "btn dropdown-toggle");
		b.AddAttribute(80, "data-bs-toggle", "dropdown");
		b.AddAttribute(81, "aria-expanded", "false");
		b.AddAttribute(82, "data-bs-display", "static");
		b.AddEventPreventDefaultAttribute(83, "onclick", true);
		// Shows the label of the current type; 0 (k.A.) leaves the toggle empty.
		b.AddContent(84, edImg.Type > 0 ? dcImgT.First(p => p.Key == edImg.Type).Value : "");
		b.CloseElement();
		b.OpenElement(86, "ul");
		b.AddAttribute(87, "class", "dropdown-menu dropdown-menu-dark dropdown-menu-end");
		b.OpenElement(88, "li");
		b.OpenElement(89, "a");
		b.AddAttribute(90, "class", "dropdown-item");
		b.AddAttribute(91, "href", "javascript:void(0)");
		b.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdDDwnClick(1, 0)));
		b.AddContent(93, "k.A.");
		b.CloseElement();
		b.CloseElement();
		foreach (var t in dcImgT) {
			// Copies the key into a local so each click lambda captures its own value.
			short cky = t.Key;
			b.OpenElement(94, "li");
			b.OpenElement(95, "a");
			b.AddAttribute(96, "class", "dropdown-item");
			b.AddAttribute(97, "href", "javascript:void(0)");
			b.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdDDwnClick(1, cky)));
			b.AddContent(99, t.Value);
			b.CloseElement();
			b.CloseElement();
		}
		b.CloseElement();
		b.CloseElement();
		b.AddMarkupContent(101, "<label>Bild-Typ</label>");
		b.CloseElement();

		b.OpenElement(103, "div");
		b.AddAttribute(104, "class", "form-flt chksl");
		b.OpenElement(105, "div");
		b.AddAttribute(106, "class", "form-check form-switch");
		b.OpenComponent<InputCheckbox>(107);
		b.AddAttribute(108, "id", "ipPbl");
		b.AddAttribute(109, "class", "form-check-input");
		b.AddAttribute(110, "type", "checkbox");
		b.AddAttribute(111, "role", "switch");
		b.AddAttribute(112, "Value", edImg.bPub);
		b.AddAttribute(113, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool v) => edImg.bPub = v));
		b.AddAttribute(114, "ValueExpression", (Expression<Func<bool>>)(() => edImg.bPub));
		b.CloseComponent();
		b.CloseElement();
		b.AddMarkupContent(116, "<label for=\"ipPbl\">Öffentlich</label>");
		b.CloseElement();
		b.CloseElement();

		b.OpenElement(118, "div");
		b.AddAttribute(119, "class", "form-flt txa " + (edImg.Txt == null ? "nv" : edImg.Txt.Length < 1 ? "nv" : ""));
		b.OpenComponent<InputTextArea>(120);
		b.AddAttribute(121, "id", "ipITxt");
		b.AddAttribute(122, "rows", "3");
		b.AddAttribute(123, "Value", edImg.Txt);
		b.AddAttribute(124, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => edImg.Txt = v));
		b.AddAttribute(125, "ValueExpression", (Expression<Func<string>>)(() => edImg.Txt));
		b.CloseComponent();
		b.AddMarkupContent(127, "<label for=\"ipITxt\">Details/Beschreibung</label>");
		b.CloseElement();

		b.OpenElement(129, "div");
		b.AddAttribute(130, "class", "rw justify-content-between");
		b.OpenElement(131, "div");
		b.AddAttribute(132, "class", "form-flt ddwn " + (edImg.iPh < 1 ? "nv" : ""));
		b.OpenElement(133, "div");
		b.AddAttribute(134, "class", "dropdown");
		b.OpenElement(135, "a");
		b.AddAttribute(136, "href", "javascript:void(0)");
		b.AddAttribute(137, "class", "btn dropdown-toggle");
		b.AddAttribute(138, "data-bs-toggle", "dropdown");
		b.AddAttribute(139, "aria-expanded", "false");
		b.AddAttribute(140, "data-bs-display", "static");
		b.AddEventPreventDefaultAttribute(141, "onclick", true);
		// Shows the label of the stored phenology value, or nothing when it is 0.
		b.AddContent(142, edImg.iPh != 0 ? dcPhaeno.First(p => p.Key == edImg.iPh).Value : "");
		b.CloseElement();
		b.OpenElement(144, "ul");
		b.AddAttribute(145, "class", "dropdown-menu dropdown-menu-dark dropdown-menu-end");
		foreach (var ph in dcPhaeno) {
			short cky = ph.Key;
			b.OpenElement(146, "li");
			b.OpenElement(147, "a");
			b.AddAttribute(148, "class", "dropdown-item");
			b.AddAttribute(149, "href", "javascript:void(0)");
			b.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdDDwnClick(2, cky)));
			b.AddContent(151, ph.Value);
			b.CloseElement();
			b.CloseElement();
		}
		b.CloseElement();
		b.CloseElement();
		b.AddMarkupContent(153, "<label>Phänologie</label>");
		b.CloseElement();

		b.OpenElement(155, "div");
		b.AddAttribute(156, "class", "form-flt");
		b.OpenComponent<RateCt>(157);
		b.AddAttribute(158, "NumPts", 3);
		b.AddAttribute(159, "Val", RtVal);
		// Rating changes go through OnRatingValChanged rather than a direct bind, so the rating is
		// also packed into rtp.
		b.AddAttribute(160, "ValChanged", EventCallback.Factory.Create<int>(this, OnRatingValChanged));
		b.CloseComponent();
		b.AddMarkupContent(162, "<label>Bewertung</label>");
		b.CloseElement();
		b.CloseElement();
	};

	/// <summary>
	/// Resets all per-image state each time the dialog opens, so values from an earlier photo do
	/// not carry over. ratio must hold at least two entries.
	/// </summary>
	public async Task Show(int[] fullsz, int[] ratio, DateTime? mDt, int? fsz) 
	{
		IsSpg = false;
		fullSz = fullsz;
		rtX = ratio[0];
		rtY = ratio[1];
		oFSz = fsz.GetValueOrDefault();
		bShow =	true;
		szBt = null;
		redSz = null;
		RtVal = null;
		img = edImg = new WebThumbEd();
		// img and edImg are the same object, so the form's fields reach OnDlgResult. The form
		// renders as soon as img exists, so edCtx is set with it.
		edCtx = new(img);
		// The capture date is converted to local time for the datetime-local input; without one,
		// the current time is used.
		edImg.imgDt = mDt.HasValue? mDt.Value.ToLocalTime(): DateTime.Now;
		// Sets the high byte of rtp to 2 with rating 0. bPub reads this as false, because only a
		// high byte of 1 means public.
		edImg.rtp = 512;
		// The dialog view is switched on in JS. A render during this call already finds edCtx.
		await _jsRt.InvokeVoidAsync("bfmap.ToggleContentView","imgnw",dnRef ??= DotNetObjectReference.Create(this));
		StateHasChanged();
		// Not awaited, so Show continues without waiting for the canvas copy.
		_jsRt.InvokeVoidAsync("bfswipe.CurImgToCanvas");
		StateHasChanged();
    }

	protected async Task ImgContentChanged()
	{
		// Expects reduced width, reduced height and estimated byte size, in that order. An empty
		// list leaves the previous values.
		var re = await _jsRt.InvokeAsync<List<int>>("bfswipe.GetImgProps");
		if (re.Count > 0) {
			redSz = new List<int>(){ re[0],re[1]};
			Console.WriteLine(redSz[0].ToString() + " " + redSz[1].ToString());
			szBt = re[2];
		}
		StateHasChanged();
	}

	protected async Task OnHDOkClick()
	{	//call JS to get the final image
		// Parts summing to 7, as with 3:4 or 4:3, give mode 0. Otherwise wider than tall gives 1
		// and the rest give 2, so 16:9 gives 1 and 9:16 gives 2. A null result keeps the previous
		// _fi.
		string? sFimg = await _jsRt.InvokeAsync<string>("bfswipe.GetFinalImg", rtX + rtY == 7? 0: (rtX > rtY? 1: 2), false );		
		if (sFimg != null) img._fi = sFimg;
		
		// The format code comes from the reduced size: 258 for landscape, 514 for portrait or
		// square. Before GetImgProps has returned values, the ratio gives the same orientation.
		if (redSz != null ? redSz[0] > redSz[1] : rtX > rtY) img.iFmt = 258;
		else img.iFmt = 514;

		// Polls up to 40 times at 20 ms, about 800 ms, for OnThumbLoaded to set imgThumb. After
		// that the result is raised with or without a thumbnail.
		int ita = 0;
		while (img.imgThumb is null && ita < 40) {
			ita++;
			await Task.Delay(20);	// wait till thumb creation 
		}
		if (img.imgThumb is null) {
			Console.WriteLine("No thumb present - error msg here");
		} else {
			Console.WriteLine("Thumb present, hiding now");
		}

		// Because img is edImg, this copies the date edited in the form into idt before the
		// callback sees img.
		img.idt = edImg.imgDt;
		await OnDlgResult.InvokeAsync(img);
		// The dialog is hidden only after the parent's callback has completed.
		bShow = false;
		_jsRt.InvokeVoidAsync("bfmap.OnMapDropClick", true, false);
		StateHasChanged();		
	}

	/// <summary>
	/// Switches to the spg layout; OnMobilePgBackClick switches back.
	/// </summary>
	protected async Task OnMobileImgPgDone()
	{
		IsSpg = true;
		StateHasChanged();
	}
	protected async Task OnMobilePgBackClick()
	{
		IsSpg = false;
		StateHasChanged();
	}
	/// <summary>
	/// Stores the thumbnail data from script on img. A null result leaves imgThumb unset, so
	/// OnHDOkClick waits out its full polling time.
	/// </summary>
	protected async Task OnThumbLoaded()
	{
		var sThb = await _jsRt.InvokeAsync<string?>("bfswipe.GetThumbImg");
		if (sThb != null) img.imgThumb = sThb;
	}

	/// <summary>
	/// Hides the dialog without raising OnDlgResult, so the edited img is dropped. Re-rendering
	/// comes from the event callback or from the caller.
	/// </summary>
	protected async Task OnHDCancelClick()
	{
		bShow = false;
		_jsRt.InvokeVoidAsync("bfmap.OnMapDropClick", true, false);
	}
	
	/// <summary>
	/// Keeps the high byte of rtp (the public flag) and replaces the low byte with the rating.
	/// Example: rtp 256 and rating 3 give (256 &gt;&gt; 8 &lt;&lt; 8) + 3 = 259.
	/// </summary>
	protected async Task OnRatingValChanged(int nvl)
	{
		Console.WriteLine("RVAL :: " + nvl.ToString());
		RtVal = nvl;
		edImg.rtp = edImg.rtp ?? 0;
		edImg.rtp = (short)(((edImg.rtp >> 8) << 8) + nvl);		
	}
	/// <summary>
	/// idd 1 sets the image type and 2 the phenology; any other value changes nothing but still
	/// re-renders.
	/// </summary>
	protected async Task OnEdDDwnClick(short idd, short val)
	{
		if (idd == 1) edImg.Type = val;
		if (idd == 2) edImg.iPh = val;
		StateHasChanged();
	}

	/// <summary>
	/// Hides the dialog from outside, without a callback or a script call.
	/// </summary>
	public async Task CloseMD()
	{
		bShow = false;
		StateHasChanged();
	}

	/// <summary>
	/// Callable from script through the reference passed in Show. The arguments are only logged,
	/// and every call cancels the dialog.
	/// </summary>
	[JSInvokable]
	public async Task OnBrowserBtn(string starg, string? ssb = null)
	{
		Console.WriteLine("Browser Btn " + starg + " sbpg " + ssb);
		OnHDCancelClick();
		StateHasChanged();
	}

	/// <summary>
	/// Form model over WebThumb that splits two shorts into separately bound fields. rtp holds the
	/// public flag in its high byte and the rating in its low byte; iTp holds phenology in its high
	/// byte and image type in its low byte. A null rtp or iTp is read as 0.
	/// </summary>
	protected class WebThumbEd : WebThumb
	{
		public DateTime imgDt { get; set; }
		public bool bPub {
			get => ((rtp ?? 0) >> 8) == 1;
			set {
				// Clearing keeps only the low byte; setting puts 1 in the high byte. Example: rtp
				// 514 (high 2, rating 2) becomes 258 when set and 2 when cleared.
				if (!(value)) rtp = (short)((rtp ?? 0) - (((rtp ?? 0) >> 8) << 8));
				else rtp = (short)(256 + ((rtp ?? 0) - (((rtp ?? 0) >> 8) << 8)));
			}
		}
		public short iPh {
			// Returns the high byte still multiplied by 256, so the values match the dcPhaeno
			// keys.
			get => (short)(((iTp ?? 0) >> 8) << 8);
			set {
				// With an existing iTp the low byte, the type, is kept; otherwise iTp becomes the
				// value alone. Example: iTp 2 and value 512 give 514.
				if (iTp.HasValue)
					iTp = (short)((value) + ((iTp ?? 0) - ((iTp ?? 0) >> 8 << 8)));
				else
					iTp = value;
			}
		}
		public short Type {
			// Low byte of iTp, for example 514 - 512 = 2.
			get => (short)((iTp ?? 0) - (((iTp ?? 0) >> 8) << 8));		
			// Keeps the high byte and adds the new type, so iTp 514 and value 3 give 515.
			set => iTp = (short)((((iTp ?? 0) >> 8) << 8) + value);
		}
		
	}

}
