/*
 * Shows a small SVG spinner with a caption, or renders nothing while hidden. Visibility is held in
 * bShow: AutoRun sets it at start, and later the public Show and Hide methods change it, each
 * asking for a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Zalbezo.Client.Components;

public class SvgSpinnerSm : ComponentBase
{
	[Parameter]
	public bool AlignV{ get; set; } = true;
	[Parameter]
	public bool AutoRun { get; set; }
	[Parameter]
	public string Subj { get; set; }
	[Parameter]
	public string Width { get; set; }
	[Parameter]
	public string ColGap { get; set; }

	protected bool bShow { get; set; }
	/// <summary>
	/// Side length used for both width and height; it stays 3rem unless Width is given.
	/// </summary>
	protected string cw { get; set; } = "3rem";

	protected override async Task OnInitializedAsync()
	{
		// Width is read only here, so changing Width after initialization does not resize the
		// spinner.
		cw = Width == null ? cw : Width;
		if (AutoRun) { bShow = true; }
		StateHasChanged(); 
	}

	public async Task Show() 
	{
		bShow = true;
		StateHasChanged(); 
	}

    public async Task Hide() 
	{
		bShow = false; 
		StateHasChanged(); 
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Hidden means an empty render tree, not a hidden element.
		if (!bShow) { return; }

		builder.OpenElement(0, "div");
		// With AlignV true the caption stacks under the spinner; with false they sit in a row,
		// where ColGap sets the spacing, e.g. ColGap "1rem" gives style "column-gap:1rem;".
		builder.AddAttribute(1, "class", "d-flex align-items-center justify-content-center " + (AlignV ? "flex-column" : ""));
		builder.AddAttribute(2, "style", ColGap != null ? "column-gap:" + ColGap + ";" : "");
		builder.OpenElement(3, "div");
		builder.OpenElement(4, "svg");
		builder.AddAttribute(5, "class", "spinner-sm");
		builder.AddAttribute(6, "viewBox", "0 0 50 50");
		builder.AddAttribute(7, "style", "width:" + cw + ";height:" + cw + ";filter:drop-shadow(1px 2px 3px rgba(242,244,246,.9));");
		builder.AddMarkupContent(8, "<circle class=\"cpth\" cx=\"25\" cy=\"25\" r=\"20\" fill=\"none\" stroke-width=\"5\"></circle>");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(9, "\r\n\t\t");
		builder.OpenElement(10, "div");
		builder.AddAttribute(11, "class", "w-100 d-flex justify-content-center");
		builder.AddContent(12, Subj != null ? Subj : "loading notes");
		builder.CloseElement();
		builder.CloseElement();
	}
}
