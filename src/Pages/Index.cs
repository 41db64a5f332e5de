/*
 * Root page component that links a JavaScript map and image swiper to Blazor dialogs, with a
 * render tree built by hand. After the first render it starts the map through the bfmap module.
 * Once the map is ready and a user principal is cascaded, it reads owned layers and, for signed-in
 * users, loads parcel and tree GeoJSON collections merged with built-in sample features.
 * JavaScript calls back through the JSInvokable methods on a DotNetObjectReference. These calls
 * update the shared selection lists selFl and selTFt, the clicked coordinate _coord and the tool
 * popup flag, and start thumbnail loads. Dialogs are reached through captured references that
 * exist only after rendering, so the show methods poll for them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Linq;
using Zalbezo.Shared;
using Zalbezo.Client.Shared;
using Zalbezo.Client.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using Zalbezo.Shared.BKat;
using Gis = Zalbezo.Shared.Gis;
using System.Text.Json.Serialization;

namespace Zalbezo.Client.Pages
{
    /// <summary>
    /// Root route; the class also implements IDisposable, so Dispose runs when the page leaves the
    /// render tree.
    /// </summary>
    [Route("/")]
    public class Index : ComponentBase, IDisposable
    {
        #region page state
        /// <summary>
        /// Read only in MapOnAfterMove, where null counts as an empty list and so allows an
        /// extent-based thumbnail load.
        /// </summary>
        private IList<WebThumb> lstThumbs;
        private bool IndexInit;
        /// <summary>
        /// Set before the first extent-based thumbnail load in MapOnAfterMove so map moves don't
        /// start it again; cleared when a load returns null and in Dispose.
        /// </summary>
        private bool bThumbsLoad;
        /// <summary>
        /// Set at the start of every UpdateImgThumbs call; the value it held before tells that call
        /// whether it is the first load. Cleared on a failed load and in Dispose.
        /// </summary>
        private bool bThumbsInit;
        /// <summary>
        /// True from the moment a new image is created until ImgUploadDone; while it is set,
        /// GetImage ignores slide ids that start with 'N'.
        /// </summary>
        private bool bImgUpl;
        private string sImgFechOn;
        /// <summary>
        /// Cancelled and disposed by CancelFullImageLoad and by Dispose; CancelFullImageLoad also
        /// sets it back to null, so a repeated cancel does nothing.
        /// </summary>
        private CancellationTokenSource ctsImg;
        /// <summary>
        /// Set by InitMap once bfmap.InitMap returns; it hides the loader overlay and allows the
        /// one-time layer loading in OnAfterRenderAsync.
        /// </summary>
        private bool mapInit;
        /// <summary>
        /// Guards the owned-layer and overlay loading block so it runs once per page instance.
        /// </summary>
        private bool layerInit;
        /// <summary>
        /// Dialog references from AddComponentReferenceCapture stay null until their component has
        /// rendered; bfCts and dlgNewImg render only inside AuthorizeView, so they stay null for
        /// anonymous users.
        /// </summary>
        private BFCts bfCts;
        private BFTimeLine bfTimeLn;
        private BFPlot bfPlot;
        private BFCredits bfCredits;
        private BFFlae bfFlaeDlg;
        private BFTree bfTreeDlg;
        private DlgAddImg dlgNewImg;
        private DlgAlert dlgAlert;
        private DlgMsg dlgMsg;
        private MapFltBar fltBar;
        private ResBox resBox;
        #endregion
        #region layout
        /// <summary>
        /// Sequence numbers are fixed literals per source position, as Blazor's diffing needs; a
        /// new element should get its own unused number instead of renumbering the existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Page title is the literal prefix followed by the layout's CCd value; the og:title
            // meta below repeats the same text.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(2, "baumfinder.");
                b.AddContent(3, _Layout.CCd);
            }));
            builder.CloseComponent();
            builder.OpenComponent<HeadContent>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(6, "meta");
                b.AddAttribute(7, "property", "og:title");
                b.AddAttribute(8, "content", "baumfinder." + _Layout.CCd);
                b.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "container-fluid px-0");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "id", "fs-map");
            builder.AddAttribute(13, "class", "fs-map");

            // content view: image viewer and dialogs
            builder.OpenElement(14, "div");
            // The content view starts hidden through d-none and carries dialog semantics for
            // assistive technology.
            builder.AddAttribute(15, "class", "content-view d-none");
            builder.AddAttribute(16, "aria-modal", "true");
            builder.AddAttribute(17, "role", "dialog");
            // Static markup: the swiper wrapper is empty in the render tree, so Blazor never
            // renders slides into it.
            builder.AddMarkupContent(18, "<div class=\"swiper vw-swiper\" style=\"background-image:url('img/cam-roll-02.svg')\"><div class=\"swiper-wrapper\"></div></div>");
            builder.AddMarkupContent(19, "<div class=\"vw-nav-btn btn-prev\"><div class=\"swiper-button-prev\"></div></div>");
            builder.AddMarkupContent(20, "<div class=\"vw-nav-btn btn-next\"><div class=\"swiper-button-next\"></div></div>");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "container-fluid ctv-box");
            builder.OpenComponent<BFTimeLine>(23);
            // The timeline's contact request goes to OnCalGetContact, which opens the contact list
            // and marks the timeline as the dialog to return to.
            builder.AddAttribute(24, "OnSelectContact", EventCallback.Factory.Create<int>(this, OnCalGetContact));
            builder.AddComponentReferenceCapture(25, r => bfTimeLn = (BFTimeLine)r);
            builder.CloseComponent();
            builder.OpenComponent<BFPlot>(26);
            builder.AddComponentReferenceCapture(27, r => bfPlot = (BFPlot)r);
            builder.CloseComponent();
            builder.CloseElement();
            // BFCts exists only in the Authorized fragment, so bfCts stays null for anonymous
            // users and ShowCts then gives up after awaitDlg times out.
            builder.OpenComponent<AuthorizeView>(28);
            builder.AddAttribute(29, "Authorized", (RenderFragment<AuthenticationState>)(context => b =>
            {
                b.OpenComponent<BFCts>(30);
                b.AddAttribute(31, "OnContactSel", EventCallback.Factory.Create<BFCont>(this, OnContactSelReturn));
                b.AddAttribute(32, "OnCtCalOpen", EventCallback.Factory.Create<BFCont>(this, OnCtOpenCal));
                b.AddComponentReferenceCapture(33, r => bfCts = (BFCts)r);
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<BFCredits>(34);
            builder.AddComponentReferenceCapture(35, r => bfCredits = (BFCredits)r);
            builder.CloseComponent();
            builder.OpenComponent<BFFlae>(36);
            builder.AddAttribute(37, "OnFlChanged", EventCallback.Factory.Create<Gis.FlaeGCl.Feature>(this, OnFlaeChanged));
            builder.AddComponentReferenceCapture(38, r => bfFlaeDlg = (BFFlae)r);
            builder.CloseComponent();
            // selFl and selTFt are cascaded as the same list instances that handlers clear and
            // fill in place, so BFTree sees new contents under an unchanged reference.
            builder.OpenComponent<CascadingValue<IList<Gis.FlaeGCl.Feature>>>(39);
            builder.AddAttribute(40, "Value", selFl);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<CascadingValue<IList<Gis.TreeGCl.Feature>>>(42);
                b.AddAttribute(43, "Value", selTFt);
                b.AddAttribute(44, "ChildContent", (RenderFragment)(b2 =>
                {
                    b2.OpenComponent<BFTree>(45);
                    b2.AddAttribute(46, "OnTreeUpd", EventCallback.Factory.Create<Gis.TreeGCl.Feature>(this, OnSelTreeChanged));
                    b2.AddComponentReferenceCapture(47, r => bfTreeDlg = (BFTree)r);
                    b2.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            // AuthorizeView's ChildContent renders for authorized users, like the Authorized
            // fragment, so the image dialog and dlgNewImg exist only after sign-in.
            builder.OpenComponent<AuthorizeView>(48);
            builder.AddAttribute(49, "ChildContent", (RenderFragment<AuthenticationState>)(context => b =>
            {
                b.OpenComponent<DlgAddImg>(50);
                b.AddAttribute(51, "OnDlgResult", EventCallback.Factory.Create<WebThumb>(this, OnImgDlgReturn));
                b.AddComponentReferenceCapture(52, r => dlgNewImg = (DlgAddImg)r);
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<DlgAlert>(53);
            builder.AddComponentReferenceCapture(54, r => dlgAlert = (DlgAlert)r);
            builder.CloseComponent();
            builder.OpenComponent<DlgMsg>(55);
            // Dialog results go to OnMsgDlgReturn; at present that handler acts only on the
            // thumbnail delete confirmation.
            builder.AddAttribute(56, "OnDlgResult", EventCallback.Factory.Create<int?>(this, OnMsgDlgReturn));
            builder.AddComponentReferenceCapture(57, r => dlgMsg = (DlgMsg)r);
            builder.CloseComponent();

            // map loader
            builder.OpenElement(58, "div");
            // The loader overlay stays visible until InitMap sets mapInit and asks for a
            // re-render.
            builder.AddAttribute(59, "class", "mp-ldr " + (mapInit ? "d-none" : ""));
            builder.AddMarkupContent(60, "<div><svg class=\"spinner-sm\" viewBox=\"0 0 50 50\"><circle class=\"cpth\" cx=\"25\" cy=\"25\" r=\"20\" fill=\"none\" stroke-width=\"5\"></circle></svg><div class=\"fs-2\"><i>wird geladen...</i></div></div>");
            builder.CloseElement();
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "id", "map");
            // flt-act marks the map while OnFilterStateChanged reports an active filter.
            builder.AddAttribute(63, "class", "map " + (FilterActive ? "flt-act" : ""));
            builder.CloseElement();

            // map footer: thumbs, filter bar, tool popup, resource box
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "map-ft");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "id", "map-tmb");
            builder.AddAttribute(68, "class", "container-fluid");
            // The thumbnail strip is hidden while bPre is true, that is until OnInitializedAsync
            // has run in the browser.
            builder.AddAttribute(69, "style", bPre ? "display:none;" : "");
            builder.OpenElement(70, "div");
            // The loading notice and the transparent swiper wrapper both follow IsSwpLoading,
            // which starts true and is cleared after InitSwiper has been requested.
            builder.AddAttribute(71, "class", "tmb-info " + (IsSwpLoading ? "d-flex" : "d-none"));
            builder.AddMarkupContent(72, "<div><i class=\"bi bi-card-image\"></i>Bilder werden geladen</div>");
            builder.CloseElement();
            builder.OpenComponent<AuthorizeView>(73);
            builder.AddAttribute(74, "Authorized", (RenderFragment<AuthenticationState>)(context => b =>
            {
                b.OpenElement(75, "div");
                b.AddAttribute(76, "class", "swpct");
                // The swipe control is shown only when exactly one tree is selected and thumbnails
                // have finished loading, because OnImgDlgReturn attaches new images to the first
                // selected tree.
                b.AddAttribute(77, "style", selTFt.Count != 1 || IsSwpLoading ? "display:none;z-index:0;" : "");
                b.AddMarkupContent(78, "<a href=\"javascript:void(0)\" role=\"button\" class=\"btn\" onclick=\"bfswipe.ToggleSwpBtn()\"></a>");
                b.OpenElement(79, "div");
                b.OpenElement(80, "div");
                // The visible plus button forwards its click to the hidden InputFile by looking up
                // its id from the closest swipe control.
                b.AddMarkupContent(81, "<button class=\"btn\" type=\"button\" onclick=\"event.srcElement.closest('.swpct').querySelector('#ipSwpImg').click()\"><i class=\"bi bi-plus-lg\"></i></button>");
                b.OpenComponent<InputFile>(82);
                b.AddAttribute(83, "id", "ipSwpImg");
                b.AddAttribute(84, "class", "d-none");
                b.AddAttribute(85, "itemtype", "http://schema.org/Photograph");
                b.AddAttribute(86, "accept", ".jpg");
                // A chosen file starts the check chain in OnImgFileInputChanged; the size check
                // itself happens in OnImgPreCheckReturn.
                b.AddAttribute(87, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnImgFileInputChanged));
                b.CloseComponent();
                b.OpenElement(88, "button");
                b.AddAttribute(89, "id", "tmb-del");
                // The delete button starts with the disabled class; the Blazor side never removes
                // it.
                b.AddAttribute(90, "class", "btn disabled");
                b.AddAttribute(91, "type", "button");
                // The click only opens a confirmation; deletion continues in OnMsgDlgReturn.
                b.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnThumbDeleteClick));
                b.AddMarkupContent(93, "<i class=\"bi bi-trash3\"></i>");
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(94, "<a href=\"javascript:void(0)\" class=\"btn\" role=\"button\" onclick=\"bfswipe.ToggleSwpBtn()\"><i class=\"bi bi-arrow-right\"></i></a>");
                b.CloseElement();
                b.CloseElement();
            }));
            builder.CloseComponent();
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "swiper tmb-swiper h-100");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "swiper-wrapper");
            builder.AddAttribute(99, "style", IsSwpLoading ? "opacity:0;" : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The filter bar and the tool popup are left out of the tree entirely while bPre is
            // true.
            if (!bPre)
            {
                builder.OpenComponent<MapFltBar>(100);
                builder.AddAttribute(101, "FilterStateChange", EventCallback.Factory.Create<bool>(this, OnFilterStateChanged));
                builder.AddAttribute(102, "OnResList", EventCallback.Factory.Create(this, OnFilterResults));
                builder.AddComponentReferenceCapture(103, r => fltBar = (MapFltBar)r);
                builder.CloseComponent();
                builder.OpenComponent<AuthorizeView>(104);
                builder.AddAttribute(105, "Authorized", (RenderFragment<AuthenticationState>)(context => b =>
                {
                    // The last clicked map coordinate is cascaded to the tool popup, which shows
                    // only while shwFlPopup is true.
                    b.OpenComponent<CascadingValue<double[]>>(106);
                    b.AddAttribute(107, "Value", _coord);
                    b.AddAttribute(108, "ChildContent", (RenderFragment)(b2 =>
                    {
                        // MapToolPop is in the tree only while shwFlPopup is set, so callers set
                        // the flag, render, and show the popup a few milliseconds later.
                        if (shwFlPopup)
                        {
                            b2.OpenComponent<MapToolPop>(109);
                            b2.AddAttribute(110, "OnCancel", EventCallback.Factory.Create(this, OnMapToolCancelClick));
                            b2.AddAttribute(111, "OnCmd", EventCallback.Factory.Create<int>(this, OnMapToolCmd));
                            b2.AddComponentReferenceCapture(112, r => flPop = (MapToolPop)r);
                            b2.CloseComponent();
                        }
                    }));
                    b.CloseComponent();
                }));
                builder.CloseComponent();
            }
            // Filter results are cascaded to ResBox; its debug buttons come back as
            // OnMapResDebugBtnClick with 1 for the tree dialog and 2 for the parcel dialog.
            builder.OpenComponent<CascadingValue<IList<BFWTree>>>(113);
            builder.AddAttribute(114, "Value", fltRes);
            builder.AddAttribute(115, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<ResBox>(116);
                b.AddAttribute(117, "OnMapResDbgBtnClick", EventCallback.Factory.Create<int>(this, OnMapResDebugBtnClick));
                b.AddComponentReferenceCapture(118, r => resBox = (ResBox)r);
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // CstLayers stays null until the "amp" claim is read after the map is ready.
            builder.OpenComponent<CascadingValue<IList<WMS>>>(119);
            builder.AddAttribute(120, "Value", CstLayers);
            builder.AddAttribute(121, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<LayerSwitcher>(122);
                b.AddAttribute(123, "Hide", bPre);
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<MapCtrls>(124);
            builder.AddComponentReferenceCapture(125, r => MCtrls = (MapCtrls)r);
            builder.CloseComponent();
            // The offline marker is shown only when a layout is cascaded and reports it is not
            // online; with no layout nothing is rendered.
            if (_Layout != null ? !_Layout._isOnl : false)
            {
                builder.AddMarkupContent(126, "<div class=\"map-offl\"><div><div></div><small>offline</small></div></div>");
            }
            // The drop overlay starts hidden and reports clicks to bfmap.OnMapDropClick.
            builder.AddMarkupContent(127, "<div class=\"map-drop d-none\" onclick=\"bfmap.OnMapDropClick(true,true)\"></div>");
            builder.CloseElement();
            builder.CloseElement();

            // MPopup gets both selection lists; its new-parcel request and close events go to
            // OnMapFlReq and OnMapPopupClose.
            builder.OpenComponent<CascadingValue<IList<Gis.TreeGCl.Feature>>>(128);
            builder.AddAttribute(129, "Value", selTFt);
            builder.AddAttribute(130, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<CascadingValue<IList<Gis.FlaeGCl.Feature>>>(131);
                b.AddAttribute(132, "Value", selFl);
                b.AddAttribute(133, "ChildContent", (RenderFragment)(b2 =>
                {
                    b2.OpenComponent<MPopup>(134);
                    b2.AddAttribute(135, "OnNewFlReq", EventCallback.Factory.Create(this, OnMapFlReq));
                    b2.AddAttribute(136, "OnClose", EventCallback.Factory.Create(this, OnMapPopupClose));
                    b2.AddComponentReferenceCapture(137, r => mpop = (MPopup)r);
                    b2.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
        #endregion
        #region pjs elements
        protected bool FilterActive { get; set; } = false;
        /// <summary>
        /// Passed to bfmap.InitMap as uc.
        /// </summary>
        protected readonly bool UseClustering = true;
        /// <summary>
        /// Starts true so the thumbnail strip stays masked until the first UpdateImgThumbs call
        /// finishes.
        /// </summary>
        protected bool IsSwpLoading { get; set; } = true;
        protected MPopup mpop { get; set; }
        /// <summary>
        /// Set only by CanShowPopup on each map click, and may be null; OnMapFlReq and the new
        /// parcel and new tree commands read both entries without a null check.
        /// </summary>
        protected double[] _coord { get; set; }
        protected bool _isOnl { get; set; } = true;
        /// <summary>
        /// Parcel collection from OnMapFlReq while a new parcel insert is pending; while it is
        /// non-null, the tool popup opens in initFl mode and closing cancels the insert instead of
        /// the selection.
        /// </summary>
        protected Gis.FlaeGCl _mdFl { get; set; }
        /// <summary>
        /// Parcel collection set by GetUFlae; MapSelChange searches it for "F-" ids and
        /// OnFlaeChanged appends parcels with new ids.
        /// </summary>
        protected Gis.FlaeGCl fcl { get; set; }
        /// <summary>
        /// Tree collection set by GetTreeGCl; MapSelChange looks trees up in it, and new tree ids
        /// are numbered from its entries.
        /// </summary>
        protected Gis.TreeGCl bcl { get; set; }
        /// <summary>
        /// Both selection lists are cleared and refilled in place rather than replaced, since the
        /// same instances are cascaded into the render tree.
        /// </summary>
        protected IList<Gis.FlaeGCl.Feature> selFl = new List<Gis.FlaeGCl.Feature>();
        protected IList<Gis.TreeGCl.Feature> selTFt = new List<Gis.TreeGCl.Feature>();
        /// <summary>
        /// Controls whether MapToolPop is rendered at all; ToggleFlPopup and MapSelChange set it
        /// before showing the popup, and it is cleared after a delayed hide.
        /// </summary>
        protected bool shwFlPopup { get; set; } = false;
        int flPopSeq;   // counts the tool popup's shows and hides
        protected MapToolPop? flPop { get; set; }
        protected IList<WMS> CstLayers { get; set; } = null;

        /// <summary>
        /// Built-in parcel collection with two EPSG:3857 polygons; GetUFlae appends both features
        /// to the user's parcels, or uses this collection alone when the service returns null.
        /// </summary>
        public Gis.FlaeGCl flcl = new Gis.FlaeGCl
        {
            type = "FeatureCollection",
            features = new List<Gis.FlaeGCl.Feature>
            {
                    new Gis.FlaeGCl.Feature
                    {
                        // Parcel ids start with "F-", which MapSelChange uses to tell parcels from
                        // trees; for new trees OnMapToolCmd takes the id from index 2, here "c".
                        id="F-c", type="Feature",
                        properties=new Gis.FlaeGCl.Properties {fnm="meiflae"},
                        geometry=new Gis.FlaeGCl.Geometry
                        {
                            crs=new Gis.Crs{ properties=new Gis.Properties { name="EPSG:3857" }, type="name"},
                            type="Polygon", coordinates=new double[][][]
                            {
                                new double[][] {
                                new double[] {1642772.375, 6141732.5}, new double[] {1642772.625, 6141748.5}, new double[] {1642773.625, 6141823.5}, new double[] {1642775, 6141914},
                                new double[] {1642802.75, 6141919}, new double[] {1642877.5, 6141934}, new double[] {1642902.625, 6141938.5}, new double[] {1642977.25, 6141953},
                                new double[] {1642980.375, 6141919.5}, new double[] {1642980.5, 6141893}, new double[] {1642984.375, 6141871}, new double[] {1642990.75, 6141849.5},
                                new double[] {1642994, 6141825.5}, new double[] {1642995.875, 6141801.5}, new double[] {1642991.375, 6141757}, new double[] {1642993.25, 6141744.5},
                                new double[] {1642996.125, 6141735}, new double[] {1643005.5, 6141723}, new double[] {1643001.625, 6141690.5}, new double[] {1642986.75,6141567.5},
                                new double[] {1642982.875, 6141564.5}, new double[] {1642965.875, 6141562.5}, new double[] {1642915.625, 6141566.5}, new double[] {1642797, 6141570.5},
                                new double[] {1642770.125, 6141573}, new double[] {1642770.375, 6141586}, new double[] {1642771.5, 6141670.5}, new double[] {1642771.625, 6141673.5},
                                new double[] {1642772.375, 6141732.5} }
                            }
                        }
                    },
                    new Gis.FlaeGCl.Feature
                    {
                        id="F-d", type="Feature",
                        properties=new Gis.FlaeGCl.Properties {fnm="testflae"},
                        geometry=new Gis.FlaeGCl.Geometry
                        {
                            crs=new Gis.Crs{ properties=new Gis.Properties { name="EPSG:3857" }, type="name"},
                            type="Polygon", coordinates=new double[][][]
                            {
                                new double[][] {
                                new double[] {1591039.5, 6141608}, new double[] {1591046.625, 6141600.5}, new double[] {1590995, 6141578}, new double[] {1590968.375, 6141562},
                                new double[] {1590965.125, 6141560}, new double[] {1590920.75, 6141627.5}, new double[] {1590921.375, 6141655}, new double[] {1590925.625, 6141675},
                                new double[] {1590929.375, 6141679.5}, new double[] {1590932.375, 6141683}, new double[] {1590943.25, 6141690}, new double[] {1590958.75, 6141694},
                                new double[] {1590970.875, 6141681}, new double[] {1590977.125, 6141674.5}, new double[] {1591009, 6141640.5}, new double[] {1591039.5, 6141608} }
                            }
                        }
                    }
            }
        };

        /// <summary>
        /// Built-in tree collection whose single feature is added to the user's trees, or used
        /// alone, by GetTreeGCl.
        /// </summary>
        public Gis.TreeGCl trECl = new Gis.TreeGCl
        {
            type = "FeatureCollection",
            features = new List<Gis.TreeGCl.Feature>
            {
                    new Gis.TreeGCl.Feature
                    {
                        // Matches the "T" + parcel suffix + "-" + hex counter scheme of
                        // OnMapToolCmd; with this tree present, the next tree added on parcel
                        // "F-c" gets id "Tc-2".
                        id="Tc-1", type="Feature",
                        properties=new Gis.TreeGCl.Props {mname="MYtree01", csd=8.4f},
                        geometry=new Gis.TreeGCl.Geometry
                        {
                            crs=new Gis.Crs{ properties=new Gis.Properties { name="EPSG:3857" }, type="name"},
                            type="Point", coordinates=new double[] {1642914.625, 6141782.5}
                        }
                    }
            }
        };
        #endregion
        #region cscs elements
        /// <summary>
        /// Dialog that ReturnToDlg reopens; OnCalGetContact sets it to BFTimeLine and OnCtOpenCal
        /// to BFCts, while OnContactSelReturn and ReturnToDlg clear it.
        /// </summary>
        public Type? dlgReturnTo { get; set; } = null;
        #endregion
        #region blz framework
        [Inject]
        private AuthenticationStateProvider _asp { get; set; }
        [Inject]
        private NavigationManager NavMan { get; set; }
        [Inject]
        private IBFDatService _dts { get; set; }
        [Inject]
        private IBFImgService _img { get; set; }
        [Inject]
        private IBFPubWebService _pws { get; set; }
        [Inject]
        private HttpClient Http { get; set; }
        [Inject]
        private IJSRuntime _js { get; set; }
        /// <summary>
        /// Captured map controls; OnMapPopupClose calls SetOpts(1) and each map click calls
        /// SetOpts(2) through UpdMapCtrls, and neither checks for null.
        /// </summary>
        public MapCtrls MCtrls { get; set; } = null;

        /// <summary>
        /// Bound from the "oid" query value; this page only writes it to the console.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "oid")]
        public string OidParam { get; set; }
        /// <summary>
        /// Used without a null check in OnInitializedAsync and OnAfterRenderAsync, so the page
        /// expects the layout to cascade itself.
        /// </summary>
        [CascadingParameter]
        public MainLayout _Layout { get; set; }
        /// <summary>
        /// May be null for a while; MapOnAfterMove waits for it, and the render and language code
        /// check it before use.
        /// </summary>
        [CascadingParameter]
        public ClaimsPrincipal _curUsr { get; set; }
        #endregion
        #region blz overrides & initialization
        /// <summary>
        /// Index 0 marks the language check as done; index 1 holds whether the browser language
        /// starts with "de".
        /// </summary>
        private bool[] LangCheck = new bool[] {false,false};
        /// <summary>
        /// Outside the browser, bPre stays true, so prerendered output leaves out the browser-only
        /// parts. The layout and navigation subscriptions made here are removed in LocationChanged
        /// when the page is left.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (OperatingSystem.IsBrowser())
            {
                bPre = false;
            }
            else
            {
                LangCheck = new bool[] { false, false };
            }
            _Layout.ShowCreditsHandler += OpenCredits;
            _Layout.ShowMainDlgHandler += OpenDlg;
            NavMan.LocationChanged += LocationChanged;
            IndexInit = true;
        }
        /// <summary>
        /// Blazor runs this synchronous hook before OnInitializedAsync.
        /// </summary>
        protected override void OnInitialized()
        {
            Console.WriteLine("bf test app:: OnInitialized");
            base.OnInitialized();
        }

        

        /// <summary>
        /// On the first render the map is started with a three-value view that depends on the
        /// layout's CCd ("ch", "de" or any other). Layer loading waits for a later render, after
        /// mapInit is true and a user principal is present.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                Console.WriteLine("first render");
                float[] vcfg = new float[3] {1649454.2f, 6154651.5f, 12};
                if (_Layout.CCd == "ch") // override starting position
                {
                    vcfg = new float[3] { 985940.8f, 5966260, 11};
                }
                else if (_Layout.CCd == "de")
                {
                    vcfg = new float[3] { 1302887.8f, 6096829, 10};
                }
                // Not awaited, so the render cycle isn't blocked; InitMap asks for its own
                // re-render through InvokeAsync when the map is ready.
                Task.Run(async () =>
                {
                    return InitMap(vcfg);
                });
            }
            // InitMap's StateHasChanged triggers the render in which this block first finds
            // mapInit true; layerInit keeps it from running again.
            if(!layerInit && mapInit && _curUsr != null)
            {
                layerInit = true;
                // select owned layers
                var cst = _curUsr.Claims.FirstOrDefault(p => p.Type == "amp");
                if (cst != null && cst.Value != null)
                {
                    CstLayers = (cst.Value.Length > 0)
                        ? JsonSerializer.Deserialize<List<WMS>>(cst.Value)
                        : null;
                }
                // Parcels and trees load in parallel background tasks, each adding its collection
                // to the map when the data arrives.
                if (_curUsr.Identity.IsAuthenticated)
                { // load cadastr overlays as defined in flcl & trEcl
                    Task.Run(async () =>
                    {
                        return GetUFlae();
                    });
                    Task.Run(async () =>
                    {
                        return GetTreeGCl();
                    });
                }
            }
            // Started again on every render until RunLangCheck sets LangCheck[0], which happens
            // only once the bfapp module is ready and the user is authenticated.
            if(!LangCheck[0] && _curUsr != null)
            {
                Task.Run(async () =>
                {
                    return RunLangCheck();
                });
            }
        }
        protected override void OnAfterRender(bool firstRender)
        {
        }

        /// <summary>
        /// Example: a language of "de-AT" gives LangCheck[1] = true, "en-US" gives false, and a
        /// null result from the script gives false.
        /// </summary>
        protected async Task RunLangCheck()
        {
            if (await MainLayout.JSModules.awaitModule(_js, "bfapp") && !LangCheck[0] && _curUsr != null && _curUsr.Identity.IsAuthenticated)
            {
                LangCheck[0] = true;
                var lang = await _js.InvokeAsync<string>("bfapp.Main.getLang");
                LangCheck[1] = (lang != null) ? lang.StartsWith("de", StringComparison.CurrentCultureIgnoreCase) : false;
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            Console.WriteLine("INDEX >> ON PARAMS SET " + OidParam);
        }

        /// <summary>
        /// The DotNetObjectReference gives bfmap a handle to call this page's JSInvokable methods.
        /// StateHasChanged goes through InvokeAsync because this method runs on a Task.Run thread.
        /// </summary>
        protected async Task InitMap(float[] vwc)
        {
            await MainLayout.JSModules.awaitModule(_js, "bfmap");
            await _js.InvokeVoidAsync("bfmap.InitMap", DotNetObjectReference.Create(this), new { vcfg=vwc, uc=UseClustering });
            mapInit = true;
            await InvokeAsync(StateHasChanged);
        }

        #endregion
        #region dialogs
        /// <summary>
        /// The layout raises this event; a LocationChangedEventArgs whose Location is "wlc" opens
        /// the credits in wlc mode, and any other argument opens the default credits.
        /// </summary>
        protected void OpenCredits(object? s, EventArgs e)
        {
            Console.WriteLine("OnShowCredits Handling");
            Console.WriteLine(e.GetType().Name);
            if (e.GetType() == typeof(Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs) &&
                ((Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs)e).Location == "wlc")
                bfCredits?.Show(BFCredits.CredMd.wlc);
            else
                ShowCredits();
        }
        /// <summary>
        /// No null check: BFCredits renders unconditionally, so the reference exists after the
        /// first render.
        /// </summary>
        protected void ShowCredits()
        {
            bfCredits.Show();
        }

        protected void LocationChanged(object? o, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            Console.WriteLine("loc CH Index " + e.Location + " " + o.GetType().ToString());
            // A non-empty path relative to the base URI means the page is being left. The layout
            // and navigation handlers are removed then, and staying on the root keeps them, also
            // with a query or fragment.
            if (new Uri(NavMan.BaseUri).MakeRelativeUri(new Uri(new Uri(e.Location).GetLeftPart(UriPartial.Path))).ToString().Length > 0)
            {
                // For example, a location that differs from the base only by query or fragment
                // gives an empty relative path and keeps the handlers, while one ending in another
                // page segment gives that segment and removes them.
                NavMan.LocationChanged -= LocationChanged;
                _Layout.ShowCreditsHandler -= OpenCredits;
                _Layout.ShowMainDlgHandler -= OpenDlg;
            }
        }

        /// <summary>
        /// Waits up to about two seconds for the contact dialog reference, then shows it with no
        /// preselection and forwards rtd as the return flag; if the reference never appears,
        /// nothing is shown.
        /// </summary>
        protected async Task ShowCts(BFCts.CtDlgMd md, bool rtd = false)
        {
            if(bfCts == null)
            {
                await awaitDlg("bfcts");
            }
            if (bfCts != null)
            {
                if (md == BFCts.CtDlgMd.ct)
                {
                    bfCts.Show(md, null, null, rtd);
                }
                else
                {
                    bfCts.Show(md, null, null, rtd);
                }
            }
        }

        /// <summary>
        /// The plot and the timeline share the ctv-box container, so an open timeline is hidden
        /// before the plot is shown.
        /// </summary>
        protected async Task OnShowBFPlot()
        {
            if (bfPlot == null)
            {
                await awaitDlg("bfplot");
            }
            if (bfTimeLn != null && bfTimeLn.IsVisible)
            {
                bfTimeLn.Hide(false);
            }
            bfPlot.Show();
        }

        /// <summary>
        /// Counterpart of OnShowBFPlot: an open plot is hidden first, and bfc, which may be null,
        /// is passed to the timeline.
        /// </summary>
        protected async Task ShowTimeLn(BFCont bfc = null)
        {
            if (bfTimeLn == null)
            {
                await awaitDlg("bftimeln");
            }
            if (bfPlot != null && bfPlot.IsVisible)
            {
                bfPlot.Hide();
            }
            if (bfTimeLn != null)
            {
                bfTimeLn.Show(bfc);
            }
        }

        /// <summary>
        /// Polls the named reference every 50 ms. il is checked after each increase, so the loop
        /// gives up once il reaches 2050, after 41 delays. An unknown name returns false at once;
        /// otherwise the result tells whether the reference appeared.
        /// </summary>
        protected async Task<bool> awaitDlg(string sdl)
        {
            int il = 0;
            int islp = 50;
            int maxt = 2000;
            object? dlg = null;
            switch (sdl)
            {
                case "bftimeln":
                    dlg = bfTimeLn;
                    break;
                case "bfcts":
                    dlg = bfCts;
                    break;
                case "bfplot":
                    dlg = bfPlot;
                    break;
                default:
                    return false;
            }
            while(dlg == null)
            {
                await Task.Delay(islp);
                il += islp;
                // The field is read again on every pass, because the local dlg copy would never
                // change on its own.
                dlg = sdl == "bftimeln" ? bfTimeLn : sdl == "bfcts" ? bfCts : (object?)bfPlot;
                if (il > maxt)
                {
                    break;
                }
            }
            if(dlg != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Type 1 opens the contact list limited to Private and Customer contacts and marks the
        /// timeline for reopening; any other type is only logged, although the return target is
        /// still set.
        /// </summary>
        protected void OnCalGetContact(int tp)
        {
            dlgReturnTo = typeof(BFTimeLine);
            if (tp == 1)
            {
                this.bfCts.Show(BFCts.CtDlgMd.ct, BFCts.ResMd.cts,
                    new BFCType[2] {BFCType.Private, BFCType.Customer}, false);
                Console.WriteLine("TimeLine Dialog Kunden Contact request");
            }
            else
            {
                Console.WriteLine("TimeLine Dialog MA Contact request");
            }
        }

        /// <summary>
        /// The layout reuses LocationChangedEventArgs with Location as a dialog key; unknown keys
        /// are ignored, and the show calls run without being awaited.
        /// </summary>
        protected void OpenDlg(object? s, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            if(e.Location == "bfcts")
            {
                ShowCts(BFCts.CtDlgMd.ct);
            }
            else if(e.Location == "bfobj")
            {
                ShowCts(BFCts.CtDlgMd.obj);
            }
            else if(e.Location == "bfplot")
            {
                OnShowBFPlot();
            }
            else if(e.Location == "bftimeln")
            {
                ShowTimeLn();
            }
            else if(e.Location == "bffl")
            {
                TstFlaeDlgShow();
            }
        }

        /// <summary>
        /// Restore last visible dialog if reopeing is requested
        /// i.e. after contact has been selected in ct list for bftimeln
        /// </summary>
        public async Task ReturnToDlg()
        {
            // The return target is cleared right after the show call starts, because the show
            // calls are not awaited here.
            if (dlgReturnTo != null)
            {
                if(dlgReturnTo == typeof(BFCts))
                {
                    ShowCts(BFCts.CtDlgMd.ct, true);
                }
                else if (dlgReturnTo == typeof(BFTimeLine))
                {
                    ShowTimeLn();
                }
                
                // reset return request
                dlgReturnTo = null;
            }
        }

        /// <summary>
        /// Clearing dlgReturnTo keeps a later map drop click from reopening a dialog; the timeline
        /// item gets the chosen contact's id, or null when no contact is passed.
        /// </summary>
        protected async Task OnContactSelReturn(BFCont bfc)
        {
            Console.WriteLine("OnContactsSelReturn");
            dlgReturnTo = null;
            if(bfTimeLn != null)
            {
                bfTimeLn.UpdateItemCt(bfc?.Id);
            }
        }

        /// <summary>
        /// Marks the contact list as the return target, so a drop click that closes the timeline
        /// reopens BFCts with its return flag set.
        /// </summary>
        protected async Task OnCtOpenCal(BFCont ct)
        {
            dlgReturnTo = typeof(BFCts);
            ShowTimeLn(ct);
        }

        #endregion
        #region js invoked functions
        /// <summary>
        /// Handles a drop overlay click in this order: cancel a pending new tree, hide the
        /// timeline, close the image dialog, then reopen the return target. A pending new tree is
        /// cancelled only when the tree dialog is in tnw mode and reports CancelAction.
        /// </summary>
        [JSInvokable]
        public void OnMapDropClicked()
        {
            Console.WriteLine("index - map drop clicked");
            if(bfTreeDlg != null)
            {
                if (bfTreeDlg.CurMD == BFTree.TDM.tnw || bfTreeDlg.CurMD == BFTree.TDM.ebd)
                {
                    if (bfTreeDlg.CancelAction && bfTreeDlg.CurMD == BFTree.TDM.tnw)
                    {
                        Task.Run(() =>
                        {
                            return CancelTNew();
                        });
                    }
                }
            }
            // The timeline is hidden only when it isn't itself the return target; in that case
            // ReturnToDlg shows it again.
            if (bfTimeLn != null && dlgReturnTo != typeof(BFTimeLine) && bfTimeLn.IsVisible)
            {
                bfTimeLn.Hide(true);
            }
            if (dlgNewImg?.bShow ?? false)
            {
                dlgNewImg.CloseMD();
            }
            ReturnToDlg();
        }
        /// <summary>
        /// sid selects thumbnails for one tree and cbx for a map extent. fb sends an empty id to
        /// InitSwiper instead of sid. bti holds whether an earlier call had already started.
        /// </summary>
        protected async Task UpdateImgThumbs(string? sid = null, double[] cbx = null, bool fb = false)
        {
            Console.WriteLine("start loading thumbs " + ((cbx != null) ? "mbx" : "noBox"));
            bool bti = bThumbsInit;
            bThumbsInit = true;

            var tmb = await _img.GetWebThumbsAsync(sid, cbx);

            // Only the first call marks the index page as loaded on the layout.
            if (!bti)
            {
                // wait for first chance to init swiper until meta data was received and library was build
                _Layout.IdxPgLoaded = true;
            }

            // On a failed load both flags are reset, so the next map move in MapOnAfterMove can
            // try again.
            if (tmb == null)
            {
                Console.WriteLine("Error loading thumbs");
                bThumbsInit = false;
                bThumbsLoad = false;
                return;
            }
            // A module that fails to load is only logged; the InitSwiper call below is still made.
            if(!await MainLayout.JSModules.awaitModule(_js, "bfswipe"))
            {
                Console.WriteLine("IDX:: Problem loading bfswipe.js module");
            }

            // Not awaited, so IsSwpLoading is cleared and the page re-renders before the swiper
            // has finished building.
            _js.InvokeVoidAsync("bfswipe.InitSwiper", tmb,
                DotNetObjectReference.Create(this), fb ? "" : sid);
            IsSwpLoading = false;
            Console.WriteLine("thumbs loaded");
            StateHasChanged();
        }

        /// <summary>
        /// While an upload runs, slide ids starting with 'N', such as the "N01" placeholder set in
        /// OnImgDlgReturn, are skipped. Other images are fetched with the user's authentication
        /// state and returned to the swiper with their slide index.
        /// </summary>
        [JSInvokable]
        public async Task GetImage(string sid, int slIdx)
        {
            if (bImgUpl && sid.StartsWith('N')) { return; }
            var img = await _img.GetFullImage(_curUsr.Identity.IsAuthenticated, sid);
            await _js.InvokeVoidAsync("bfswipe.OnLazyReturnLoaded", slIdx, img);
        }

        protected async Task OnThumbDeleteClick()
        {
            dlgMsg.ShowDlg("Fotos löschen?", "Die ausgewählten Bilder werden unwiderruflich entfernt!",
                DlgMsg.DlgBtn.dlgYesNo, DlgMsg.DlgImg.dlgWarn);
        }

        /// <summary>
        /// A null result becomes -1 and is ignored; Yes asks bfswipe to delete the marked
        /// thumbnails, and any other button is only logged.
        /// </summary>
        protected async Task OnMsgDlgReturn(int? dlgRs)
        {
            int dlr = dlgRs ?? -1;
            if (dlr == -1) { return; }

            if (dlr == (int)DlgMsg.DlgRs.dlgYes)
            {
                Console.WriteLine("Soda löschen jetzt");
                _js.InvokeVoidAsync("bfswipe.OnThumbDelete");
            }
            else
            {
                Console.WriteLine("dlgReturn " + dlgRs);
            }
        }

        /// <summary>
        /// Receives the ids of thumbnails to delete; false and null results are told apart only in
        /// the log, and nothing is reported back to the script.
        /// </summary>
        [JSInvokable]
        public async Task OnSwpThumbsDelete(List<string> idxl)
        {
            Console.WriteLine("delete thumbs");
            bool? res = await _img.DeleteImage(idxl);
            
            if(res != null)
            {
                if (res != true)
                {
                    Console.WriteLine("Error deleting images");
                }
            }
            else
            {
                Console.WriteLine("Error deleting images - will remain in cache and can be restored to attempt removal again.");
            }
        }

        protected async Task Alert(DlgAlert.MsgType msgt, int to = 4200)
        {
            dlgAlert?.Show(msgt, to);
        }

        // info from js side about img file change
        protected async Task OnImgFileInputChanged(InputFileChangeEventArgs args)
        {
            Console.WriteLine(args.FileCount);
            Console.WriteLine(args.File.Size);
            Console.WriteLine(args.File.Name);
            // Not awaited. The size and ratio check runs in OnImgPreCheckReturn, which receives
            // width, height, capture time and file size.
            _js.InvokeVoidAsync("bfswipe.ImgPreCheck");
        }

        protected async Task OnFilterStateChanged(bool bst)
        {
            FilterActive = bst;
            StateHasChanged();
        }

        /// <summary>
        /// Currently only logs the request for filter results.
        /// </summary>
        protected async Task OnFilterResults()
        {
            Console.WriteLine("show filter results");
        }

        /// <summary>
        /// A negative width or height means the image could not be read and shows a short alert.
        /// imt is 1 for landscape and 2 for portrait within the pixel bounds; squares and
        /// out-of-bounds images keep 0.
        /// </summary>
        [JSInvokable]
        public async Task OnImgPreCheckReturn(int cx, int cy, DateTime? mDt, int? fsz = null)
        {
            if(cx < 0 || cy < 0)
            {
                dlgAlert.Show(DlgAlert.MsgType.ImgMsg001, 2400, false);
                return;
            }
            int imt = 0;
            if (cx > cy)
            {
                // Example: 4000 x 3000 lies in the first box (at most 4864 x 3648), and 6000 x
                // 4000 lies in the second (at most 8256 x 5504), so both give imt 1; 1920 x 1080
                // is below the 2200 x 1650 minimum and keeps 0.
                if (cx >= 2200 && cy >= 1650 && (((cx <= 4864) && (cy <= 3648)) || ((cx <= 8256) && (cy <= 5504))))
                {
                    imt = 1;
                }
            }
            else if (cx <cy)
            {
                if ((cx >= 1650) && (cy >= 2200) && (((cx <= 3648) && (cy <= 4864)) || ((cx <= 5504) && (cy <= 8256))))
                {
                    imt = 2;
                }
            }

            // Dividing by a decimal gcd gives exact quotients. Example: 4000 x 3000 has gcd 1000
            // and gives 4:3, 6000 x 4000 gives 3:2, and 4000 x 2250 gives 16:9, which is rejected.
            decimal ratioGcd = gcd(cx, cy);
            bool iratiov = false;
            if((((cx/ratioGcd) == 4) && ((cy/ratioGcd) == 3)) ||
                (((cx / ratioGcd) == 3) && ((cy / ratioGcd) == 4)) ||
                (((cx / ratioGcd) == 3) && ((cy / ratioGcd) == 2)) ||
                (((cx / ratioGcd) == 2) && ((cy / ratioGcd) == 3)))
            {
                iratiov = true;
            }
            else
            {
                Console.WriteLine("bad image ratio:: " + (cx / ratioGcd).ToString() + " : " + (cy / ratioGcd).ToString());
            }

            if (imt > 0 & iratiov)
            {
                // The image dialog gets the pixel size and the reduced ratio, for example [4000,
                // 3000] and [4, 3].
                await dlgNewImg.Show(new int[] { cx, cy }, new int[] { cx / (int)ratioGcd, cy / (int)ratioGcd }, mDt, fsz);
            }
            else
            {
                dlgMsg.ShowDlg("Format Fehler", "Bitte entnehmen Sie der Hilfe, welche Bildformate unterstützt werden!",
                    DlgMsg.DlgBtn.dlgOk, DlgMsg.DlgImg.dlgInfo);
            }
        }


        /// <summary>
        /// A null result means the dialog was cancelled. The new image takes the placeholder id
        /// "N01" and the first selected tree's id, so a tree must be selected. Once the server
        /// returns an id, the slide is added and the full upload continues in the background.
        /// </summary>
        protected async Task OnImgDlgReturn(WebThumb nwt)
        {
            if(nwt != null)
            {
                nwt.id = "N01";
                nwt.tid = selTFt.First().id;
                bImgUpl = true;
                StateHasChanged();
                string? nid = await _img.CreateNewImg(nwt);
                if(nid != null)
                {
                    nwt.id = nid;
                    await _js.InvokeVoidAsync("bfswipe.AddSlide", nwt);
                    Task.Run(async () =>
                    {
                        return _img.UpldImg(this, nwt);
                    });                    
                }
            }
        }

        /// <summary>
        /// Clearing bImgUpl lets GetImage serve ids starting with 'N' again.
        /// </summary>
        public async Task ImgUploadDone(WebThumb nwt, string? nid = null)
        {
            Console.WriteLine("Upload of high res img ok");
            bImgUpl = false;
        }

        /// <summary>
        /// Euclid's method by recursion: gcd(4000, 3000) goes to gcd(3000, 1000), then gcd(1000,
        /// 0), and returns 1000.
        /// </summary>
        private static int gcd(int a, int b)
        {
            if(b != 0)
            {
                return gcd(b, a % b);
            }
            return a;
        }

        /// <summary>
        /// Debug buttons from the result box: 2 opens the parcel dialog, 1 the tree dialog, and any
        /// other value is ignored.
        /// </summary>
        protected async Task OnMapResDebugBtnClick(int ib)
        {
            if(ib == 2)
            {
                TstFlaeDlgShow();
            }
            else if(ib == 1)
            {
                TstTreeDlgShow();
            }
        }

        /// <summary>
        /// The tree dialog is hidden and awaited first, so the two map dialogs are never open
        /// together through this path.
        /// </summary>
        protected async Task TstFlaeDlgShow()
        {
            if(bfFlaeDlg != null)
            {
                if(bfTreeDlg != null && bfTreeDlg.IsVisible)
                {
                    await bfTreeDlg.Hide();
                    Console.WriteLine("tr dlg hidden");
                }
                bfFlaeDlg.Show();
            }
        }

        protected async Task TstTreeDlgShow()
        {
            if(bfTreeDlg != null)
            {
                if (bfFlaeDlg.IsVisible)
                {
                    await bfFlaeDlg.Hide();
                }
                bfTreeDlg.Show(BFTree.TDM.vbd);
            }
        }

        /// <summary>
        /// Looks up the parcel at the last clicked coordinate. If it has features, the map starts
        /// inserting the first one and the popup gets the collection. The tool popup then opens in
        /// initFl mode because _mdFl is set.
        /// </summary>
        protected async Task OnMapFlReq()
        {
            Console.WriteLine("Map Flae Req in Index pg:: " + ((_coord != null) ? _coord[0].ToString() + ", " + _coord[1].ToString() : ""));
            var bevFl = await _dts.GetBEVFlaeByPt(new float[] { Convert.ToSingle(_coord[0]), Convert.ToSingle(_coord[1]) });
            if(bevFl != null)
            {
                if(bevFl.features.Count > 0)
                {
                    _mdFl = bevFl;
                    await _js.InvokeVoidAsync("bfmap.InsertFeatStart", bevFl.features[0]);
                    mpop.SetModFl(_mdFl);
                    ToggleFlPopup();
                }
            }   
        }

        /// <summary>
        /// Only features whose id isn't in fcl yet are added to the collection and the map layer; a
        /// changed feature with a known id leaves fcl unchanged.
        /// </summary>
        protected async Task OnFlaeChanged(Gis.FlaeGCl.Feature ft)
        {
            if (!fcl.features.Any(p => p.id == ft.id))
            {
                fcl.features.Add(ft);
                _js.InvokeVoidAsync("bfmap.AddVFeat", ft);
                mpop.SetModFl(null);
            }
        }

        /// <summary>
        /// Both sample parcels are appended to the user's collection; if the service returns null,
        /// the samples are used alone, and either way the result goes to the map as a JSON layer.
        /// </summary>
        protected async Task GetUFlae()
        {
            Gis.FlaeGCl? usfl = await _dts.GetFlae();
            Gis.FlaeGCl pcfl = null;
            if(usfl != null)
            {
                pcfl = usfl;
                pcfl.features.Add(flcl.features[0]);
                pcfl.features.Add(flcl.features[1]);
            }
            else
            {
                pcfl = flcl;    // static only until user authorization will be ready
            }
            fcl = pcfl;
            _js.InvokeVoidAsync("bfmap.AddJsonLayer", fcl);
        }

        /// <summary>
        /// Trees go to map layer 1, apart from the parcel layer; a null collection or null feature
        /// list falls back to the samples alone.
        /// </summary>
        protected async Task GetTreeGCl()
        {
            Gis.TreeGCl? utrc = await _dts.GetTreeGCl();
            
            if(utrc != null && utrc.features != null)
            {
                utrc.features.Add(trECl.features[0]);
                _js.InvokeVoidAsync("bfmap.AddJsonLayer", utrc, 1);
                bcl = utrc;
            }
            else
            {
                bcl = trECl;
                _js.InvokeVoidAsync("bfmap.AddJsonLayer", bcl, 1);
            }
            
        }
        /// <summary>
        /// With a pending parcel insert, the insert is cancelled and _mdFl cleared; otherwise any
        /// parcel or tree selection is cancelled in the map and both lists are emptied. An open
        /// tool popup is hidden in both cases.
        /// </summary>
        protected async Task OnMapPopupClose()
        {
            MCtrls.SetOpts(1);
            _js.InvokeVoidAsync("bfmap.CloseMapPopup");
            if (_mdFl != null)
            {
                if (shwFlPopup)
                {
                    ToggleFlPopup();
                }
                await _js.InvokeVoidAsync("bfmap.InsertFeatCancel");
                _mdFl = null;
                mpop.SetModFl(_mdFl);
            }
            else if(selFl.Count > 0 || selTFt.Count > 0)
            {
                await _js.InvokeVoidAsync("bfmap.CancelSel");
                if (shwFlPopup)
                {
                    ToggleFlPopup();
                }
                selFl.Clear();
                selTFt.Clear();
            }
        }

        /// <summary>
        /// Runs only for popup after map select from or in the process of new Flae
        /// For latter, the already defined geometry will be discarded
        /// </summary>
        protected async Task OnMapToolCancelClick()
        {
            // The full close runs only while a parcel insert is pending; otherwise only the tool
            // popup is hidden and the selection stays.
            if (_mdFl != null)
            {
                OnMapPopupClose();
            }
            flPop?.Hide();
        }

        /// <summary>
        /// ToolMsg Handler invokes internal popup closes as well as flae/tree dialogs
        /// to allow to continue process
        /// </summary>
        protected async Task OnMapToolCmd(int icm)
        {
            if(icm == 1)    // new flae
            {
                // Needs the parcel from OnMapFlReq in _mdFl and the coordinate in _coord. The
                // parcel is read first, because OnMapToolCancelClick clears _mdFl.
                var nft = _mdFl.features[0];
                OnMapToolCancelClick();
                // The parcel dialog opens in new mode with the saved feature and the clicked
                // coordinate converted to floats.
                bfFlaeDlg?.ShowNew(nft, new float[] { Convert.ToSingle(_coord[0]), Convert.ToSingle(_coord[1]) });

                // The flag is cleared directly, so the popup leaves the tree on the next render
                // without ToggleFlPopup's 980 ms delay.
                shwFlPopup = false;
            }
            else if (icm == 6)  // center map on selected item
            {
                if(_coord != null)
                {
                    _js.InvokeVoidAsync("bfmap.CenterOnPt", _coord);
                }
            }
            else if(icm == 11)      // add new tree
            {
                // No insert is pending here, so OnMapToolCancelClick only hides the popup and the
                // parcel selection in selFl stays readable.
                OnMapToolCancelClick();
                Gis.FlaeGCl.Feature fl = selFl.First();
                string cfi = fl.id.Substring(2);
                var trt = bcl.features.Where(p => p.id.StartsWith("T" + cfi));
                // The counter after '-' is parsed as hex. Example: trees "Tc-9" and "Tc-a" give a
                // maximum of 10, so the new id is "Tc-b"; with no trees for the parcel the new id
                // is "Tc-1".
                int lnr = (trt.Count() > 0) ? trt.Max(p => Convert.ToInt32(p.id.Split('-')[1], 16)) : 0;
                Gis.TreeGCl.Feature tft = new Gis.TreeGCl.Feature {
                    id="T" + cfi + "-" + Convert.ToString(lnr + 1, 16), 
                    type="Feature", 
                    properties=new Gis.TreeGCl.Props(), 
                    geometry=new Gis.TreeGCl.Geometry { 
                        crs = new Gis.Crs { properties=new Gis.Properties { name="EPSG:3857"}, type = "name"},
                        type = "Point",
                        coordinates = new double[]{_coord[0], _coord[1]}
                    }
                };
                // The new point goes into tree layer 1 and is then selected in the map and in
                // selTFt, before the tree dialog opens in tnw mode.
                await _js.InvokeVoidAsync("bfmap.AddVFeat", tft, 1);
                _js.InvokeVoidAsync("bfmap.SelFeat", tft);
                selTFt.Add(tft);
                if (bfFlaeDlg != null? bfFlaeDlg.IsVisible:false)
                {
                    bfFlaeDlg?.Hide();
                }
                // In tnw mode a drop click can undo the tree through CancelTNew, which removes it
                // from the map layer again.
                bfTreeDlg?.Show(BFTree.TDM.tnw);
                shwFlPopup = false;
            }
            else if(icm == 12)  // edit selected flae
            {
                OnMapToolCancelClick();
                // The current visibility of the tree dialog is read first, so it is closed before
                // the parcel dialog opens for the first selected parcel.
                var trDlgVis = bfTreeDlg?.IsVisible;
                if(trDlgVis.Value)
                {
                    bfTreeDlg?.Hide();
                }
                bfFlaeDlg?.Show(selFl.First());
            }
        }


        /// <summary>
        /// The tree is read before OnMapPopupClose empties selTFt, and is then removed from map
        /// layer 1.
        /// </summary>
        protected async Task CancelTNew()
        {
            Gis.TreeGCl.Feature tft = selTFt.First();
            await OnMapPopupClose();
            _js.InvokeVoidAsync("bfmap.SpliceVFt", tft, 1);
        }

        /// <summary>
        /// The updated tree replaces any entry with the same id in bcl. If its id differs from the
        /// selected tree's, the pending new tree is cancelled and the updated tree is added to the
        /// map and selected instead.
        /// </summary>
        protected async Task OnSelTreeChanged(Gis.TreeGCl.Feature ft)
        {
            bcl.features.Remove(bcl.features.FirstOrDefault(p => p.id == ft.id));
            bcl.features.Add(ft);
            if (selTFt.First().id != ft.id)
            {
                // addition to active tree selection
                await CancelTNew();
                selTFt.Clear();
                selTFt.Add(ft);
                await _js.InvokeVoidAsync("bfmap.AddVFeat", ft,1);
                _js.InvokeVoidAsync("bfmap.SelFeat", ft);
            }
        }
        #endregion
        #region js invoked functions api

        /// <summary>
        /// Keys map to dialogs; "bfcontacts" and "bfcts" both open the contact list, and unknown
        /// keys are ignored.
        /// </summary>
        [JSInvokable]
        public void ReopenDialog(string snm)
        {
            Console.WriteLine("idx:: reopen dialog:: " + snm);
            if (snm=="bffl")
            {
                TstFlaeDlgShow();
            }
            else if(snm=="bftr")
            {
                TstTreeDlgShow();
            }
            else if(snm=="bftimeln")
            {
                ShowTimeLn();
            }
            else if(snm=="bfplot")
            {
                OnShowBFPlot();
            }
            else if(snm =="bfcontacts")
            {
                ShowCts(BFCts.CtDlgMd.ct);
            }
            else if(snm=="bfcts")
            {
                ShowCts(BFCts.CtDlgMd.ct);
            }
            else if(snm =="bfobj")
            {
                ShowCts(BFCts.CtDlgMd.obj);
            }
            else if(snm =="bfcredits")
            {
                ShowCredits();
            }
        }

        [JSInvokable]
        public void CancelFullImageLoad()
        {
            if (ctsImg != null)
            {
                ctsImg.Cancel();
                ctsImg.Dispose();
                ctsImg = null;
                Console.WriteLine("Cancel Image Load");
            }
        }

        /// <summary>
        /// callback from js side to show or hide tablet tool popup on map;
        /// other than resource box, flae popup will not take up space 
        /// on menu without need - if initiated by js side
        /// </summary>
        [JSInvokable]
        public void ToggleFlPopup()
        {
            if (!shwFlPopup)
            {
                shwFlPopup = true;  // show popup region
                StateHasChanged();
                Task.Run(async () =>
                { //allow state update before shwing popup
                    await Task.Delay(5);
                    flPop?.Show(_mdFl != null ? MapToolPop.CMds.initFl : MapToolPop.CMds.selTr);
                });
            }
            else
            {
                // Hide runs while the component still exists. The component is removed from the
                // render tree 980 ms later, unless it was shown again meanwhile.
                flPop?.Hide();
                int hsq = ++flPopSeq;
                Task.Run(async () =>
                { // hide in sequence
                    await Task.Delay(980);
                    // Example: a hide sets flPopSeq to 4; if MapSelChange raises it to 5 within
                    // the 980 ms, this task sees 4 ≠ 5 and leaves the popup rendered.
                    if (hsq != flPopSeq) return;
                    shwFlPopup = false;
                    StateHasChanged();
                });
            }
        }

        /// <summary>
        /// MapClick Handler >> check if shwflpop needs to be issued
        /// coords available for all map popup operations
        /// </summary>
        [JSInvokable]
        public bool CanShowPopup(double[] cr = null)
        {
            // The coordinate is stored even when null, and the map controls are refreshed. The
            // result allows the popup only for an authenticated principal, so a missing principal
            // or identity gives false.
            _coord = cr;
            UpdMapCtrls();
            return _curUsr != null && _curUsr.Identity != null && _curUsr.Identity.IsAuthenticated;
        }

        /// <summary>
        /// This has to be called on actual change of options state.. 
        /// For the special cases internal > OnMapToolCancel and tool popup selected actions
        /// </summary>
        protected async Task UpdMapCtrls()
        {
            // Option set 2 is applied on every map click through CanShowPopup.
            MCtrls.SetOpts(2);
        }

        /// <summary>
        /// Map callback for feature selection changes
        /// </summary>
        /// <param name="sid"></param>
        [JSInvokable]
        public async Task MapSelChange(string sid, bool usel=false, bool ba=false)
        {
            // sid starting with "F-" selects a parcel, and any other value is looked up as a tree.
            // ba keeps the earlier selection of the same kind, and usel hides both popups when
            // nothing is selected. itp ends as -1 for nothing, 1 for a parcel, 2 for a found tree.
            Console.WriteLine("MapSel change:: " + ((sid != null)?sid:"(nothing)"));
            int itp = -1;
            Gis.TreeGCl.Feature? prevTr = (selTFt.Count > 0)? selTFt.First(): null;
            if (sid != null)
            { // tree or flae selected - like tab
                if (sid.StartsWith("F-"))
                {
                    selTFt.Clear();
                    if (!ba)
                    {
                        selFl.Clear();
                    }
                    selFl.Add(fcl.features.FirstOrDefault(p=>p.id == sid));
                    itp = 1;
                }
                else
                {   // tree
                    var trFt = bcl.features.FirstOrDefault(p =>p.id == sid);
                    if(trFt != null)
                    {
                        if (!ba)
                        {
                            selTFt.Clear();
                        }
                        selFl.Clear();
                        selTFt.Add(trFt);
                        itp = 2;
                        IsSwpLoading = true;
                        StateHasChanged();
                        Task.Run(async () =>
                        {
                            return UpdateImgThumbs(sid);
                        });
                    }
                }
                if (!shwFlPopup)
                {
                    shwFlPopup = true;
                    StateHasChanged();
                }
                // Raising the counter cancels any delayed hide from ToggleFlPopup that is still
                // waiting, so the popup just shown stays rendered.
                flPopSeq++;
                Task.Run(async () =>
                { //allow state update before shwing popup
                    await Task.Delay(5);
                    flPop?.Show(itp == 1? MapToolPop.CMds.selFl: MapToolPop.CMds.selTr);
                });
            }
            else
            {
                selFl.Clear();
                selTFt.Clear();
                if(usel)
                {
                    shwFlPopup = false;
                    mpop?.Hide();
                }
                if (shwFlPopup)
                {
                    ToggleFlPopup();
                }
            }
            // When the new selection isn't a tree but a tree was selected before, thumbnails
            // reload with no tree id, and fb makes InitSwiper receive an empty id.
            if(itp < 2)
            {
                if (prevTr != null)
                {
                    IsSwpLoading = true;
                    StateHasChanged();
                    Console.WriteLine("THH");
                    Task.Run(async () =>
                    {
                        return UpdateImgThumbs(null, null, true);
                    });
                }
            }
            // The map popup refreshes in every case, since both selection lists it receives may
            // have changed.
            mpop?.Refresh();
        }

        /// <summary>
        /// keep vars updated after move on map; load in favour of visible backdrop image list
        /// </summary>
        /// <param name="cex"></param>
        [JSInvokable]
        public async Task MapOnAfterMove(double[] cex)
        {
            // cex holds four extent values. Extent thumbnails load only when no tree is selected,
            // no thumbnails are known, no load has started and the page isn't prerendering. The
            // load waits, polling every 40 ms, for the user principal needed for authorized
            // access.
            Console.WriteLine("MAP OnAfter MoveEnd " + ((cex != null)?cex[0].ToString() + ", " + cex[1].ToString() + " " + cex[2].ToString() + ", " + cex[3].ToString():""));
            if (selTFt.Count < 1)
            {
                if ((lstThumbs != null? lstThumbs.Count < 1:true) && !bThumbsLoad && !bThumbsInit && !bPre)
                {
                    // reload thumbs with extend criterium: first wait for full init for server authorized acess to thumbs
                    while (_curUsr == null)
                    {
                        await Task.Delay(40);
                    }
                    bThumbsLoad = true;
                    Task.Run(async () =>
                    {
                        return UpdateImgThumbs(null, cex) ;
                    });
                }
            }
        }

        #endregion
        #region cleanup
        /// <summary>
        /// Cancels any image load, tells bfswipe to dispose when thumbnails were initialized, and
        /// resets both thumbnail flags.
        /// </summary>
        public void Dispose()
        {
            if (ctsImg != null)
            {
                ctsImg.Cancel();
                ctsImg.Dispose();
            }
            if (bThumbsInit)
            {
                // trigger reinit
                _js.InvokeVoidAsync("bfswipe.DisposeMn");
                bThumbsLoad = false;
                bThumbsInit = false;
            }

            Console.WriteLine("INDEX ->> dispose");
        }
        #endregion

        /// <summary>
        /// Holds an online flag that ChangeState sets; every call raises NetStateChanged, even when
        /// the value doesn't change.
        /// </summary>
        public class NetConnect
        {
            public event EventHandler<NetConnectEventArgs>? NetStateChanged;
            private bool onl { get; set; } = true;
            public bool IsOnline { get { return onl; } }

            public void ChangeState(bool online)
            {
                onl = online;
                OnNetStateChanged(new NetConnectEventArgs { IsOnl = onl });
            }

            protected virtual void OnNetStateChanged(NetConnectEventArgs e)
            {
                NetStateChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Carries the online state at the time of the change.
        /// </summary>
        public class NetConnectEventArgs : EventArgs
        {
            public bool IsOnl { get; set; }
        }

        /// <summary>
        /// Starts as an empty list and is cascaded to ResBox as its result list.
        /// </summary>
        public IList<BFWTree> fltRes { get; set; } = new List<BFWTree>();

        /// <summary>
        /// class holds fine grained filter values
        /// </summary>
        public class BFWTree
        {
            public string objid { get; set; }
            public string flid { get; set; }
            public string oid { get; set; }
            public int spid { get; set; }
        }

        /// <summary>
        /// True until OnInitializedAsync detects the browser. While true, it hides the thumbnail
        /// strip and layer switcher, leaves out the filter bar and tool popup, and blocks extent
        /// thumbnail loads.
        /// </summary>
        protected bool bPre {  get;set; } = true;
    }
}
