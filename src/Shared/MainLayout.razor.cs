/*
 * Lays out every routed page as a hand-built render tree: inline CSS, a header with the navigation
 * menu, the page body and, while CurDlgType is set, an overlay dialog that closes when its
 * backdrop is clicked, followed by the online-status and install/update components. The layout
 * cascades itself and the signed-in ClaimsPrincipal, so pages can subscribe to ShowCreditsHandler
 * and ShowMainDlgHandler and call ShowCredits or ShowMainPgDlg. On each parameter set it records
 * the routed page type and the user. After each render it starts lazy JS loading once, sends
 * unknown routes and anonymous ClientData visits to the root, and may start sign-out based on
 * claims. A single background first-visit check waits for the JS modules, reads a landing cookie
 * and the browser history state, and then opens the welcome credits or the dialog named in
 * history.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Zalbezo.Shared;
using Microsoft.AspNetCore.Components.Web;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Zalbezo.Client.Pages;
using Zalbezo.Client.Components;
using System.Text.Json;
using Index = Zalbezo.Client.Pages.Index;

namespace Zalbezo.Client.Shared {
  public class MainLayout : LayoutComponentBase {
    [Inject] private SignOutSessionStateManager SignOutManager { get; set; }
    [Inject] private NavigationManager navMan { get; set; }
    [Inject] private AuthenticationStateProvider _astp { get; set; }
    [Inject] private IBFDatService _dts { get; set; }
    [Inject] IJSRuntime _js { get; set; }
    [Inject] private IBFLazyJS _lzy { get; set; }

    /// <summary>
    /// Mirrors the last status reported by INetConn through OnlineChanged; it starts as true, so
    /// the layout counts as online until told otherwise.
    /// </summary>
    public bool _isOnl { get; set; } = true;
    /// <summary>
    /// Routed page component type, set in OnParametersSet from the Body's RouteView; null when Body
    /// is not a RouteView fragment, which OnAfterRenderAsync answers with a redirect to the root.
    /// </summary>
    public Type PageType { get; set; }
    /// <summary>
    /// Refreshed in OnParametersSetAsync and cascaded to the header and body; null until the first
    /// authentication state arrives.
    /// </summary>
    internal ClaimsPrincipal curUsr { get; set; }
    /// <summary>
    /// While Index is the page, OnAfterRenderAsync holds back InitLazy until this is true.
    /// </summary>
    public bool IdxPgLoaded { get; set; } = false;
    /// <summary>
    /// Client code; it stays 'at' unless OnInitializedAsync finds 'inder.' in the base URI host and
    /// replaces it with the text after that marker.
    /// </summary>
    public string CCd { get; set; } = "at";
    /// <summary>
    /// Null means the first-visit check has not finished; FirstVisitCheck sets it to true when the
    /// landing-page cookie is missing.
    /// </summary>
    protected bool? IsFirstVisit;
    /// <summary>
    /// Limits the client code derivation to one run per layout instance.
    /// </summary>
    protected bool CtChk { get; set; } = false;
    /// <summary>
    /// Raised by ShowCredits on Index with the mode name as location; the caller polls until a
    /// subscriber exists, so without a subscriber that wait does not end.
    /// </summary>
    public event EventHandler ShowCreditsHandler;
    /// <summary>
    /// Raised with a history key such as 'bfobj' or 'bfplot' as location; FirstVisitCheck and
    /// ShowMainPgDlg both poll every 20 ms until a handler is attached.
    /// </summary>
    public event EventHandler<LocationChangedEventArgs> ShowMainDlgHandler;
    /// <summary>
    /// While non-null, the render tree adds the overlay and locks the page to viewport height;
    /// OnParametersSet and OnDlgDropClicked set it back to null.
    /// </summary>
    public Type CurDlgType { get; set; } = null; /* "curDlg" - e.g. set to typeof(BFObj) during BFObj module etc. */
    /// <summary>
    /// Captured each time the overlay's DynamicComponent renders; ShowCredits reads its Instance
    /// once JS reports the container ready.
    /// </summary>
    public DynamicComponent curDlgRef { get; set; } = null;
    /// <summary>
    /// jsLazyInit lets InitLazy run at most once, InLOut stops a second sign-out after BeginLogOut
    /// started, and fvRun lets only the first FirstVisitCheck call do its work.
    /// </summary>
    private bool jsLazyInit = false, InLOut = false, fvRun = false;

    /// <summary>
    /// Emitted verbatim as the first markup of every render; in this verbatim C# string each
    /// doubled quote becomes a single quote in the CSS.
    /// </summary>
    private const string layoutCss = @"<style type=""text/css"">
    html, body {
        font-family: 'Helvetica Neue', Helvetica, Arial, sans-serif;
        overflow-y: hidden; /* disables visible Y scroll bar, else shown when loading */
        --bf-header-h: 45px;
        --bf-header-top: 0px;
        --screen-md: 0;
    }

        body > #app {
        }

    h1:focus {
        outline: none;
    }

    a, .btn-link {
        color: #0071c1;
    }

    .page {
        -webkit-font-smoothing: antialiased;
        -moz-osx-font-smoothing: grayscale;
    }

    .bf-content { /* from default 'content' class - the 'article' element from MainLayout */
        /*    --bf-header-h: 45px;
        --screen-md: 0;*/
    }

    .bf-header {
        box-sizing: border-box;
        z-index: 1; /*old : 10 -  so über swiper/content view leider aber auch im mobile lk mode foto oben abgesägt \-/ */
    }
      

/*     .bf-header-inner {
        background-color: rgba(212,214,216,.82);
        box-shadow: inset 0 0 14px 8px rgba(240,242,244,.8);
        padding: 0 .2rem .1rem .2rem;
        color: rgba(90,132,30,.96);
    }

        .bf-header-inner > .row > .col-auto:first-child {
            padding-left: 0;
        }

        .bf-header-inner .bf-brand {
            font-size: 1.8rem;
            font-family: 'Franklin Gothic Medium', 'Arial Narrow', Arial, sans-serif;
            user-select: none;
            text-decoration: none;
            color: inherit !important; /* the green from bf-header-inner */
        }

    .bf-brand img {
        height: 2.2rem;
        padding: 0 .2rem;
    }

    .bf-brand div {
        padding: 0 .2rem;
    } */

    .bf-header-inner .bf-user-dropdown {
        margin: .1rem .2rem auto auto;
        z-index: 5; /* clickable overlaying map-drop */
    }

        .bf-header-inner .bf-user-dropdown > a {
            text-decoration: none;
            color: var(--bs-gray-700);
        }

            .bf-header-inner .bf-user-dropdown > a > i.bi {
                margin-top: .175rem;
                font-size: 1.6rem;
                margin-right: .125rem;
                display: flex;
                color: rgba(72,75,78,.8);
            }

                .bf-header-inner .bf-user-dropdown > a > i.bi::before {
                    text-shadow: -1px -1px 2px var(--bs-gray-500);
                }

    .bf-header-inner .dropdown-toggle::after {
        /*vertical-align: text-top;*/
        margin-top: .36em;
        margin-left: -.05rem;
    }

    .bf-user-dropdown ul > li:first-child > a { /* the user account (settings) link */
        display: flex;
        align-items: center;
        column-gap: .5rem;
    }

    /* test of map loader (mainly for mobile screens) */
    .mp-ldr {
        position: absolute;
        height: var(--map-full-h);
        width: 100%;
        background-color: var(--bs-white);
    }

        .mp-ldr > div {
            height: 100%;
            display: flex;
            align-items: center;
            justify-content: center;
            flex-direction: column;
            row-gap: 20%;
        }

        .mp-ldr .spinner-sm {
            height: 40%;
            width: 40%;
            z-index: 0;
        }

            .mp-ldr .spinner-sm > .cpth {
                stroke: var(--bs-gray-300);
                animation: sp-dash 2.4s ease-in-out infinite;
            }

        .mp-ldr > div > :last-child {
            color: var(--bs-gray-500);
        }

/*       from NavMenu.razor css       */
    .bf-header .app-nav {
        display: flex;
    }

    .bf-header .nav-item {
        overflow: hidden;
        white-space: nowrap;
    }

        .bf-header .nav-item.active {
            background-color: rgba(192,194,196,.4);
        }

    .sidepanel-toggler {
        cursor: pointer;
        margin-left: .2rem;
    }

    .bf-sidepanel {
        --bf-sidepanel-right: -300px;
        position: fixed;
        z-index: 20;
        flex-direction: column;
        overflow-y: clip;
        height: 100%;
        top: var(--bf-header-h);
        font-size: .875rem;
        border-right: 1px solid #e7e9ed;
        transition: right .4s ease-in-out;
        width: 300px;
        background-color: var(--bs-gray-300);
        right: var(--bf-sidepanel-right);
        /*display:none;*/
    }

    .bf-header.sdp-show .bf-sidepanel {
        --bf-sidepanel-right: 0px;
        right: var(--bf-sidepanel-right);
        display: flex;
    }

        .bf-header.sdp-show .bf-sidepanel::before {
            --bf-sidepanel-right: -300px;
            right: -300px;
            display: flex;
        }

    .bf-sidepanel nav > ul {
        margin: 0;
        padding: .25rem 0;
        flex: 1 1 0;
    }

    .sidepanel-drop {
        /*position:fixed;*/ /* shit with chrome */
        top: var(--bf-header-h);
        height: calc(100vh - var(--bf-header-h));
        left: 0;
        right: 0px;
        /* background:rgba(0,0,0,.35);*/
        background-color: rgba(128,128,128,.15);
        display: none;
        /*transition:sdp-trans .4s ease-in-out;*/
        animation: sdp-trans .4s ease-in-out forwards;
        z-index: 10;
        height: 100%;
        width: 40%;
    }

    .bf-header.sdp-show .sidepanel-drop {
        position: fixed;
        display: block;
        right: 300px; /* sdp width */
        width: 100%;
    }

        .bf-header.sdp-show .sidepanel-drop::before {
            display: block;
            right: 300px;
        }

    .app-sidepanel {
        font-size: .875rem;
    }

    .nav-link {
        transition: none;
        padding: .875rem 1rem .875rem 3rem;
        align-items: center;
    }

    .bf-header .nav-item[data-acc*=""1""] {
        margin-top: -.4rem;
        margin-bottom: -.4rem;
    }

    .nav-icon {
        position: absolute;
        left: 1rem;
    }

    .nav-hr {
        padding: 0 1rem;
    }

        .nav-hr hr {
            background-color: rgba(176,178,180,.9);
        }

/* only for prerender (bootstrap substitutes) */
.bf-header .row,
.d-flex {
    display:flex;
}

.d-inline-flex {
    display:inline-flex;
}

.justify-content-between {
    justify-content:space-between;
}

.bf-user-dropdown .dropdown-toggle + ul.dropdown-menu:not(.show){
    visibility:collapse;
}
</style>

";

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can match frames between
    /// renders; gaps between them do no harm.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
      builder.AddMarkupContent(0, layoutCss);
      // Cascading the layout itself lets descendants reach its events and dialog methods.
      builder.OpenComponent<CascadingValue<MainLayout>>(1);
      builder.AddAttribute(2, "Value", this);
      builder.AddAttribute(3, "ChildContent", (RenderFragment)(pgBld => {
        pgBld.OpenElement(4, "div");
        pgBld.AddAttribute(5, "class", "page");
        // While a dialog is open the page fills exactly the viewport and its vertical scroll is
        // hidden.
        pgBld.AddAttribute(6, "style", CurDlgType != null ? "height:100vh;overflow-y:hidden;" : "");
        pgBld.OpenComponent<CascadingValue<ClaimsPrincipal>>(8);
        pgBld.AddAttribute(9, "Value", curUsr);
        pgBld.AddAttribute(10, "ChildContent", (RenderFragment)(usrBld => {
          usrBld.OpenElement(11, "div");
          // The header gets the 'spg' class on every page other than Index and Authentication,
          // including when PageType is null.
          usrBld.AddAttribute(12, "class", "bf-header " + (PageType != typeof(Index) && PageType != typeof(Authentication) ? "spg" : ""));
          usrBld.OpenComponent<NavMenu>(14);
          usrBld.CloseComponent();
          usrBld.CloseElement();
          usrBld.AddMarkupContent(15, "\r\n\r\n    ");
          usrBld.OpenElement(16, "main");
          usrBld.AddAttribute(17, "class", "h-100");
          usrBld.OpenElement(19, "article");
          usrBld.AddAttribute(20, "class", "bf-content h-100");
          usrBld.AddContent(22, Body);
          usrBld.CloseElement();
          // The overlay exists only while CurDlgType is set; when a later render omits it, Blazor
          // disposes the hosted dialog.
          if (CurDlgType != null) {
            usrBld.OpenElement(23, "div");
            usrBld.AddAttribute(24, "class", "fs-map");
            usrBld.OpenElement(26, "div");
            usrBld.AddAttribute(27, "class", "content-view lmd d-none");
            usrBld.OpenComponent<DynamicComponent>(29);
            usrBld.AddAttribute(30, "Type", CurDlgType);
            // Re-captured on each render of the DynamicComponent, so the reference points at the
            // wrapper of the current dialog.
            usrBld.AddComponentReferenceCapture(31, dlg => curDlgRef = (DynamicComponent)dlg);
            usrBld.CloseComponent();
            usrBld.CloseElement();
            usrBld.AddMarkupContent(32, "\r\n                    ");
            usrBld.OpenElement(33, "div");
            usrBld.AddAttribute(34, "class", "map-drop");
            // Clicking the backdrop beside the dialog closes it through OnDlgDropClicked.
            usrBld.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDlgDropClicked));
            usrBld.CloseElement();
            usrBld.CloseElement();
          }
          usrBld.CloseElement();
        }));
        pgBld.CloseComponent();
        pgBld.CloseElement();
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(37, "\r\n");
      builder.OpenComponent<INetConn>(38);
      // INetConn reports each online/offline change through OnlineChanged.
      builder.AddAttribute(39, "ClientOnlineStatusChanged", EventCallback.Factory.Create<bool>(this, OnlineChanged));
      builder.CloseComponent();
      builder.AddMarkupContent(40, "\r\n");
      builder.OpenComponent<InstallUpdBar>(41);
      builder.CloseComponent();
      builder.AddMarkupContent(42, "\r\n");
      builder.OpenElement(43, "script");
      builder.AddAttribute(44, "type", "text/javascript");
      builder.CloseElement();
    }

    protected override async Task OnInitializedAsync() {
      if (!CtChk) {
        /* --- set dynamic CCd (Client Code short form) - can be 'at', 'npa' or 'cur' --- */
        var uri = navMan.BaseUri;
        // Worked example: a host part 'abinder.npa:5001' is cut at the colon to 'abinder.npa',
        // then the six characters of 'inder.' are skipped, leaving CCd as 'npa'.
        uri = uri.Replace("https://", "").TrimEnd('/').ToLower();
        // A colon after position 0 marks a port, which is dropped before the marker search.
        int pIdx = uri.IndexOf(':');
        if (pIdx > 0)
          uri = uri.Substring(0, pIdx);
        pIdx = uri.IndexOf("inder.");
        // When the marker is missing, CCd keeps its default 'at'.
        if (pIdx >= 0)
          CCd = uri.Substring(pIdx + 6);
        /* --- set dynamic CCd (Client Code short form) - can be 'at', 'npa' or 'cur' --- */
        CtChk = true;
      }
    }
    /// <summary>
    /// Runs after OnParametersSet on every parameter set, so PageType is already current and the
    /// user is fetched again on each navigation.
    /// </summary>
    protected override async Task OnParametersSetAsync() {
      /* the parameter set is set before (at startup) than the render tree call, this is important for Index: 
         Index needs event handler OnInitialized() already (componenten-weitergabe im MainLayout) / the dropdown user values */
      curUsr = (await _astp.GetAuthenticationStateAsync()).User;
    }
    protected override async Task OnAfterRenderAsync(bool firstRender) {
      // Asks the page script for the document state after every render; only 'complete' allows the
      // lazy module load.
      string docState = await _js.InvokeAsync<string>("getState");
      bool lzyRdy = true;
      // On Index the load also waits for IdxPgLoaded, so an earlier render leaves InitLazy for a
      // later one.
      if (PageType == typeof(Index))
        lzyRdy = IdxPgLoaded;
      if (!jsLazyInit && docState == "complete" && lzyRdy) {
        System.Console.WriteLine("docState " + docState + " - starting JS LAZY module load");
        _lzy.InitLazy(1000);
        jsLazyInit = true;
      }
      // A null PageType means no routed page; after a short delay the app goes to the root, and
      // the return skips the remaining checks for this render.
      if (PageType == null) {
        // remove data parameter !
        await Task.Delay(200);
        navMan.NavigateTo("/");
        // this will rerender the right way
        return; // with Abort the app will crash for unknown 404 dynamic path !
      }
      // Anonymous users are sent away from ClientData; a null user or identity skips this check.
      if (curUsr?.Identity != null && curUsr.Identity.IsAuthenticated == false && PageType == typeof(ClientData) ) {
        await Task.Delay(200);
        navMan.NavigateTo("/");
        return;
      }
      // The result is not awaited, so rendering is never blocked while the JS modules load.
      // fvRun inside the call lets only the first run do the work.
      _ = Task.Run(async () => FirstVisitCheck());
      // The sign-out check repeats after each render until BeginLogOut sets InLOut.
      if (curUsr != null && !InLOut) {
        var curOptCl = curUsr.Claims.FirstOrDefault(p => p.Type == "sop");
        var curRoleCl = curUsr.Claims.FirstOrDefault(p => p.Type == "role");
        if ((curOptCl != null) && (curRoleCl != null)) {
          string curRole = curRoleCl.Value;
          // The 'sop' claim is read as hexadecimal: '1F' becomes '0x1F' and parses to 31, an empty
          // value gives 0, and a non-hex value makes Convert throw FormatException.
          BFCOpt curOpt = curOptCl.Value.Length > 0 ? new BFCSOpt(Convert.ToInt64("0x" + curOptCl.Value, 16)) : new BFCSOpt(0);
          // The first character of the role is skipped, so 'xAdmin' and 'xUser' match; an empty
          // role value makes Substring(1) throw, and any other role or a nonzero mri keeps the
          // session.
          if (curOpt.mri == 0 && ((curRole.Substring(1) == "Admin") || (curRole.Substring(1) == "User"))) {
            await Task.Run(() => BeginLogOut());
          }
        }
      }
    }
    protected async Task FirstVisitCheck() {
      // fvRun is set before the first await, so later renders calling this method return at once;
      // if bfmap never loads, the check is not retried.
      if (fvRun) return;
      fvRun = true;
      // awaitModule gives up after about 75 seconds of polling and returns false; then nothing
      // below runs and IsFirstVisit stays null.
      bool bfmapLoaded = await JSModules.awaitModule(_js, "bfmap");
      if ((IsFirstVisit == null) && bfmapLoaded) {
        await JSModules.awaitModule(_js, "bfapp");
        // A missing landing-page cookie marks the first visit.
        bool hasLandCk = await _js.InvokeAsync<bool>("bfapp.bfCt.hasLandingPgCookie");
        IsFirstVisit = !hasLandCk;
        object histState = await _js.InvokeAsync<object>("bfapp.bfCt.getCurHistState");
        string histView = null;
        if (histState != null) {
          // The JS value arrives as a JsonElement; the state object must have a string 'cur'
          // property, or GetProperty throws.
          histView = ((JsonElement)histState).GetProperty("cur").GetString();
        }
        // A returning visitor whose history still says 'bfimgvw' goes back to the main view, both
        // in the browser history entry and for the branches below.
        if (histView == "bfimgvw" && !(bool)IsFirstVisit) {
          _ = _js.InvokeVoidAsync("history.replaceState", new { cur = "bfmn" }, "", ""); /*back from later occured external fullscreen media mode */
          histView = "bfmn";
        }
        Console.WriteLine("IS First visit check " + IsFirstVisit);
        // Welcome credits show only on a first visit whose history names no view, the main view or
        // credits; a first visit with a dialog key falls to the next branch.
        if (((bool)IsFirstVisit) && (histView == null || histView == "bfmn" || histView == "bfcredits")) {
          _ = ShowCredits(BFCredits.CredMd.wlc);
        }
        else if (histView == "bffl" || histView == "bfcts" || histView == "bftimeln" || histView == "bfplot" || histView == "bfobj") { // else other MainPage dialog
                                                                                                             // cause of ... the MainPageDialog get value -> forward ...
                                                                                                             // any MainPageDialog does link presel data
          while (ShowMainDlgHandler == null) await Task.Delay(20);
          // Reached only after the 20 ms polling sees Index subscribed, so the dialog named by the
          // history key opens on the main page.
          ShowMainDlgHandler?.Invoke(this, new LocationChangedEventArgs(histView, false));
          // After 2.5 seconds the sidebar is toggled, detached so this method does not wait for
          // it.
          _ = Task.Run(async () => {
            await Task.Delay(2500);
            _ = _js.InvokeVoidAsync("bfapp.ToggleBfSidebar", true);
          } );
        }
        else  /* to check if we land on certain relevant page (the default, with timeslider) -> */
          _ = _js.InvokeVoidAsync("history.pushState", new { cur = "bfmn" }, "", "");
        /* always, add the needed MapPage Mapbox m.onEvents, missing due to late init ... */
        _ = _js.InvokeVoidAsync("bfapp.bfCt.regWindowResize");
      }
    }
    /// <summary>
    /// InLOut is set first so renders during sign-out do not start it again; the sign-out state is
    /// recorded before navigating because the logout route checks for it.
    /// </summary>
    protected async Task BeginLogOut() {
      InLOut = true;
      await SignOutManager.SetSignOutState();
      navMan.NavigateTo("authentication/logout?returnUrl=");
    }
    protected override void OnParametersSet() {
      // The 'as' cast yields a null PageType when Body's target is not a RouteView.
      PageType = (Body.Target as RouteView)?.RouteData.PageType;
      CurDlgType = null; /* -> to cancel any open map overlay */
    }
    /// <summary>
    /// The data service is told first, then the status is stored and the layout re-rendered so it
    /// shows the change.
    /// </summary>
    protected void OnlineChanged(bool bonl) {
      _dts.OnlChanged(bonl);
      _isOnl = bonl;
      StateHasChanged();
    }
    /* ---------------- HERE Dialog Dyn-Time generic MainLayout Funcs. ------------------------------ */
    public async Task OnDlgDropClicked() {
      Console.WriteLine("In MapDropClicked");
      // The map script is told about the click without awaiting it; clearing CurDlgType then makes
      // the next render drop the overlay.
      _ = _js.InvokeVoidAsync("bfmap.OnMapDropClick", true, true);
      CurDlgType = null;
      this.StateHasChanged();
    }
    /// <summary>
    /// The default mode is crd and FirstVisitCheck passes wlc for the welcome view; on pages other
    /// than Index, About or ClientData nothing happens.
    /// </summary>
    public async Task ShowCredits(BFCredits.CredMd md = BFCredits.CredMd.crd) {
      if (PageType == typeof(Index)) {
        while (ShowCreditsHandler == null) await Task.Delay(20);
        // On Index the mode name, e.g. 'wlc', travels as the event location to the page's own
        // handler.
        ShowCreditsHandler?.Invoke(this, new LocationChangedEventArgs(md.ToString(), false));
      }
      else if ((PageType == typeof(About)) || (PageType == typeof(ClientData))) {
        // Elsewhere the credits are hosted in the layout overlay: set the type, render, poll JS
        // every 20 ms until the container exists, then call Show on the captured instance.
        CurDlgType = typeof(BFCredits);
        this.StateHasChanged();
        bool cvReady = false;
        while (!cvReady) {
          await Task.Delay(20);
          cvReady = await _js.InvokeAsync<bool>("bfapp.bfCt.hasCVel");
        }
        ((BFCredits)curDlgRef?.Instance).Show(md);
      }
    }
    public async Task ShowMainPgDlg(Type tp) {
      // Maps the dialog type to the history key Index understands; any other type keeps 'bfmn'.
      string hs = "bfmn"; /* "bffl" is the "" analogy - the filter config dialog -> the listview removed (mouse too) and greying all the map out */
      if (tp == typeof(Zalbezo.Shared.BKat.BFObj)) {
        hs = "bfobj";
      }
      else if (tp == typeof(BFCts)) {
        hs = "bfcts";
      }
      else if (tp == typeof(BFTimeLine)) {
        hs = "bftimeln";
      }
      else if (tp == typeof(BFPlot)) {
        hs = "bfplot";
      }
      // On a sub page the dialog opens on the root, once Index has subscribed (as FirstVisitCheck waits).
      if (PageType != typeof(Index)) {
        navMan.NavigateTo("/");
        while (ShowMainDlgHandler == null) await Task.Delay(20);
      }
      ShowMainDlgHandler?.Invoke(this, new LocationChangedEventArgs(hs, false));
    }
    /* ---------------- CCC End ------------------------------ */
    /* ---------------------------------------------------- */
    public static class JSModules {
      /// <summary>
      /// Polls window.hasMd every 300 ms, logging only before the first wait; once tries passes
      /// 250, i.e. after 251 waits (about 75 s), it stops and returns false.
      /// </summary>
      public static async Task<bool> awaitModule(IJSRuntime _js, string moduleName) {
        bool loaded = false;
        int tries = 0;
        while (!loaded) {
          loaded = await _js.InvokeAsync<bool>("window.hasMd", moduleName);
          if (!loaded) {
            if (tries < 1) { Console.WriteLine("waiting for " + moduleName + ".js module"); }
            else if (tries > 250) break;
            await Task.Delay(300);
            tries++;
          }
        }
        return loaded;
      }
    }
  }
}
