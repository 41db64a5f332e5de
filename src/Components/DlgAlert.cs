/*
 * Shows a Bootstrap alert banner with an icon and text. The content comes either from a static
 * table of canned messages (Show) or from a caller's error string (ShowErr). Both entry points
 * fill the shared display state (sText, icoCl, alCl, showAlert, autoHide) and re-render. With a
 * positive timeout they then start Hide, which waits and clears showAlert. srcCancel ties the
 * calls together: each Hide stores its own source there, and only the countdown whose source is
 * still current may hide the banner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Zalbezo.Client.Components
{
	public class DlgAlert : ComponentBase
	{
		protected CancellationTokenSource? srcCancel;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
// Nothing is rendered while showAlert is false, so hiding removes the markup instead of toggling a
// class.
if (showAlert)
{
            __builder.OpenElement(0, "div");
            // Justify 2 right-aligns the banner and any other value leaves it alone. mb-2 spacing
            // is added only when the banner sits in the flow (PosMd not "absolute"), and DMd 1
            // adds the dmd class.
            __builder.AddAttribute(1, "class", "dlg-al " + (Justify == 2 ? "w-100 d-flex justify-content-end" : "") + " " + (PosMd != "absolute" ? "mb-2" : "") + " " + (DMd == 1 ? "dmd" : ""));
            // left:50% is applied only for absolute positioning with dlgLeft set, which only
            // ShowErr's shwRght can do; Show always resets it to false.
            __builder.AddAttribute(2, "style", "position:" + PosMd + ";padding:0 .3rem;z-index: 4;" + ((PosMd == "absolute" && dlgLeft) ? "left:50%;" : ""));
            __builder.OpenElement(3, "div");
            // An empty alCl falls back to alert-info. Without auto-hide the alert becomes
            // dismissible, gets the close button below and, with pdSmall, the pdsm class.
            __builder.AddAttribute(4, "class", "alert " + (alCl.Length > 0 ? alCl : "alert-info") + " " + (autoHide ? "" : "alert-dismissible fade show") + " mb-0 d-flex align-items-center " + (pdSmall && !autoHide ? "pdsm" : ""));
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "d-flex align-items-center me-2");
            __builder.AddAttribute(7, "style", "max-height:2.75rem;");
            __builder.OpenElement(8, "i");
            __builder.AddAttribute(9, "class", "bi " + ( icoCl ));
            __builder.AddAttribute(10, "style", "color:var(--bs-gray-600);display:flex;");
            __builder.CloseElement();

// Only alert-success draws a gray check next to the icon; every other alert class, info and
// warning included, draws a red x.
if (alCl == "alert-success"){
            __builder.AddMarkupContent(11, "<i style=\"color:var(--bs-gray-600);margin-left: 1.2rem;margin-top: 1.4rem;font-size: calc(1.5rem + .75vw);\" class=\"bi bi-check\"></i>");
} else {
            __builder.AddMarkupContent(12, "<i style=\"color:var(--bs-danger);margin-left: 1.2rem;margin-top: 1.4rem;font-size: calc(1.5rem + .75vw);\" class=\"bi bi-x\"></i>");
               }
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n\t\t\t");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "ms-3");
            __builder.OpenElement(16, "div");
// sText is emitted as raw markup, so tags in the message texts such as <b> render as HTML rather
// than as escaped text; ShowErr's string is emitted the same way.
__builder.AddContent(17, (Microsoft.AspNetCore.Components.MarkupString)sText);
            __builder.CloseElement();

// The help hint wins over the copy link: with HlpLn true the link is not shown even when cpDat is
// set.
if (showHelpLn) {
            __builder.AddMarkupContent(18, "<small>(Weitere Informationen finden Sie in der Hilfe)</small>");
}
			else if (cpDat != null) {
            __builder.OpenElement(19, "a");
            __builder.AddAttribute(20, "href", "javascript:void(0)");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(21, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
							() => onCpDatClick()
            ));
            // Prevent default keeps the javascript:void(0) anchor from acting as navigation, so
            // the click only runs onCpDatClick.
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 22, "onclick", 
							   true
            );
            __builder.AddMarkupContent(23, "<small>In Zwischenablage kopieren</small>");
            __builder.CloseElement();
}
            __builder.CloseElement();

	// The close button exists only for alerts shown with a timeout below 1; its Hide(0) ends the
	// banner right away.
	if (!autoHide) {
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "d-flex justify-content-end flex-grow-1");
            __builder.OpenElement(26, "button");
            __builder.AddAttribute(27, "class", "btn-close");
            __builder.AddAttribute(28, "type", "button");
            __builder.AddAttribute(29, "data-bs-dismiss", "alert");
            __builder.AddAttribute(30, "aria-label", "Close");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
								() => Hide(0)
            ));
            __builder.CloseElement();
            __builder.CloseElement();
	}
            __builder.CloseElement();
            __builder.CloseElement();
}
        }

        protected bool dlgLeft { get; set; } = false;
		protected bool showAlert { get; set; } = false;
		protected bool showHelpLn { get; set; } = false;
		/// <summary>
		/// Text for the copy link; null hides the link. Show overwrites it on every call, while
		/// ShowErr leaves it as the last Show set it.
		/// </summary>
		protected string? cpDat { get; set; }

		[Parameter] public bool pdSmall { get; set;} = false;
		[Parameter] public int DMd { get; set; } = 0;
		/// <summary>
		/// Written straight into the style attribute; only the exact string "absolute" enables
		/// left:50% and suppresses mb-2.
		/// </summary>
		[Parameter] public string PosMd { get; set; } = "absolute";
		[Parameter] public int Justify { get; set; } = 0;
		protected string alCl { get; set; } = "";
		protected string icoCl { get; set; } = "";
		protected string sText{ get; set; } = "";
		[Inject] private IJSRuntime? _js { get; set; }

		protected bool autoHide {get;set;} = true;
		/// <summary>
		/// Canned messages keyed by MsgType and shared by all instances. Each list holds the
		/// message markup, the icon classes and optionally the alert class. Entries with only two
		/// items keep whatever alCl the previous Show or ShowErr left, or alert-info before any
		/// call.
		/// </summary>
		private static Dictionary<MsgType, List<string>> sMsg = new Dictionary<MsgType, List<string>>() {
			{ MsgType.UnexpErr, new() {"Unerwarteter Fehler", "bi-x-lg fs-2", "alert-warning"} },
			{ MsgType.OfflineNotAvail, new() {"OFFLINE: Aktion nicht möglich!", "bi-x-lg fs-2", "alert-warning"}},
			{ MsgType.IdxLangW, new()
				{"Sprach-Einstellung Ihres Browsers nicht kompatibel!",
				"bi-translate fs-1", "alert-warning"} },
			{ MsgType.ImgMsg001, new()
					{"Keine gültige Foto-Datei!",
					"bi-card-image fs-1", "alert-warning"} },
			{ MsgType.tlmsg001, new()
					{"<b>Fehler:</b> Mitarbeiter und Gruppen Funktionen offline nicht verfügbar!",
					"bi-broadcast fs-1"} },
			{ MsgType.tlmsg002, new()
					{"Neu nicht verfügbar wenn aktuelle Aktion nicht abgeschlossen ist!",
					"bi-pencil fs-1"} },
			{ MsgType.tlmsg003, new()
					{"Objekt-Auswahl erst mit zugeteiltem Kunden verfügbar!",
					"bi-pencil fs-1"} },
			{ MsgType.tlmsg004, new()
					{"Bitte erst aktuelle Aktion abschließen!",
					"bi-pencil fs-1"} },
			{ MsgType.tlmsg005, new() {"Maximale Anzahl aktiver Gruppen erreicht!", "bi-pencil fs-1", "alert-warning"} },
			{ MsgType.tlmsg006, new() {"Verschieben nur in aktive Gruppe möglich!", "bi-pencil fs-1", "alert-warning"} },
			{ MsgType.tlmsg007, new() {"Hinzufügen nur in aktiver Gruppe möglich!", "bi-pencil fs-1", "alert-warning"} },
			{ MsgType.tlmsg008, new() {"Fehler beim Sichern der aktuellen Daten!", "bi-pencil fs-1", "alert-danger"} },
			{ MsgType.tlmsg009, new() {"Fehler beim Löschen des aktuellen Termins!", "bi-x-lg fs-1", "alert-danger"} },
			{ MsgType.tlmsg010, new() {"Fehler beim laden der Archiv-Daten!", "bi-clock-history fs-1", "alert-danger"} },
			{ MsgType.tlmsg011, new() {"Keine Archiv Daten vorhanden!", "bi-clock-history fs-1", "alert-warning"} },
			{ MsgType.tlDevMsg001, new() {"Edit and New cannot be true at the same time",
					"bi-code-square fs-1", "alert-danger"} },
			{ MsgType.tlDevMsg002, new() {"Error: no group with given id",
					"bi-code-square fs-1", "alert-danger"} },
			{ MsgType.CtMsgExLErr001, new() {"Mail-Programm konnte nicht geöffnet werden!",
					"bi-x-lg fs-1", "alert-info"} },
			{ MsgType.CtMsgExLErr002, new() {"Fehler bei Ausführung von Anruf!",
					"bi-x-lg fs-1", "alert-info"} },
			{ MsgType.CtMsgExLErr003, new() {"Kein Programm zum Senden von SMS!",
					"bi-x-lg fs-1", "alert-info"} },
			{ MsgType.CtMsgUpdOk001, new() {"Sichern erfolgreich!",
					"bi-database-check fs-1","alert-success"} },
			{ MsgType.CtNtsUpdErr001, new() {"Fehler bei Update von Server Daten!",
					"bi-x-lg fs-1", "alert-warning"} },               
			{ MsgType.ctEdCtMsg001, new() {"Ansprech Person entfernt!",
					"bi-pencil fs-1", "alert-info"} },               
			{ MsgType.CdtEdDataLoadErr, new() {"Fehler beim laden von weiteren Daten!",
					"bi-x-lg", "alert-warning"} },               
			{ MsgType.CdtMAKatErr001, new() {"Fehler beim aktualisieren der Daten!",
					"bi-database fs-1", "alert-danger"} },
			{ MsgType.CdtMAKatUpdSuc, new() {"Daten erfolgreich aktualisiert!",
					"bi-pencil fs-1", "alert-success"} },
		};

		public async Task Show(MsgType md, int tout = 2400, bool HlpLn = false, string? cpDt = null)
		{
			// First throws InvalidOperationException when md has no entry. Every MsgType member
			// has one, so only values cast from other numbers fail.
			var nd = sMsg.First(p => p.Key == md);
			dlgLeft = false;
			cpDat = cpDt;
            // Cancelling cuts a running countdown short, so its Task.Delay ends early instead of
            // running its full time.
            if (srcCancel != null)
            {
                srcCancel.Cancel();
            }
            sText = nd.Value.First();
			if (nd.Value.Count > 1) 
				icoCl = nd.Value[1];
			else 
				icoCl = "";

			if (nd.Value.Count > 2) 
				alCl = nd.Value[2];

			showHelpLn = HlpLn;
			showAlert = true;
			// A timeout below 1 keeps the banner until it is closed. Otherwise, with the default
			// 2400 for example, the banner is drawn now and Hide clears it about 2.4 s later; Show
			// returns without waiting for that.
			if (tout < 1) {
				autoHide = false;
				StateHasChanged();
			}
			else {
				autoHide = true;
				StateHasChanged();
				Hide(tout);
			}
		}

		/// <summary>
		/// Shows ErrMsg in a fixed warning style, 4000 ms by default or until closed when to is
		/// below 1. Unlike Show it neither cancels srcCancel nor resets cpDat or showHelpLn, so
		/// those keep their last values.
		/// </summary>
		public async Task ShowErr(string ErrMsg, int to = 4000, bool shwRght = false){
            sText = ErrMsg;
            icoCl = "bi-x-lg fs-2";
            alCl = "alert-warning";
			dlgLeft = shwRght;
            showAlert = true;
            if (to < 1)
            {
                autoHide = false;
                StateHasChanged();
            }
            else
            {
                autoHide = true;
                StateHasChanged();
                Hide(to);
            }
		}

		protected async Task Hide(int tout) {
			// The source cancels itself after tout ms as well, so the delay ends either by timeout
			// or by an explicit Cancel. Both paths reach finally.
			// A later Show, ShowErr or Hide replaces srcCancel; this countdown then ends without
			// hiding the banner shown since.
			var src = srcCancel = new CancellationTokenSource(tout);
            try{
                await Task.Delay(tout, src.Token);
            }catch (Exception){
                Console.WriteLine("Alert restart");
            }finally{
                src.Dispose();
                // The explicit StateHasChanged re-renders once showAlert drops, because a
                // countdown started from Show or ShowErr is not awaited by any event handler that
                // would trigger a render.
                if (srcCancel == src) {
                    showAlert = false;
                    srcCancel =null;
                    StateHasChanged();
                }
            }
		}

		/// <summary>
		/// Copies cpDat through the browser Clipboard API via JS interop without waiting for the
		/// write, then hides the banner after 100 ms.
		/// </summary>
		protected async Task onCpDatClick(){
            _ = _js!.InvokeVoidAsync("navigator.clipboard.writeText", cpDat);
			Hide(100);
		}

		/// <summary>
		/// Values run from 0 (UnexpErr) to 14 (tlmsg011). 1024 and 2048 open new blocks that count
		/// on from there, so tlDevMsg002 is 1025, CtNtsUpdErr001 is 1030 and CdtMAKatUpdSuc is
		/// 2051.
		/// </summary>
		public enum MsgType : int {
			UnexpErr,
			IdxLangW,
			ImgMsg001,
			OfflineNotAvail,
			tlmsg001,
			tlmsg002,          
			tlmsg003,          
			tlmsg004,          
			tlmsg005,          
			tlmsg006,          
			tlmsg007,          
			tlmsg008,          
			tlmsg009,          
			tlmsg010,          
			tlmsg011,          
			tlDevMsg001 = 1024,        
			tlDevMsg002,          
			CtMsgExLErr001,          
			CtMsgExLErr002,          
			CtMsgExLErr003,          
			CtMsgUpdOk001,         
			CtNtsUpdErr001,          
			ctEdCtMsg001 = 2048,          
			CdtEdDataLoadErr,          
			CdtMAKatErr001,
			CdtMAKatUpdSuc,
		}
	}
}
