/*
 * Renders a right-aligned small footer line with the site name, the current year and a registered
 * mark.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel.DataAnnotations;
namespace Zalbezo.Client.Components;

public class SubPgFooter : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "sp-ft d-flex w-100 justify-content-end");
		builder.AddAttribute(2, "style", "flex:0;border-top:1px solid var(--bs-gray-300);");
		builder.OpenElement(3, "small");
		builder.AddAttribute(4, "class", "text-black-50 mx-3");
		builder.AddContent(5, "arborsite.example ©");
		// The year comes from the local clock at each render, and AddContent places it right after
		// the © with no space.
		builder.AddContent(6, DateTime.Now.Year);
		builder.AddContent(7, " ®");
		builder.CloseElement();
		builder.CloseElement();
	}
}
