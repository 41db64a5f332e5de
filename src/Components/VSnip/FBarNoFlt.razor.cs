/*
 * Renders a fixed placeholder for the filter bar, a funnel icon with the text "Keine Auswahl" (no
 * selection), that fills the available space.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Zalbezo.Client.Components.VSnip;

public class FBarNoFlt : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.AddMarkupContent(0, "<div class=\"d-flex align-items-center justify-content-center no-c\" style=\"flex:1;\"><i class=\"bi bi-funnel\"></i><div>Keine Auswahl</div></div>");
	}
}
