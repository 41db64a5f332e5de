/*
 * Renders a delete confirmation overlay with a caller-supplied message, a back button and a delete
 * button. The overlay is always in the markup: the Show parameter only toggles the show class, and
 * the embedded style sheet animates the panel in and out from that class. Every choice goes to
 * OnClose, as null for the back button or a click on the backdrop and as 5 for delete. The
 * component never changes Show itself, so the parent has to clear it after OnClose to close the
 * overlay.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Zalbezo.Client.Components
{
	public class DlgCts : ComponentBase
	{
        [Parameter] public bool Show { get; set; } = false;

		/// <summary>
		/// BackDel is the only and default member, so the del class that colours the first two
		/// icons of the message is always set.
		/// </summary>
		public BTN DlgBtn { get; set; }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // These rules apply only below an element with class dct and rely on --cts-full-h and
            // --bfd-hd-h being defined outside. On hiding, visibility stays visible for .3s so the
            // panel can fade and slide up. On showing it switches at once, and the panel moves
            // from minus half the height plus the header height to minus one sixth of the height.
            __builder.AddMarkupContent(0, "<style type=\"text/css\">\r\n    .dct .dcdlg {\r\n        visibility: collapse;\r\n        z-index: 1;\r\n        position: absolute;\r\n        width: 100%;\r\n        height: 100%;\r\n        background-color: rgba(0, 0, 0, .1);\r\n        top: 0;\r\n        display: flex;\r\n        justify-content: center;\r\n        align-items: center;\r\n        transition: visibility .3s ease-in;\r\n    }\r\n\r\n        .dct .dcdlg.show {\r\n            visibility: visible;\r\n            transition: visibility 0s;\r\n        }\r\n\r\n            .dct .dcdlg.show > .d-flex {\r\n                transform: translateY(calc(var(--cts-full-h) / 6* -1));\r\n                background-color: rgba(255, 255, 255, 1);\r\n                transition: transform .6s ease-in-out, opacity .4s ease-out;\r\n                opacity: 1;\r\n            }\r\n\r\n        .dct .dcdlg > .d-flex {\r\n            background-color: rgba(255, 255, 255, .6);\r\n            padding: 1rem 0.5rem 1rem 0.75rem;\r\n            transform: translateY(calc(var(--cts-full-h)* -1 / 2 + var(--bfd-hd-h)));\r\n            justify-content: space-between;\r\n            border-radius: 0.5rem;\r\n            box-shadow: 0 0 0.2rem 0.1rem var(--bs-warning), 0 0 .2rem 0 rgba(132,135,137,.9);\r\n            width: 90%;\r\n            opacity: 0;\r\n            transition: transform .3s ease-in-out, opacity .2s ease-out .1s;\r\n            user-select:none;\r\n            /*flex-wrap:wrap;*/     /* mainly for mobile hk */\r\n        }\r\n\r\n        .dct .dcdlg > .d-flex > .d-flex:first-child > i {\r\n            font-size:3.2rem;\r\n        }\r\n\r\n        .dct .dcdlg.del > .d-flex > .d-flex:first-child > i:first-child {\r\n            color:var(--bs-warning);\r\n            filter: drop-shadow(3px 2px 0.3rem var(--bs-dark));\r\n            margin-right: 0.4rem;\r\n        }\r\n\r\n        .dct .dcdlg.del > .d-flex > .d-flex:first-child > i:nth-child(2) {\r\n            color:var(--bs-danger);\r\n            margin-top:.15rem;\r\n            position:absolute;\r\n        }\r\n\r\n        .dct .dcdlg > .d-flex > .d-flex:first-child > div:last-child {\r\n            padding-left:.5rem;\r\n            display:flex;\r\n            flex-direction:column;\r\n            justify-content:center;\r\n        }\r\n\r\n        .dct .dcdlg > .d-flex > .d-flex:last-child {    /* buttons flex */\r\n            column-gap:.5rem;\r\n            flex:1;     /* this and rest mainly for mobile hk */\r\n            justify-content:flex-end;\r\n        }\r\n\r\n</style>\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "dcdlg " + (DlgBtn == BTN.BackDel ? "del" : "") + " " + (Show ? "show" : ""));
            // A click on the dimmed backdrop counts as going back.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnCancelClick));
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "d-flex");
            // Stops clicks inside the panel from bubbling to the backdrop; without it a click on
            // Löschen would also report a null result.
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 6, "onclick", true);
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "d-flex");
            // A null MsgMn renders nothing in the message area.
            __builder.AddContent(9, MsgMn);
            __builder.CloseElement();
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "d-flex align-items-end");
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "class", "btn btn-outline-secondary");
            __builder.AddAttribute(14, "type", "button");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(15, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnCancelClick));
            __builder.AddMarkupContent(16, "Zurück");
            __builder.CloseElement();
            __builder.OpenElement(17, "button");
            __builder.AddAttribute(18, "class", "btn btn-danger");
            __builder.AddAttribute(19, "type", "button");
            // 5 is the only non-null result this overlay produces.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
						()=>OnBtnClick(5)
            ));
            __builder.AddMarkupContent(21, "Löschen");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Parameter] public RenderFragment? MsgMn { get; set; }
		[Parameter] public RenderFragment? SbMsg { get; set; }
		[Parameter] public EventCallback<int?> OnClose { get; set; }

        /// <summary>
        /// The parameterless InvokeAsync passes default(int?), which is null; the returned task is
        /// not awaited.
        /// </summary>
        protected async Task OnCancelClick(){
            OnClose.InvokeAsync();
        }
		protected async Task OnBtnClick(int ibt){
			OnClose.InvokeAsync(ibt);
        }

		public enum BTN {
			BackDel,
		}
	}
}
