/*
 * Draws a Bootstrap-styled modal dialog only while bShow is set. A parent calls ShowDlg, which
 * stores the title, text, button set and icon mode and re-renders. Each button handler clears
 * bShow and, except for OK, reports a result through OnDlgResult. The dialog is displayed by its
 * CSS classes alone, so closing it is simply the next render dropping the markup.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Zalbezo.Client.Components
{
	/// <summary>
	/// Modal message box opened by ShowDlg. The user's choice is reported through OnDlgResult as -1
	/// for cancel or no, 1 for yes or 3 for delete.
	/// </summary>
	public class DlgMsg : ComponentBase
	{
		protected bool bShow { get; set; }
		protected string sTitle { get; set; } = "";
		protected string sText { get; set; } = "";
		/// <summary>
		/// Holds dlgWarn, the enum's zero value, until ShowDlg sets it; ShowDlg maps a null imd to
		/// dlgQst.
		/// </summary>
		protected DlgImg dlgMd { get; set; }
		protected DlgBtn dBtn { get; set; } = DlgBtn.dlgOk;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
if (bShow)
{
            __builder.OpenElement(0, "div");
            // Inside this block bShow is true, so the modal always gets show d-block, which
            // displays it through CSS alone.
            __builder.AddAttribute(1, "class", "modal fade " + (bShow ? "show d-block" : ""));
            __builder.AddAttribute(2, "aria-labelledby", "modLabel");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "modal-dialog modal-dialog-centered");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "modal-content");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "modal-header");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "fs-5");
            __builder.OpenElement(11, "div");
            __builder.AddContent(12, sTitle);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n\t\t\t\t\t");
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "button");
            __builder.AddAttribute(16, "class", "btn-close");
            __builder.AddAttribute(17, "data-bs-dismiss", "modal");
            __builder.AddAttribute(18, "aria-label", "Schließen");
            // The header close button reports cancel, just like the cancel and no buttons.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDlgCancel));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(20, "\r\n\t\t\t\t");
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "modal-body d-flex align-items-center");

	// Only dlgWarn and dlgInfo draw an icon; dlgQst, which ShowDlg uses when no icon mode is
	// given, shows the text alone.
	if (dlgMd == DlgImg.dlgWarn) {
            __builder.AddMarkupContent(23, "<div style=\"font-size:3rem;color:var(--bs-danger);margin-right:1rem;\"><i class=\"bi bi-exclamation-triangle-fill\"></i></div>");
	} else if (dlgMd == DlgImg.dlgInfo) {
            __builder.AddMarkupContent(24, "<div style=\"font-size:3.2rem;color:rgb(13,128,242);margin-right:1.3rem;\"><i class=\"bi bi-info-circle-fill\"></i></div>");
	}
            __builder.OpenElement(25, "div");
            // dlgWarn puts a "Vorsicht:" line before the text. The cast to object lets the
            // MarkupString and the empty string share one conditional.
            __builder.AddContent(26, dlgMd == DlgImg.dlgWarn ? (object)(Microsoft.AspNetCore.Components.MarkupString)"Vorsicht:" : "");

if (dlgMd == DlgImg.dlgWarn) {
            __builder.AddMarkupContent(27, "<br>");
	}
            // sText goes through AddContent, so any HTML in it is shown as literal text.
            __builder.AddContent(28, sText);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(29, "\r\n\t\t\t\t");
            __builder.OpenElement(30, "div");
            // Only the single OK button is centred; the two-button layouts keep the default footer
            // alignment.
            __builder.AddAttribute(31, "class", "modal-footer " + (dBtn == DlgBtn.dlgOk ? "justify-content-center" : ""));

	// dlgDelCancel yields -1 or 3, dlgYesNo yields -1 or 1, and dlgOk yields no result at all.
	if (dBtn == DlgBtn.dlgDelCancel) {
            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "type", "button");
            __builder.AddAttribute(34, "class", "btn btn-secondary");
            __builder.AddAttribute(35, "data-bs-dismiss", "modal");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(36, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDlgCancel));
            __builder.AddContent(37, "Abbrechen");
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n\t\t\t\t\t\t");
            __builder.OpenElement(39, "button");
            __builder.AddAttribute(40, "type", "button");
            __builder.AddAttribute(41, "class", "btn btn-danger");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(42, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDlgDeleteClick));
            __builder.AddMarkupContent(43, "Löschen");
            __builder.CloseElement();
	} else if (dBtn == DlgBtn.dlgOk) {
            __builder.OpenElement(44, "button");
            __builder.AddAttribute(45, "type", "button");
            __builder.AddAttribute(46, "class", "btn btn-primary");
            __builder.AddAttribute(47, "style", "width:25%;");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(48, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDlgOkClick));
            __builder.AddContent(49, "OK");
            __builder.CloseElement();
	} else if (dBtn == DlgBtn.dlgYesNo) {
            __builder.OpenElement(50, "button");
            __builder.AddAttribute(51, "type", "button");
            __builder.AddAttribute(52, "class", "btn btn-secondary");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(53, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDlgCancel));
            __builder.AddContent(54, "Nein");
            __builder.CloseElement();
            __builder.OpenElement(55, "button");
            __builder.AddAttribute(56, "type", "button");
            __builder.AddAttribute(57, "class", "btn btn-danger");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(58, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDlgYesClick));
            __builder.AddContent(59, "Ja");
            __builder.CloseElement();
	}
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
}
        }

        [Parameter] public EventCallback<int?> OnDlgResult { get; set; }

		/// <summary>
		/// StateHasChanged is needed because ShowDlg is called by other components, not from an
		/// event of this one, so Blazor would not re-render on its own. A second call while the
		/// dialog is open just replaces the title, text and buttons.
		/// </summary>
		public async Task ShowDlg(string dTitle, string dText, DlgBtn btn, DlgImg? imd = null) {
			dlgMd = imd==null? DlgImg.dlgQst : imd.Value;
			dBtn = btn;
			bShow = true;
			sTitle = dTitle;
			sText = dText;
			StateHasChanged();
		}

		protected async Task OnDlgCancel() {
			// bShow is cleared before the result callback is started (not awaited), so a ShowDlg from
			// the callback keeps the dialog open. Otherwise the re-render after the click removes it.
			bShow = false;
			// -1 reports cancel, from the close, cancel or no button.
			OnDlgResult.InvokeAsync((int)DlgRs.dlgNo);
		}
		/// <summary>
		/// Delete reports the literal 3, which has no DlgRs member.
		/// </summary>
		protected async Task OnDlgDeleteClick() {
			bShow = false;
			OnDlgResult.InvokeAsync(3);
		}
		protected async Task OnDlgYesClick() {
			bShow = false;
			OnDlgResult.InvokeAsync((int)DlgRs.dlgYes);
		}
		/// <summary>
		/// OK only hides the dialog. OnDlgResult is not raised, so a parent waiting for a result
		/// gets none from this button.
		/// </summary>
		protected async Task OnDlgOkClick() {
			bShow = false;
		}

		public enum DlgBtn {
			dlgOk,
			dlgYesNo,
			dlgDelCancel,
		}

		/// <summary>
		/// Cast to int before OnDlgResult is raised; 0 never occurs as a result.
		/// </summary>
		public enum DlgRs {
			dlgNo = -1,
			dlgYes = 1,
		}

		public enum DlgImg {
			dlgWarn,
			dlgQst,
			dlgInfo,
		}
	}
}
