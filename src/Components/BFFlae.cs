/*
 * Shows a dialog for one map area, a GeoJSON-style feature, as a Blazor component whose render
 * tree is built by hand. The tree holds a header with menu and close buttons and a wrapper with a
 * main page (pgmn) and two sub-pages (pga, pgb); the embedded CSS switches which one is visible
 * from the wrapper's class list. Callers open the dialog with Show for an existing feature or
 * ShowNew for a newly drawn one. Both set the mode and page fields, ask the browser script to
 * switch the content view and re-render. Navigation handlers and the script-invoked OnBrowserBtn
 * move curPg between "", "sub-hst", "sub-pga" and "sub-pgb". In new mode the customer and object
 * choice feeds OnEditOkClick, which validates, saves through the data service, raises OnFlChanged
 * and closes to the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;
using Zalbezo.Shared.Gis;

namespace Zalbezo.Client.Components
{
	/// <summary>
	/// All dialog state lives in this component's own properties. Each handler changes them, and
	/// BuildRenderTree then redraws from them. Handlers wired through EventCallback.Factory.Create
	/// with this as receiver get a re-render from Blazor after they finish, even where they do not
	/// call StateHasChanged themselves.
	/// </summary>
	public class BFFlae : ComponentBase
	{
		/// <summary>
		/// Page switching rests on these rules. A wrapper class of sub-pga or sub-pgb, taken from
		/// curPg, collapses pgmn and shows the matching sub-page. The .5s visibility delay keeps
		/// the outgoing page visible while the new one appears at once. The flb class, added when
		/// edMd is Flb, shows the flbgrd edit grid and collapses ctgrd to zero height. The narrow
		/// portrait media rule turns ctgrd from columns into rows.
		/// </summary>
		private const string StyleMarkup = @"<style type=""text/css"">
	.fct-wrp .pgmn {
		visibility: visible;
		transition: visibility 0s ease-out 0s;
	}

		.fct-wrp .pga,
		.fct-wrp .pgb {
			visibility: collapse;
			transition: visibility 0s ease-out .5s;
		}

		.fct-wrp.sub-pga .pgmn,
		.fct-wrp.sub-pgb .pgmn {
			visibility:collapse;
			transition: visibility 0s ease-out .5s;
		}

	.fct-wrp.sub-pga .pga {
		visibility: visible;
		transition: visibility 0s ease-out 0s;
	}

	.fct-wrp.sub-pgb .pgb {
		visibility: visible;
		transition: visibility 0s ease-out 0s;
	}

	.fct-wrp .pgh, .fct-wrp .pgmn,.fct-wrp .pga, .fct-wrp .pgb {
		max-width:var(--bfd-full-w);
	}

	/*.fct-wrp with edMd */
	.fct-wrp .pgmn .ctgrd {
		overflow:visible;
		height: 40vh;		/*  change this to auto */
	}

	.fct-wrp .pgmn .flbgrd {	/* fl base data edit grid */
		width:100%;
		height:auto;
		grid-template-columns:1fr 3px 1fr;
	}

	.fct-wrp.flb .pgmn .flbgrd {
		display:grid;
		height:24vh;
	}

	.fct-wrp.flb .pgmn .ctgrd {
		overflow:hidden;
		height:0;
	}

	.cmdat-hd {
		display:flex;
		width:100%;
		height: 4.2rem;
		background-color:var(--bs-gray-300);
		width: calc(100% - 0.1rem);
		margin-left: 0.05rem;
		/*column-gap:.3rem;*/
		justify-content:space-around;
	}

/*	.cmdat-hd > :nth-child(n) {
		display:flex;
		align-items:center;
		flex:1 1 30%;
		max-width:32%;
		border: 4px solid var(--bs-gray-300);
		border-radius: 0.5rem;
		background-color: var(--bs-gray-200);
		border-right:0;
	}*/

	.cmdat-hd .swiper {
		/*width:100%;*/
		flex:1 1 0%;
	}

	.cmdat-hd div[class*=""ig-""] {		/* new for swiper */
		display: flex;
		align-items:center;
		user-select:none;
		/*flex: 1 1 40%;*/
		border:4px solid var(--bs-gray-300);
		background-color:var(--bs-gray-200);
		border-right:none;
		border-left:none;
		border-radius: 0.5rem;
/*		margin-left:.3rem;
		width:24rem;*/
	}

		.cmdat-hd div[class*=""ig-""] > div:first-child {
			font-size: 2rem;
			color: var(--bs-gray-600);
			padding: 0 0.25rem 0 0.2rem;
		}

	.cmdat-hd .swp-nav {
		display:none;
		padding: 0 .1rem;
		background-color:var(--bs-gray-700);
		color:var(--bs-gray-100);
		margin: 0.1rem 0;
		padding: 0;
		background-color: var(--bs-gray-400);
		box-shadow: inset 0 0 0.2rem 0.1rem var(--bs-gray-500);
		font-size:.85rem;
		/* oval version */
		border-radius: 50%;
		height: 1.5rem;
		align-self: flex-end;
		margin-bottom: -0.2rem;
		padding-top: 0.15rem
	}

	.cmdat-hd .swp-nav i {
		margin-right:.1rem;
	}

	.cmdat-hd .swp-nav.show {
		display:block;
		z-index:2;
	}

/*
		.cmdat-hd div[class*=""ig-""]:last-child {
			margin-right:.3rem;
		}*/

	.cmdat-hd div[class*=""ig-""] > div:last-child {
		flex:auto;
		line-height:1.175rem;
		padding: 0 0.2rem 0 0.2rem;
		max-width:calc(100% - 2rem);
	}

	/*.cmdat-hd > :nth-child(n) > div:last-child {
		display:block;
		line-height:1.175rem;
		font-size:0.925rem;
		width:calc(100% - 2rem);
		flex:1;
	}

	.cmdat-hd > :nth-child(n) > div:first-child {
		display: flex;
		flex-direction: column;
		padding: 0 0.3rem;
	}*/

/*	.cmdat-hd > :nth-child(n) > div:first-child i {
		font-size:2rem;
		color:var(--bs-gray-600);
	}*/

/*	.cmdat-hd :nth-child(n) > div:last-child > div > label {
		font-size:.775rem;
	}*/

	.cmdat-hd label {
		font-size:.775rem;
		line-height:1rem;
		white-space:nowrap;
	}

	.cmdat-hd .ig-obj > div:first-child {
		flex-direction: column;
		display: flex;
		justify-content: space-between;
		row-gap: 0.2rem;
	}

	.cmdat-hd .ig-obj > div:last-child > div:first-child {
		display:flex;
		justify-content:space-between;
		align-items:baseline;
		/*margin: 0 0.35rem 0.25rem 0.25rem;*/
		/*padding: 0 .76rem 0 .1rem;*/
	}

		.cmdat-hd .ig-obj.kde > div:first-child {

		}

	.cmdat-hd .ig-obj.kde > div:first-child i {
		font-size:1.6rem;
		line-height:1.4rem;
	}

		.cmdat-hd .ig-obj > div > div:first-child{	/* font-size obj name */
			font-size:.965rem;
		}

	.cmdat-hd .ig-flprp > div:first-child i:last-child {		/* info i inside the bounding-box icon */
		position: absolute;
		font-size: 1.275rem;
		margin: 0.5rem 0.5rem;
		left: 0;
	}

	.cmdat-hd .ig-bst > div:first-child i {
		width:2.3rem;
		height:2.3rem;
		display:block;
	}

	.cmdat-hd .ig-bst > div:last-child {
		margin-left:-.2rem;
	}

/*	.cmdat-hd .ig-fl > div:last-child {
		display:block;
		line-height:1.175rem;
	}*/

	.cmdat-hd .ig-fl > div:last-child > div,
	.cmdat-hd .ig-flprp > div:last-child > div,
	.cmdat-hd .ig-bst > div:last-child > div {
		display:flex;
		justify-content:space-between;
		align-items:baseline;
	}

	.cmdat-hd .ig-fl > div:first-child > i {
		width:2rem;
		height:2rem;
		color:var(--bs-gray-600);
		display:block;
	}

	.cmdat-hd .ig-flprp {

	}

	.cmdat-hd .dtb {		/* data blocks */
		display:block;
		white-space:nowrap;
		text-overflow:ellipsis;
		overflow:hidden;
	}

	/* end cmdat header */
	

	.ctgrd {
		display:grid;
		width:100%;			/* 100 or for small screens make that 200% */
		grid-template-columns: 1fr 3px 1fr;					/* none to use rows instead of cols */
		transform:translateX(0);
		transition:transform 2s ease-in-out;		/* conf for vertical pg wrap */
	}

	.ctgrd > div:first-child,
	.ctgrd > div:last-child {
		max-width:calc(var(--bfd-full-w) / 2);
		padding:.3rem .1rem 0 .2rem;
	}

	/* mnpg grd linke seite */
	.ctgrd > div:first-child .bcrd {
		background-color:var(--bs-white);
	}
	
	/* maßnahmen liste haupts + katalog */
	.bcrd {
		border: 1px solid var(--bs-gray-300);
		border-radius:.4rem;
	}

	/* header von aktuelle maßnahmen liste */
	.bcrd .lst-hd {
		display:flex;
		justify-content:space-between;
		align-items:center;
		padding:.1rem .2rem .1rem .35rem;
	}

	.bcrd .lst-hd > .d-flex {
		column-gap:.4rem;
	}

	.bcrd .lst-hd button {
		padding: 0.2rem 0.65rem;
		border: 1px solid var(--bs-gray-400);
	}

		.bcrd .lst-hd button i.bi::before {
			font-weight:600!important;
		}

	.bcrd .list-group {
		max-height:14rem;
		overflow-y:auto;
	}

	.bcrd .list-group .list-group-item {
		border-left: none;
		border-right: none;
/*		border-bottom: none;*/
	}

		.bcrd .list-group .list-group-item:last-child {
			border-bottom: none;
		}

	.cdot {
		border-radius:50%;
		width:.85rem;
		height:.85rem;
	}

		.cdot.bf-green {
			background-color: rgba(24,204,92,.9);
			box-shadow: 0 0 0.2rem 0.05rem var(--bs-gray-400);
		}

		.cdot.bf-blue {
			background-color: rgba(24,140,240,.9);
			box-shadow: 0 0 0.2rem 0.05rem var(--bs-gray-400);
		}

		.cdot.bfs-0 {background-color:rgba(24,140,240,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfs-1 {background-color:rgba(84,186,196,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfs-2 {background-color:rgba(192,132,148,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfs-3 {background-color:rgba(255,140,24,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfs-4 {background-color:rgba(220,20,50,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}

		.cdot.bfg-0 {background-color:rgba(140,230,40,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfg-1 {background-color:rgba(202,224,20,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfg-2 {background-color:rgba(242,222,58,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfg-3 {background-color:rgba(255,140,24,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}
		.cdot.bfg-4 {background-color:rgba(220,20,50,.9);box-shadow:0 0 0.2rem 0.05rem var(--bs-gray-400);}

	.bcrd .sbtx {
		font-size:.8rem;
		overflow: hidden;
		white-space: nowrap;
		text-overflow: ellipsis;
		display: block;
	}

	.bctitle { /* title for the bcrd elements */
		font-size:0.75rem;position:absolute;right:0;background-color: var(--bs-gray-200);padding: 0 .3rem;border-radius: .3rem;
	}

	/* both small mobile formats */
	@media (max-width: 1080px) and (max-height:599.5px) and (max-aspect-ratio:10/4), (max-width:768.5px) and (max-aspect-ratio:3/5) and (max-height:1080px) {
		.ctgrd .bcrd .list-group-item {
			padding: .3rem .6rem;
		}

		.ctgrd .bcrd .list-group-item > div {
			margin-bottom:-.2rem;
		}
	}

	/* mobile hk */
	@media (max-width:768.5px) and (max-aspect-ratio: 3/5) {

		.content-view .header > div:first-child {	/* font size of dlg header */
			font-size:1.275rem;
		}

		.fct-wrp .pgmn .ctgrd {
			/*width:200%;*/	/* conf for vertical pg wrap */
			height:100%;
			/* max-height:60vh; */
			overflow-y:auto;
			grid-template-columns:none;		/* use row mode for mobile hk */
		}
			/* only for vertical pg wrap */
			.ctgrd.spg { 
				transform: translateX(calc(100% + 3px));
			}

		.ctgrd > div:first-child,
		.ctgrd > div:last-child{
			max-width:var(--bfd-full-w);
		}

		.ctgrd > div:last-child {
			padding:.2rem .1rem;
		}
	}

	/* mobile lk */
	@media (max-width: 1080px) and (min-aspect-ratio: 8/5) {

	}

</style>";

		/// <summary>
		/// Header strip of four swiper slides whose text is fixed in the markup rather than bound
		/// to edFt. Each nav button finds the .swiper inside its nearest .cmdat-hd and calls
		/// slidePrev or slideNext on the instance Swiper attaches as swp.swiper, using 300 ms speed
		/// with callbacks off. A button does nothing when no .swiper is found. The CSS keeps
		/// .swp-nav hidden until a show class is added.
		/// </summary>
		private const string HeaderDataMarkup = @"<div class=""cmdat-hd""><button class=""btn swp-nav"" style=""margin-right:-.6rem"" onclick=""(function(){var swp = event.srcElement.closest('.cmdat-hd').querySelector('.swiper');if(swp){swp.swiper.slidePrev(300,false);}})()""><i class=""bi bi-caret-left-fill""></i></button>
						<div class=""swiper""><div class=""swiper-wrapper""><div class=""ig-obj kde swiper-slide""><div><i class=""bi bi-house-door""></i><i class=""bi bi-person""></i></div> 
									<div><div><label>Objekt:</label><div class=""dtb"">Objektname</div></div>
										<div style=""line-height:.95rem;margin:.2rem 0 -.2rem 0;font-size:.8rem;""><label class=""d-none"">Kunde:</label><div class=""d-flex""><div class=""dtb"">Fam. Beispiel Hans</div></div><div class=""dtb"">4060 Linz</div></div></div></div>
								<div class=""ig-fl swiper-slide""><div><i class=""bi fa-poly-cut"" style=""width:1.8rem;height:1.8rem;""></i></div>
									<div><div><label>Parz.:</label><div>305/3</div><div>EZ 2048</div></div>
										<div style=""font-size:.8rem;"">KG Altwürstenhofen</div></div></div>
								<div class=""ig-flprp swiper-slide""><div><i class=""bi bi-bounding-box-circles""></i><i class=""bi bi-info-lg""></i></div>
									<div style=""font-size:.9rem;""><div><label>Fläche:</label><div>2818m&sup2;</div></div>
										<div><label>Nutzung:</label><div>Parkplatz</div></div>
										<div><label>Schutz-Stat.:</label><div>Natura2000</div></div></div></div>
								<div class=""ig-bst swiper-slide""><div><i class=""bi fa-flbst""></i></div>
									<div style=""font-size:.9rem""><div><label>ÜG Fkt.:</label><div>Verkehrsfläche</div></div>
										<div><label>Erfasst:</label><div><div>204 Gehölze</div><div>16 Arten</div></div></div></div></div></div></div>

						<button class=""btn swp-nav"" style=""margin-left:-.6rem"" onclick=""(function(){var swp = event.srcElement.closest('.cmdat-hd').querySelector('.swiper');if(swp){swp.swiper.slideNext(300,false);}})()""><i class=""bi bi-caret-right-fill""></i></button></div>";

		/// <summary>
		/// Three bordered cards, each with an absolutely placed bctitle label and a cdot dot whose
		/// bf-green or bf-blue class sets its colour. The closing row of five cdot elements has no
		/// colour class, so the CSS gives them only size and round shape.
		/// </summary>
		private const string StatusCardsMarkup = @"<div class=""bcrd"" style=""margin:.3rem 0;""><label class=""bctitle"">Habitat-Potential</label>
								<div class=""d-flex"" style=""width:100%;""><div style=""padding:.1rem .4rem 0 .4rem;flex:1 1 0; overflow-x:hidden;""><div class=""d-flex align-items-center"" style=""line-height:1.2rem;margin-bottom:-.1rem;column-gap:.3rem;""><div class=""cdot bf-green""></div><div class=""d-flex"" style=""column-gap:.3rem""><div>hoch</div><small style=""font-size:.825rem;"">(naturnah)</small></div></div>
										<small class=""sbtx"">Wald, Waldränder, Brachflächen, strukturreiche LW Flächen u Wege</small></div></div></div>
							<div class=""bcrd"" style=""margin-bottom:.1rem""><label class=""bctitle"">Risiko-Potential</label> 
								<div class=""d-flex w-100""><div style=""padding:.1rem .4rem 0 .4rem;flex:1 1 0; overflow-x:hidden;""><div class=""d-flex align-items-center"" style=""line-height:1.2rem;margin-bottom:-.1rem;column-gap:.3rem;""><div class=""cdot bf-blue""></div><div class=""d-flex"" style=""column-gap:.3rem""><div>hoch</div><small style=""font-size:.825rem;"">(Keine bes. SI Erwartung)</small></div></div>
										<small class=""sbtx"">Waldwege, ungenutzte Brachflächen, landw. Wege</small></div></div></div>
							<div class=""bcrd"" style=""display:flex;flex-direction:column;border:1px solid var(--bs-gray-300);border-radius:.5rem;""><label class=""bctitle"">Kontroll-Status</label>
								<div class=""d-flex w-100""><div style=""padding:.1rem .4rem 0 .4rem;flex:1 1 0; overflow-x:hidden;""><div class=""d-flex align-items-center"" style=""line-height:1.2rem;margin-bottom:-.1rem;column-gap:.3rem;""><div class=""cdot bf-green""></div><div class=""d-flex"" style=""column-gap:.3rem;align-items:baseline;""><div>Regelkontrolle</div><small style=""font-size:.825rem;"">3 Jahre</small></div></div>
										<div class=""d-flex align-items-baseline""><small class=""sbtx"">letzte Regelkontrolle:</small>
											<div class=""ms-2"" style=""font-size:.875rem"">21.10.2022 - verkehrssicher</div></div></div></div></div>
							<div class=""d-flex""><div class=""cdot""></div><div class=""cdot""></div><div class=""cdot""></div><div class=""cdot""></div><div class=""cdot""></div></div>";

		/// <summary>
		/// Fixed list of three identical entries. They use the same anchor layout the catalogue
		/// list builds from lstMK: a title and a code in one row, detail text below. The anchors
		/// point at javascript:void(0), so a click does not navigate.
		/// </summary>
		private const string MsnListMarkup = @"<div class=""list-group""><a href=""javascript:void(0)"" class=""list-group-item list-group-item-action""><div class=""d-flex justify-content-between""><div>myheading</div>
											<small>03-2020</small></div>
										<small>detailtext</small></a>

									<a href=""javascript:void(0)"" class=""list-group-item list-group-item-action""><div class=""d-flex justify-content-between""><div>myheading</div>
											<small>03-2020</small></div>
										<small>detailtext</small></a>

									<a href=""javascript:void(0)"" class=""list-group-item list-group-item-action""><div class=""d-flex justify-content-between""><div>myheading</div>
											<small>03-2020</small></div>
										<small>detailtext</small></a></div>";

		/// <summary>
		/// Bootstrap dropdown with data-bs-display static, which turns off Popper positioning so
		/// the menu stays where the CSS places it. It is rendered beside the nxt and ed buttons
		/// under the current measures list.
		/// </summary>
		private const string TestDropdownMarkup = @"<div class=""dropdown""><button class=""btn dropdown-toggle"" role=""button"" data-bs-toggle=""dropdown"" data-bs-display=""static"" aria-expanded=""false"">dd</button><ul class=""dropdown-menu"" style><li><a class=""dropdown-item"" href=""javascript:void(0)"">item01</a></li><li><a class=""dropdown-item"" href=""javascript:void(0)"">item02</a></li><li><a class=""dropdown-item"" href=""javascript:void(0)"">item03</a></li></ul></div>";

		/// <summary>
		/// Set by the component reference capture in the pga detail view; it stays null until that
		/// view has rendered once.
		/// </summary>
		private ArtSelect ctArten;

		/// <summary>
		/// Cascaded from an ancestor. ShowNew searches its claims for a role starting with C to
		/// decide whether customers or objects are loaded, and a null user counts as having no such
		/// role.
		/// </summary>
		[CascadingParameter] private ClaimsPrincipal? _curUsr { get; set; }
		/// <summary>
		/// Source of every data call here: species, measures catalogue, customers, objects, saving
		/// and export.
		/// </summary>
		[Inject] private IBFDatService _dts { get; set; } = null!;
		[Inject] private IJSRuntime _js { get; set; } = null!;
		/// <summary>
		/// Passed to bfmap.ToggleContentView so the script can call the JSInvokable OnBrowserBtn.
		/// The ??= at both call sites creates it on the first opening and hands the same reference
		/// to the script afterwards.
		/// </summary>
		DotNetObjectReference<BFFlae>? dnRef;
		/// <summary>
		/// Raised with the first feature of the collection the service returns after a successful
		/// save in OnEditOkClick.
		/// </summary>
		[Parameter] public EventCallback<FlaeGCl.Feature> OnFlChanged { get; set; }
		public bool IsVisible => showDlg;
		/// <summary>
		/// "" is the main page; "sub-hst", "sub-pga" and "sub-pgb" are the other page states. The
		/// value is written straight into the wrapper's class list, so sub-pga and sub-pgb must
		/// match the CSS selectors. OnPagePrev, OnPageNext, CancelEdit and OnBrowserBtn also report
		/// it to the script.
		/// </summary>
		protected string curPg { get; set; } = "";
		/// <summary>
		/// Appended to the pga element's class. OnPageNext toggles it between pg1 and pg2 while
		/// editing or creating on sub-pga, and Show clears it.
		/// </summary>
		protected string sbgPg { get; set; } = "";
		/// <summary>
		/// While false, BuildRenderTree emits only the style block. Show and ShowNew set it; Hide
		/// clears it.
		/// </summary>
		protected bool showDlg { get; set; }
		/// <summary>
		/// Set by ShowNew. Together with edMd Flb it shows the OK button. It also selects the
		/// new-area form in the pgh area, hides that area's nxt button and adds subg-3 to pga. It
		/// is cleared after a successful save or by CancelEdit when IsEditMd is not set.
		/// </summary>
		protected bool IsNewMd { get; set; }
		/// <summary>
		/// Set by OnEditStart; while on sub-pga it makes OnPageNext toggle sbgPg instead of moving
		/// to sub-pgb.
		/// </summary>
		protected bool IsEditMd { get; set; }			/* edit from maßnahmen view  */
		/// <summary>
		/// While true and not in new mode, pga shows the detail form instead of the edit content.
		/// </summary>
		protected bool IsDetVw { get; set; }					/* maßnahmen view shown */
		protected VwDet ViewDet { get; set; } = VwDet.Msn;
		/// <summary>
		/// When not None, its lower-cased name (flb or msn) is added to the wrapper class. Msn also
		/// switches the pgh area to the measures catalogue.
		/// </summary>
		protected EdMds edMd { get; set; }						/* flb edit mode */
		/// <summary>
		/// Its id drives export, and its id, type, geometry and crs are copied into the save
		/// request. Show may set it to null, and OnExportClick then does nothing.
		/// </summary>
		protected FlaeGCl.Feature edFt { get; set; }
		/// <summary>
		/// Properties of the feature given to ShowNew. _ectx is built on it, the new-area form
		/// reads its oid, and OnEdRelItmClick sets that oid.
		/// </summary>
		protected FlaeGCl.Properties edItm { get; set; }
		/// <summary>
		/// Point given to ShowNew. Its first two values are formatted into the saved sbd array, so
		/// it needs at least two entries by the time OK is clicked.
		/// </summary>
		protected float[] _ptc { get; set; }
		/// <summary>
		/// Built over edItm in ShowNew and handed to the new-area EditForm, so its validator and
		/// messages share this context.
		/// </summary>
		protected EditContext _ectx { get; set; }
		/// <summary>
		/// Extra message store on _ectx. OnEditOkClick adds the missing-object message for oid, and
		/// OnEdRelItmClick clears it when an object is picked.
		/// </summary>
		protected ValidationMessageStore _emsg { get; set; }
		IList<BFArt> lstArten { get; set; }
		/// <summary>
		/// Deserialized from the first sbd string in ShowNew. The new-area view shows its first kgm
		/// entry plus gnm and plz. It is not cleared, so a feature without sbd keeps the value from
		/// an earlier opening.
		/// </summary>
		protected Gmd? cGInf { get; set; }
		/// <summary>
		/// Captured from the DlgAlert rendered at the top of the wrapper; it is replaced each time
		/// that component is rebuilt.
		/// </summary>
		protected DlgAlert Alert { get; set; }
		/// <summary>
		/// Null until loaded, which the form shows as a loading hint. ShowNew loads it only for
		/// users with a role starting with C.
		/// </summary>
		protected IList<BFCont>? lstKD { get; set; }
		/// <summary>
		/// Full id of the customer picked in OnEdRelItmClick, prefix included, compared against
		/// lstKD ids to show the chosen name.
		/// </summary>
		protected string selKD { get; set; }
		/// <summary>
		/// Null while loading. OnEdRelItmClick nulls it before fetching a customer's objects, so
		/// the form shows the loading hint in between.
		/// </summary>
		protected IList<BFObj>? lstObj { get; set; }
		/// <summary>
		/// Loaded by OnMsnPlanNeuClick. Each mtp is split with shifts of 10: the bits above 10 form
		/// the group passed to GetMSTypeTxt, and the low 10 bits form the type compared with
		/// mskSel.
		/// </summary>
		protected IList<MSKat>? lstMK { get; set; }
		/// <summary>
		/// Model of the flb EditForm on the main page.
		/// </summary>
		protected FlTstC flTItm { get; set; } = new FlTstC();
		/// <summary>
		/// Model of the detail-view EditForm on pga.
		/// </summary>
		private FlTstC flTp { get; set; } = new FlTstC();
		/// <summary>
		/// Low-10-bit type whose catalogue entries are listed; it starts at 1 and is set by
		/// OnMsnKatSelect.
		/// </summary>
		protected int mskSel { get; set; } = 1;

		/// <summary>
		/// Sequence numbers are fixed literals per call site so Blazor's diff can match frames
		/// across renders. Loops reuse the same numbers for every item, and each conditional branch
		/// has its own numbers, so switching modes replaces elements instead of patching unrelated
		/// ones.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Written before the showDlg check, so the style rules are in the DOM even while the
			// dialog is hidden.
			builder.AddMarkupContent(0, StyleMarkup);
			// The whole dialog subtree is built only while shown. Hiding removes it, so DlgAlert
			// and the ArtSelect instances are disposed and created anew on the next opening.
			if (showDlg)
			{
				builder.OpenElement(1, "div");
				builder.AddAttribute(2, "class", "dlg-wrp bffl");
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "header");
				builder.OpenElement(5, "div");
				builder.AddAttribute(6, "class", "hdmenu");
				builder.OpenElement(7, "div");
				builder.AddAttribute(8, "class", "dropdown");
				builder.AddMarkupContent(9, "<button class=\"btn dropdown-toggle\" type=\"button\" data-bs-toggle=\"dropdown\" data-bs-display=\"static\" data-bs-offset=\"[-6,-3]\" aria-expanded=\"false\"><i class=\"bi fa-poly\"></i></button>");
				builder.OpenElement(10, "ul");
				builder.AddAttribute(11, "class", "dropdown-menu dropdown-menu-dark dropdown-menu-start");
				builder.OpenElement(12, "li");
				builder.OpenElement(13, "a");
				builder.AddAttribute(14, "href", "javascript:void(0)");
				builder.AddAttribute(15, "class", "dropdown-item");
				// PreventDefault on the next line stops the javascript: href. The click runs
				// OnEditFlBDatClick, which switches to flb mode.
				builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditFlBDatClick));
				builder.AddEventPreventDefaultAttribute(17, "onclick", true);
				builder.AddContent(18, "Basis-Daten ändern");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(19, "<li class=\"dropdown-divider\"></li>");
				builder.OpenElement(20, "li");
				builder.OpenElement(21, "a");
				builder.AddAttribute(22, "href", "javascript:void(0)");
				builder.AddAttribute(23, "class", "dropdown-item");
				builder.AddEventPreventDefaultAttribute(24, "onclick", true);
				builder.AddContent(25, "QR - Marken");
				builder.CloseElement();
				builder.CloseElement();
				builder.OpenElement(26, "li");
				builder.AddAttribute(27, "class", "dropdown");
				// The nested export menu is opened through the script's onDDownSubLinkClick;
				// data-bs-offset shifts it beside its parent item.
				builder.AddMarkupContent(28, "<a class=\"dropdown-toggle dropdown-item sub-lnk\" href=\"javascript:void(0)\" data-bs-toggle=\"dropdown\" data-bs-offset=\"[136,-32]\" onclick=\"bfapp.bfCt.onDDownSubLinkClick()\">Export</a>");
				builder.OpenElement(29, "ul");
				builder.AddAttribute(30, "class", "dropdown-menu dropdown-menu-dark dropdown-sub");
				// One item per export format. The number is the mode sent to ExpFl and also picks
				// the download name in OnExportClick. Loop variables are fresh per iteration, so
				// each lambda captures its own imd.
				foreach (var (imd, ext) in new[] { (1, ".svg"), (2, ".pdf"), (5, ".dxf") })
				{
					builder.OpenElement(31, "li");
					builder.OpenElement(32, "a");
					builder.AddAttribute(33, "class", "dropdown-item");
					builder.AddAttribute(34, "href", "javascript:void(0)");
					builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExportClick(imd)));
					builder.AddContent(36, ext);
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
				builder.OpenElement(37, "div");
				// On the main page the title names the mode, flb editing or the overview. On any
				// other page it reads "Fläche -" followed by curPg, e.g. curPg sub-pga gives
				// "Fläche - sub-pga".
				builder.AddContent(38, curPg == "" ? (edMd == EdMds.Flb ? "Daten Fläche ändern" : "Flächen-Übersicht") : "Fläche -");
				builder.AddContent(39, " ");
				builder.AddContent(40, curPg == "" ? "" : curPg);
				builder.CloseElement();
				builder.CloseElement();
				builder.OpenElement(41, "div");
				// OK appears only for a new area in flb mode, so saving is reachable only from the
				// state ShowNew sets up.
				if (edMd == EdMds.Flb && IsNewMd)
				{
					builder.OpenElement(42, "button");
					builder.AddAttribute(43, "class", "btn bf-hd-btn btn-ok");
					builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditOkClick));
					builder.AddMarkupContent(45, "<i class=\"bi bi-check-lg\"></i>");
					builder.CloseElement();
				}
				builder.OpenElement(46, "button");
				builder.AddAttribute(47, "class", "btn bf-hd-btn");
				// Close goes through OnHDCancelClick, which either leaves flb editing or closes to
				// the map.
				builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHDCancelClick));
				builder.AddMarkupContent(49, "<i class=\"bi bi-x-lg\"></i>");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(50, "div");
				// For curPg sub-pga and edMd Flb the class is "fct-wrp sub-pga flb". For curPg ""
				// and edMd None it becomes "fct-wrp  " with extra spaces, which the browser
				// ignores.
				builder.AddAttribute(51, "class", "fct-wrp " + curPg + " " + (edMd == EdMds.None ? "" : edMd.ToString().ToLower()));
				builder.OpenComponent<DlgAlert>(52);
				builder.AddComponentReferenceCapture(53, r => Alert = (DlgAlert)r);
				builder.CloseComponent();

				builder.OpenElement(54, "div");
				builder.AddAttribute(55, "class", "pgh");
				// The pgh area checks its branches in order: the measures catalogue when edMd is
				// Msn, then the new-area form when in new mode with properties, else fixed text.
				if (edMd == EdMds.Msn)
				{
					builder.OpenElement(56, "div");
					builder.AddAttribute(57, "class", "bcrd");
					builder.AddAttribute(58, "style", "border-radius:.5rem;");
					if (lstMK != null)
					{
						// Keeps entries whose low 10 bits of mtp equal mskSel; x - (x >> 10 << 10)
						// removes the upper bits, e.g. mtp 1027 gives 1027 - 1024 = 3. The query
						// is lazy and runs when the list below enumerates it, sorted by scd.
						var s = lstMK.Where(p => (p.mtp - (p.mtp >> 10 << 10)) == mskSel).OrderBy(p => p.scd);
						builder.OpenElement(59, "div");
						builder.AddAttribute(60, "class", "lst-hd");
						builder.AddMarkupContent(61, "<label style=\"font-size:.825rem;\">Maßnahmen Katalog</label>");
						builder.OpenElement(62, "div");
						builder.AddAttribute(63, "class", "dropdown");
						builder.AddMarkupContent(64, "<a href=\"javascript:void(0)\" id=\"mskat-dd\" class=\"btn dropdown-toggle\" type=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\"></a>");
						builder.OpenElement(65, "ul");
						builder.AddAttribute(66, "class", "dropdown-menu dropdown-menu-dark dropdown-menu-end");
						// One menu item per distinct mtp, keeping the first entry for each. Items
						// are ordered by mtp - (mtp >> 10), e.g. 1027 sorts at 1026.
						foreach (var p in lstMK.DistinctBy(p => p.mtp).OrderBy(p => p.mtp - (p.mtp >> 10)))
						{
							// ik is the low 10 bits and mtp >> 10 the group, e.g. 1027 gives group
							// 1 and ik 3. A null text from GetMSTypeTxt leaves that mtp out of the
							// menu.
							var ik = (int)(p.mtp - (p.mtp >> 10 << 10));
							var tx = Zalbezo.Client.Data.BFCTypes.GetMSTypeTxt((int)(p.mtp >> 10), ik);
							if (tx == null) continue;
							builder.OpenElement(67, "li");
							builder.OpenElement(68, "a");
							builder.AddAttribute(69, "href", "javascript:void(0)");
							builder.AddAttribute(70, "class", "dropdown-item");
							// ik and tx are declared inside the loop, so each item's click passes
							// its own type and text.
							builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMsnKatSelect(ik, tx)));
							builder.AddEventPreventDefaultAttribute(72, "onclick", true);
							builder.AddContent(73, tx);
							builder.CloseElement();
							builder.CloseElement();
						}
						builder.CloseElement();
						builder.CloseElement();
						builder.CloseElement();
						builder.OpenElement(74, "div");
						builder.AddAttribute(75, "class", "list-group");
						// Each catalogue entry shows mnm and scd on one row and stx below it.
						foreach (var p in s)
						{
							builder.OpenElement(76, "a");
							builder.AddAttribute(77, "href", "javascript:void(0)");
							builder.AddAttribute(78, "class", "list-group-item list-group-item-action");
							builder.OpenElement(79, "div");
							builder.AddAttribute(80, "class", "d-flex justify-content-between");
							builder.OpenElement(81, "div");
							builder.AddContent(82, p.mnm);
							builder.CloseElement();
							builder.OpenElement(83, "small");
							builder.AddContent(84, p.scd);
							builder.CloseElement();
							builder.CloseElement();
							builder.OpenElement(85, "small");
							builder.AddContent(86, p.stx);
							builder.CloseElement();
							builder.CloseElement();
						}
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.AddMarkupContent(87, "<div>Maßnahmen kat</div>");
				}
				else if (IsNewMd && edItm != null)
				{
					// Given an EditContext rather than a Model, so the validator and
					// ValidationMessage inside use _ectx, the context ShowNew built and
					// OnEditOkClick validates. ChildContent ignores the form's context argument
					// and renders BuildNewFlForm, which reads edItm directly.
					builder.OpenComponent<EditForm>(88);
					builder.AddAttribute(89, "EditContext", _ectx);
					builder.AddAttribute(90, "ChildContent", (RenderFragment<EditContext>)(context => BuildNewFlForm));
					builder.CloseComponent();
					builder.AddMarkupContent(91, "<div>new fl mode</div>");
					builder.OpenElement(92, "div");
					// Shows fsz with an m2 suffix when it has a value, e.g. 2818 gives "2818m2";
					// otherwise the div stays empty.
					builder.AddContent(93, edItm.fsz.HasValue ? edItm.fsz.ToString() + "m2" : "");
					builder.CloseElement();
					if (cGInf != null)
					{
						builder.OpenElement(94, "div");
						builder.AddAttribute(95, "class", "d-flex");
						// Only the first kgm entry is shown, and only when kgm is non-null and
						// non-empty; gnm and plz are shown whenever cGInf is set.
						if (cGInf.kgm != null ? cGInf.kgm.Count > 0 : false)						/* FL KG */
						{
							builder.OpenElement(96, "div");
							builder.AddMarkupContent(97, "<small>Kg</small>");
							builder.OpenElement(98, "div");
							builder.AddContent(99, cGInf.kgm[0].knm);
							builder.AddContent(100, " (");
							builder.AddContent(101, cGInf.kgm[0].nkg);
							builder.AddContent(102, ")");
							builder.CloseElement();
							builder.CloseElement();
						}
						builder.OpenElement(103, "div");
						builder.AddMarkupContent(104, "<small>Gmd</small>");
						builder.OpenElement(105, "div");
						builder.AddContent(106, cGInf.gnm);
						builder.CloseElement();
						builder.CloseElement();
						builder.OpenElement(107, "div");
						builder.AddMarkupContent(108, "<small>Plz</small>");
						builder.OpenElement(109, "div");
						builder.AddContent(110, cGInf.plz);
						builder.CloseElement();
						builder.CloseElement();
						builder.CloseElement();
					}
				}
				else
				{
					builder.AddMarkupContent(111, "<div>more content...</div>");
				}
				// In new mode the pgh area has no nxt button.
				if (!IsNewMd)
				{
					builder.OpenElement(112, "button");
					builder.AddAttribute(113, "class", "btn");
					builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPageNext));
					builder.AddContent(115, "nxt");
					builder.CloseElement();
				}
				builder.CloseElement();

				builder.AddMarkupContent(116, "<div></div>");

				/* fl menu, objekt, parz, etc. - zero page */
				builder.OpenElement(117, "div");
				builder.AddAttribute(118, "class", "pgmn");
				builder.AddMarkupContent(119, HeaderDataMarkup);
				// In flb mode an EditForm on flTItm renders the flbgrd grid, which the .flb CSS
				// shows while collapsing ctgrd. Its DataAnnotationsValidator checks flTItm.
				if (edMd == EdMds.Flb)
				{
					builder.OpenComponent<EditForm>(120);
					builder.AddAttribute(121, "Model", flTItm);
					builder.AddAttribute(122, "class", "flbgrd");
					// The lambda ignores its EditContext and returns a fragment that writes into
					// the builder it receives, so numbers 124 to 126 belong to the form's own
					// child tree.
					builder.AddAttribute(123, "ChildContent", (RenderFragment<EditContext>)(context => flbBuilder =>
					{
						flbBuilder.OpenComponent<DataAnnotationsValidator>(124);
						flbBuilder.CloseComponent();
						flbBuilder.AddMarkupContent(125, "<div>edg 01</div>\r\n<div></div>");
						flbBuilder.AddMarkupContent(126, "<div><small>Weitere Optionen:</small>\r\n<div><a href=\"javascript:void(0)\">Flächen-Geometrie zurücksetzen</a></div></div>");
					}));
					builder.CloseComponent();
				}
				// Two columns with a 3px middle column on wide screens; the narrow portrait media
				// rule turns it into rows.
				builder.OpenElement(127, "div");
				builder.AddAttribute(128, "class", "ctgrd");
				builder.OpenElement(129, "div");
				builder.AddAttribute(130, "style", "padding:.3rem .1rem 0 .2rem;position:relative;");
				builder.OpenElement(131, "div");
				builder.AddAttribute(132, "class", "bcrd");
				builder.AddAttribute(133, "style", "display:flex;flex-direction:column;border:1px solid var(--bs-gray-300);border-radius:.5rem;margin-bottom:.2rem;");
				// Both read-only selectors get the same lstArten, so they list the same species.
				// Show fills it with flora species of sid S24 or S95, and before the first Show it
				// is null.
				builder.OpenComponent<ArtSelect>(134);
				builder.AddAttribute(135, "IsEdit", false);
				builder.AddAttribute(136, "lstMd", ArtSelect.LstMd.lstsm);
				builder.AddAttribute(137, "selMd", ArtSelect.SelMd.Multi);
				builder.AddAttribute(138, "lstSel", lstArten);
				builder.AddAttribute(139, "Title", "Primäre Arten");
				builder.CloseComponent();
				builder.OpenElement(140, "div");
				builder.AddAttribute(141, "style", "border-top:1px solid var(--bs-gray-500);");
				builder.OpenComponent<ArtSelect>(142);
				builder.AddAttribute(143, "IsEdit", false);
				builder.AddAttribute(144, "lstMd", ArtSelect.LstMd.lstsm);
				builder.AddAttribute(145, "selMd", ArtSelect.SelMd.Multi);
				builder.AddAttribute(146, "lstSel", lstArten);
				builder.AddAttribute(147, "Title", "Secund. Arten");
				builder.CloseComponent();
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(148, StatusCardsMarkup);
				builder.CloseElement();
				// Empty middle child that takes ctgrd's 3px column, so the measures list lands in
				// the third column.
				builder.AddMarkupContent(149, "<div></div>");

				/* maßn zero page - list shown to user */
				builder.OpenElement(150, "div");
				builder.OpenElement(151, "div");
				builder.AddAttribute(152, "class", "bcrd");
				builder.OpenElement(153, "div");
				builder.AddAttribute(154, "class", "lst-hd");
				builder.AddMarkupContent(155, "<label style=\"font-size:.825rem;\">Aktuelle Maßnahmen</label>");
				builder.OpenElement(156, "div");
				builder.AddAttribute(157, "class", "d-flex");
				builder.OpenElement(158, "button");
				builder.AddAttribute(159, "class", "btn");
				builder.AddAttribute(160, "type", "button");
				// Starts measure planning: loads the catalogue and switches the pgh area to it.
				builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMsnPlanNeuClick));
				builder.AddMarkupContent(162, "<i class=\"bi bi-box-arrow-in-up-right\"></i>");
				builder.CloseElement();
				builder.AddMarkupContent(163, "<button class=\"btn\" type=\"button\"><i class=\"bi bi-plus-lg\"></i></button>");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(164, MsnListMarkup);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(165, "div");
				builder.AddAttribute(166, "class", "d-flex");
				builder.OpenElement(167, "button");
				builder.AddAttribute(168, "class", "btn");
				builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPageNext));
				builder.AddContent(170, "nxt");
				builder.CloseElement();
				builder.OpenElement(171, "button");
				builder.AddAttribute(172, "class", "btn");
				// OnEditStart with Ktr leaves the detail view, sets edit mode and ViewDet Ktr,
				// then OnPageNext moves from the main page to sub-pga, where the control edit
				// branch renders.
				builder.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditStart(VwDet.Ktr)));
				builder.AddContent(174, "ed");
				builder.CloseElement();
				builder.AddMarkupContent(175, TestDropdownMarkup);
				builder.CloseElement();
				builder.CloseElement();

				builder.AddMarkupContent(176, "<div></div>");

				/* maßnahmen detail / ed page,pg2 sb01/02/03 */
				builder.OpenElement(177, "div");
				// While editing or creating, e.g. with sbgPg pg2, the class becomes "pga subg-3
				// pg2"; otherwise it is "pga " plus sbgPg.
				builder.AddAttribute(178, "class", "pga " + (IsEditMd || IsNewMd ? "subg-3" : "") + " " + sbgPg);
				// The detail view takes precedence over edit content unless in new mode.
				// OnEditStart clears IsDetVw so the edit branch can render.
				if (IsDetVw && !IsNewMd)
				{
					/* maßn det / ktr, master detail view*/
					builder.OpenComponent<EditForm>(179);
					// Detail form on flTp with an editable ArtSelect in cdlst mode over lstArten,
					// captured into ctArten.
					builder.AddAttribute(180, "Model", flTp);
					builder.AddAttribute(181, "style", "height:24vh;min-height:8rem;");
					builder.AddAttribute(182, "ChildContent", (RenderFragment<EditContext>)(context => artBuilder =>
					{
						artBuilder.OpenElement(183, "div");
						artBuilder.AddAttribute(184, "style", "padding:0 1%;");
						artBuilder.OpenComponent<ArtSelect>(185);
						artBuilder.AddAttribute(186, "selMd", ArtSelect.SelMd.Multi);
						artBuilder.AddAttribute(187, "lstSel", lstArten);
						artBuilder.AddAttribute(188, "IsEdit", true);
						artBuilder.AddAttribute(189, "lstMd", ArtSelect.LstMd.cdlst);
						artBuilder.AddComponentReferenceCapture(190, r => ctArten = (ArtSelect)r);
						artBuilder.CloseComponent();
						artBuilder.CloseElement();
					}));
					builder.CloseComponent();
					// The control view adds prv and nxt buttons; any other ViewDet gets only a
					// text line.
					if (ViewDet == VwDet.Ktr)
					{
						builder.AddMarkupContent(191, "<div>vw-det:: Kontrolle</div>");
						builder.OpenElement(192, "button");
						builder.AddAttribute(193, "class", "btn");
						builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPagePrev));
						builder.AddContent(195, "prv");
						builder.CloseElement();
						builder.OpenElement(196, "button");
						builder.AddAttribute(197, "class", "btn");
						builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPageNext));
						builder.AddContent(199, "nxt");
						builder.CloseElement();
					}
					else
					{
						builder.AddMarkupContent(200, "<div> maßn det </div>");
					}
				}
				else
				{
					if (IsEditMd || IsNewMd)
					{
						// Fl shows only a note. Ktr gets nxt, which on sub-pga in edit mode
						// toggles sbgPg, and a cancel button. Any other view gets fixed text.
						if (ViewDet != VwDet.Fl)	/* maßn edit / ktr */
						{
							if (ViewDet == VwDet.Ktr)
							{
								builder.OpenElement(201, "div");
								builder.OpenElement(202, "div");
								builder.AddContent(203, "edit sb 01 - ktr ");
								builder.OpenElement(204, "button");
								builder.AddAttribute(205, "class", "btn btn-primary");
								builder.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPageNext));
								builder.AddContent(207, "nxt");
								builder.CloseElement();
								builder.OpenElement(208, "button");
								builder.AddAttribute(209, "class", "btn btn-secondary");
								// CancelEdit returns to sub-pga and leaves edit or new mode.
								builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
								builder.AddContent(211, "cancel edit");
								builder.CloseElement();
								builder.CloseElement();
								builder.AddMarkupContent(212, "<div></div>\r\n<div>edit sb02</div>\r\n<div></div>\r\n<div>edit sb03</div>");
								builder.CloseElement();
							}
							else
							{
								builder.AddMarkupContent(213, "<div><div>edit sb 01 - massn</div>\r\n<div></div>\r\n<div>edit sb02</div>\r\n<div></div>\r\n<div>edit sb03</div></div>");
							}
						}
						else	/* fl edit on pg detail  */
						{
							builder.AddMarkupContent(214, "<div>nur fl daten edit (on pg only)</div>");
						}
					}
				}
				builder.CloseElement();

				builder.AddMarkupContent(215, "<div></div>");

				builder.OpenElement(216, "div");
				builder.AddAttribute(217, "class", "pgb");
				builder.AddMarkupContent(218, "<div>2nd subpg -- reserve f was??</div>");
				builder.OpenElement(219, "button");
				builder.AddAttribute(220, "class", "btn");
				// hst sets curPg to sub-hst; prv below steps back from sub-pgb to sub-pga.
				builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPageHst));
				builder.AddContent(222, "hst");
				builder.CloseElement();
				builder.OpenElement(223, "button");
				builder.AddAttribute(224, "class", "btn");
				builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPagePrev));
				builder.AddContent(226, "prv");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
		}

		/// <summary>
		/// Builds the new-area form: a customer dropdown shown through AuthorizeView only to the
		/// CAdmin or CUser role, then an object dropdown with a validation message for edItm.oid.
		/// Both dropdowns send clicks to OnEdRelItmClick, which tells customers from objects by the
		/// id prefix. It reads edItm without a null check; its only caller renders it when edItm is
		/// set.
		/// </summary>
		private void BuildNewFlForm(RenderTreeBuilder builder)
		{
			// Validates edItm's data annotations through the EditContext the surrounding EditForm
			// cascades.
			builder.OpenComponent<DataAnnotationsValidator>(300);
			builder.CloseComponent();
			builder.OpenElement(301, "div");
			builder.AddAttribute(302, "class", "d-flex");

			// The fragment ignores its AuthenticationState argument, and AuthorizeView renders it
			// only for a user in one of the listed roles. Numbers 306 to 328 follow 305 but belong
			// to the AuthorizeView's own child tree.
			RenderFragment<AuthenticationState> kdSelect = edFlKD => kdBuilder =>
			{
				kdBuilder.OpenElement(306, "div");
				kdBuilder.AddAttribute(307, "class", "form-flt");
				kdBuilder.OpenElement(308, "div");
				kdBuilder.AddAttribute(309, "class", "btn-group dropdown");
				kdBuilder.OpenElement(310, "button");
				kdBuilder.AddAttribute(311, "class", "btn dropdown-toggle");
				kdBuilder.AddAttribute(312, "type", "button");
				kdBuilder.AddAttribute(313, "data-bs-toggle", "dropdown");
				kdBuilder.AddAttribute(314, "data-bs-display", "static");
				kdBuilder.AddAttribute(315, "aria-expanded", "false");
				// A null list shows a loading hint. A loaded list shows the picked customer's
				// Name, or "[keine Auswahl]" when selKD is unset or not in the list.
				if (lstKD == null)
				{
					kdBuilder.AddMarkupContent(316, "<i>lade...</i>");
				}
				else
				{
					var ed = selKD != null ? lstKD.FirstOrDefault(p => p.Id == selKD) : null;
					kdBuilder.OpenElement(317, "p");
					kdBuilder.AddAttribute(318, "class", "me-2 mb-0 d-inline-flex");
					kdBuilder.AddContent(319, ed == null ? "[keine Auswahl]" : ed.Name);
					kdBuilder.CloseElement();
				}
				kdBuilder.CloseElement();
				kdBuilder.OpenElement(320, "ul");
				// The menu is hidden with d-none while loading or when the list is empty, e.g. 0
				// entries gives "dropdown-menu dropdown-menu-dark d-none".
				kdBuilder.AddAttribute(321, "class", "dropdown-menu dropdown-menu-dark " + (lstKD != null ? ((lstKD.Count > 0) ? "" : "d-none") : "d-none"));
				if (lstKD != null && lstKD.Count > 0)
				{
					foreach (var p in lstKD)
					{
						// OnEdRelItmClick treats this id as a customer only if it starts with
						// "K-".
						var s = p.Id;
						kdBuilder.OpenElement(322, "li");
						kdBuilder.OpenElement(323, "a");
						kdBuilder.AddAttribute(324, "href", "javascript:void(0)");
						kdBuilder.AddAttribute(325, "class", "dropdown-item");
						kdBuilder.AddAttribute(326, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdRelItmClick(s)));
						kdBuilder.AddEventPreventDefaultAttribute(327, "onclick", true);
						kdBuilder.AddContent(328, p.Name);
						kdBuilder.CloseElement();
						kdBuilder.CloseElement();
					}
				}
				kdBuilder.CloseElement();
				kdBuilder.CloseElement();
				kdBuilder.CloseElement();
			};

			builder.OpenComponent<AuthorizeView>(303);
			builder.AddAttribute(304, "Roles", "CAdmin,CUser");
			builder.AddAttribute(305, "Authorized", kdSelect);
			builder.CloseComponent();

			builder.OpenElement(329, "div");
			builder.AddAttribute(330, "class", "form-flt");
			builder.OpenElement(331, "div");
			builder.AddAttribute(332, "class", "btn-group dropdown");
			builder.OpenElement(333, "button");
			builder.AddAttribute(334, "id", "rObjInp");
			builder.AddAttribute(335, "class", "btn dropdown-toggle");
			builder.AddAttribute(336, "type", "button");
			builder.AddAttribute(337, "data-bs-toggle", "dropdown");
			builder.AddAttribute(338, "data-bs-display", "static");
			builder.AddAttribute(339, "aria-expanded", "false");
			if (lstObj == null)
			{
				builder.AddMarkupContent(340, "<i>lade...</i>");
			}
			else
			{
				// Shows the picked object's onm, or str when onm is null. When oid is unset or not
				// found in lstObj it shows "[Keine Auswahl]" instead.
				var ed = (edItm.oid != null) ? lstObj.FirstOrDefault(p => p.id == edItm.oid) : null;
				if (ed != null)
				{
					builder.OpenElement(341, "p");
					builder.AddAttribute(342, "class", "mb-0 me-2  d-inline-flex");
					builder.AddContent(343, ed.onm != null ? ed.onm : ed.str);
					builder.CloseElement();
				}
				else
				{
					builder.AddMarkupContent(344, "<small class=\"me-2\">[Keine Auswahl]</small>");
				}
			}
			builder.CloseElement();
			builder.OpenElement(345, "ul");
			builder.AddAttribute(346, "class", "dropdown-menu dropdown-menu-dark");
			if (lstObj != null && lstObj.Count > 0)
			{
				foreach (var p in lstObj)
				{
					// OnEdRelItmClick takes this id as an object only if it starts with 'O'.
					var s = p.id;
					builder.OpenElement(347, "li");
					builder.OpenElement(348, "a");
					builder.AddAttribute(349, "href", "javascript:void(0)");
					builder.AddAttribute(350, "class", "dropdown-item");
					builder.AddAttribute(351, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdRelItmClick(s)));
					builder.AddContent(352, p.onm != null ? p.onm : p.str);
					builder.CloseElement();
					builder.CloseElement();
				}
			}
			builder.CloseElement();
			// ValidationMessage turns this expression into the field (edItm, "oid"). It matches
			// _ectx.Field("oid") only while edItm is the model _ectx was built on.
			Expression<Func<string>> forOid = () => edItm.oid;
			builder.OpenComponent<ValidationMessage<string>>(353);
			builder.AddAttribute(354, "For", forOid);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Opens the dialog for an existing feature or none. It resets modes and pages and lets the
		/// script switch the content view. It then loads the flora species filtered to two sid
		/// values and renders in the detail view with ViewDet Ktr.
		/// </summary>
		public async Task Show(FlaeGCl.Feature? ft = null)
		{
			// Resets the mode and page flags, so an existing area opens on the main page whatever
			// the last opening left behind.
			IsDetVw = false;
			IsNewMd = IsEditMd = false;
			edMd = EdMds.None;
			curPg = sbgPg = "";
			showDlg = true;
			edFt = ft;
			// The script gets the component reference along with the view name, so it can later
			// call OnBrowserBtn on this instance.
			await _js.InvokeVoidAsync("bfmap.ToggleContentView", "bffl", dnRef ??= DotNetObjectReference.Create(this));
			var flora = await _dts.GetSpeByKat(SPKat.Flora);
			lstArten = flora.Where(p => p.sid == "S24" || p.sid == "S95").ToList();
			// Overrides the IsDetVw reset above, so pga shows the editable species selector with
			// prv and nxt buttons.
			ViewDet = VwDet.Ktr;
			IsDetVw = true;
			StateHasChanged();
			
			_js.InvokeVoidAsync("bfswipe.RefreshFlHdSwiper");		
		}

		/// <summary>
		/// Opens the dialog in new mode for a freshly drawn feature. It builds the EditContext over
		/// the feature's properties, starts on sub-hst in flb mode and reads place data from sbd.
		/// It then loads either customers or objects in the background, depending on the user's
		/// role claims.
		/// </summary>
		public async Task ShowNew(FlaeGCl.Feature eFt, float[] _pt)
		{
			Console.WriteLine("In new FL MD");
			edFt = eFt;
			edItm = eFt.properties;
			IsNewMd = true;
			_ptc = _pt;
			_ectx = new EditContext(edItm);
			_emsg = new ValidationMessageStore(_ectx);
			edMd = EdMds.Flb;
			IsDetVw = true;
			showDlg = true;
			// From sub-hst, OnPageNext goes to the main page and a bare browser back closes to the
			// map.
			curPg = "sub-hst";
			if (eFt.properties.sbd != null)
			{
				// A non-null sbd must hold at least one entry; the first is read as JSON into a
				// Gmd.
				cGInf = JsonSerializer.Deserialize<Gmd>(eFt.properties.sbd[0]);
			}
			string? crl = null;
			if (_curUsr != null)
			{
				// A contact role ("C...") is looked for among all the user's role claims; without
				// one, crl stays null.
				var it = _curUsr.Claims.FirstOrDefault(p => p.Type == "role" && p.Value.StartsWith("C"));
				if (it != null)
				{
					crl = it.Value;
				}
			}

			await _js.InvokeVoidAsync("bfmap.ToggleContentView", "bffl", dnRef ??= DotNetObjectReference.Create(this));


			// With a role starting with C, customers are loaded and their objects follow per
			// chosen customer; otherwise all objects are loaded at once. Each load calls
			// StateHasChanged when done, so the dropdown replaces its loading hint.
			if(crl != null && crl.StartsWith("C"))
			{
				Task.Run(async () => {
					lstKD = await _dts.GetAllCts(new List<BFCType> { BFCType.Customer });
					StateHasChanged();
				});
			} else
			{
				Task.Run(async () => {
					lstObj = await _dts.GetBFObj();
					StateHasChanged();
				});
			}

			// Renders at once with the loading hints; the lists arrive later.
			StateHasChanged();
		}

		protected async override Task OnAfterRenderAsync(bool firstRender)
		{
		}

		/// <summary>
		/// Only clears showDlg. The mode and page fields keep their values until the next Show or
		/// ShowNew.
		/// </summary>
		public async Task Hide()
		{
			showDlg = false;
			StateHasChanged();
		}

		protected async Task OnPageHst()
		{
			curPg = "sub-hst";
		}

		/// <summary>
		/// Steps back one page: sub-pgb goes to sub-pga, and sub-pga goes to the main page. The
		/// main page and sub-hst leave curPg unchanged.
		/// </summary>
		protected async Task OnPagePrev()
		{
			if (curPg == "sub-pga")
			{
				curPg = "";
			}
			else if (curPg == "sub-pgb")
			{
				curPg = "sub-pga";
			}
			// The script gets "pga" for sub-pga, null for the main page, and "pgb" for any other
			// non-empty curPg.
			_js.InvokeVoidAsync("bfapp.SetHSubState", (curPg.Length > 0 ? (curPg == "sub-pga" ? "pga" : "pgb") : null));
		}

		/// <summary>
		/// The main page goes to sub-pga and sub-hst to the main page. On sub-pga, editing or
		/// creating toggles sbgPg, e.g. "" to pg1, then pg2, then pg1. Without those modes, sub-pga
		/// moves on to sub-pgb. On sub-pgb nothing changes.
		/// </summary>
		protected async Task OnPageNext()
		{
			if (curPg == "")
			{
				curPg = "sub-pga";
			}
			else if (curPg == "sub-hst")
			{
				curPg = "";
			}
			else if (curPg == "sub-pga")
			{
				if (IsEditMd || IsNewMd)
				{
					sbgPg = sbgPg == "pg1" ? "pg2" : "pg1";
				}
				else
				{
					curPg = "sub-pgb";
				}
			}
			// Null marks the main page, as in OnPagePrev.
			_js.InvokeVoidAsync("bfapp.SetHSubState", (curPg == "sub-pga" ? "pga" : curPg == "sub-pgb" ? "pgb" : null));
			StateHasChanged();
		}

		/// <summary>
		/// A null mode only re-renders. A mode leaves the detail view, enters edit mode and
		/// advances one page, e.g. from the main page to sub-pga, where the edit branch for that
		/// ViewDet renders.
		/// </summary>
		protected async Task OnEditStart(VwDet? md = null)
		{
			if (md != null)
			{
				IsDetVw = false;
				IsEditMd = true;
				ViewDet = md.Value;
				await OnPageNext();
			}

			StateHasChanged();
		}

		/// <summary>
		/// Leaving flb editing of an existing area only returns to the normal view. Anything else,
		/// including a new area, closes to the map through OnHDCancel.
		/// </summary>
		protected async Task OnHDCancelClick()
		{
			if (edMd == EdMds.Flb && !IsNewMd)			/* cancel edit of existing fl base data */
			{
				edMd = EdMds.None;
				StateHasChanged();
				return;
			}

			await OnHDCancel();
		}

		/// <summary>
		/// Returns to sub-pga and tells the script, but only when a mode is on. One flag is cleared
		/// per call, IsEditMd first, so with both set IsNewMd survives.
		/// </summary>
		protected void CancelEdit()
		{
			if (IsEditMd || IsNewMd)
			{
				curPg = "sub-pga";
				_js.InvokeVoidAsync("bfapp.SetHSubState", "pga");
				if (IsEditMd)
				{
					IsEditMd = false;
				} else
				{
					IsNewMd = false;
				}
				StateHasChanged();
			}
		}

		/// <summary>
		/// Closing is handed to the map script; showDlg is not changed here. brKey true, as from
		/// OnBrowserBtn, passes false as the second argument.
		/// </summary>
		protected async Task OnHDCancel(bool brKey = false)
		{
			Console.WriteLine("HD Cancel");
			_js.InvokeVoidAsync("bfmap.OnMapDropClick",true,!brKey);
		}

		/// <summary>
		/// Adds flb to the wrapper class, which shows the base-data grid, and on the main page
		/// changes the title to the flb text.
		/// </summary>
		protected async Task OnEditFlBDatClick()			/* edit fl base data */
		{
			edMd = EdMds.Flb;
			StateHasChanged();
		}

		/// <summary>
		/// Loads the catalogue for key "1" and shows it on sub-hst in msn mode. It then selects
		/// type 1 through OnMsnKatSelect, so the list shows entries whose low 10 bits are 1 and the
		/// toggle shows that type's text.
		/// </summary>
		protected async Task OnMsnPlanNeuClick()
		{
			lstMK = await _dts.GetMSKat("1");
			edMd = EdMds.Msn;
			curPg = "sub-hst";
			StateHasChanged();
			var ts = Zalbezo.Client.Data.BFCTypes.GetMSTypeTxt(1, 1);
			OnMsnKatSelect(1, ts);
		}

		/// <summary>
		/// Sets the type filter for the catalogue list and asks the script to show tx on the
		/// "mskat-dd" toggle. The list itself changes on the render Blazor runs after the click
		/// handler.
		/// </summary>
		protected async Task OnMsnKatSelect(int ikt, string tx)
		{
			mskSel = ikt;
			_js.InvokeVoidAsync("bfapp.bfCt.selectDropdownItm", "mskat-dd", tx);
		}

		/// <summary>
		/// A "K-" id, accepted only once customers are loaded, picks a customer. It clears the
		/// object choice, re-renders the object list as loading, then fetches that customer's
		/// objects, e.g. "K-17" gives GetBFObj(["17"]). An id starting with 'O' sets the object and
		/// clears its message. Any other id changes nothing.
		/// </summary>
		protected async Task OnEdRelItmClick(string ci)		/* flb for obj, kdpkt or from msns view */
		{
			if(lstKD != null && ci.StartsWith("K-"))		/* kding selected */
			{
				lstObj = null;
				edItm.oid = null;
				selKD = ci;
				StateHasChanged();
				lstObj = await _dts.GetBFObj(new string[] { ci.Substring(2) });
				StateHasChanged();
			}
			else if (ci.StartsWith('O'))
			{
				edItm.oid = ci;
				_emsg.Clear(_ectx.Field("oid"));
			}
		}

		/// <summary>
		/// Data annotations are checked first through _ectx; with a null edItm or failed validation
		/// nothing else happens. A missing oid then adds a field message and stops. Otherwise a new
		/// feature is assembled, sent as a one-feature collection, and on a non-null result the
		/// parent is told and the dialog closes.
		/// </summary>
		protected async Task OnEditOkClick()				/* ok click to save new/changes on pg1 */
		{
			if (edItm != null && _ectx.Validate())
			{
				if (edItm.oid == null)
				{
					// Validate counts messages from every store, so this message makes later
					// Validate calls fail until OnEdRelItmClick clears it on an object choice.
					_emsg.Add(_ectx.Field("oid"), "Objekt fehlt");
					return;
				} else {
				
					Console.WriteLine("Flae Validation ok - about to save");
					
					// Only the id, type, geometry with crs, chosen oid, fsz and point are carried
					// over; other properties of edItm are not copied into the saved feature.
					var mFt = new FlaeGCl.Feature();
					mFt.properties = new FlaeGCl.Properties();
					mFt.geometry = new FlaeGCl.Geometry();
					mFt.geometry.crs = new Crs();
					mFt.geometry.crs.properties = new Zalbezo.Shared.Gis.Properties();
					mFt.properties.oid = edItm.oid;
					mFt.id = edFt.id;
					mFt.type = edFt.type;
					mFt.geometry.type = edFt.geometry.type;
					mFt.geometry.coordinates = edFt.geometry.coordinates;
					mFt.geometry.crs.properties.name = edFt.geometry.crs.properties.name;
					mFt.geometry.crs.type = edFt.geometry.crs.type;
					mFt.properties.fsz = edFt.properties.fsz;
					// "F" with invariant culture gives two decimals and a dot separator, e.g. _ptc
					// {14.2857, 48.3} gives sbd ["14.29", "48.30"].
					mFt.properties.sbd = new string[] { _ptc[0].ToString("F", System.Globalization.CultureInfo.InvariantCulture), _ptc[1].ToString("F", System.Globalization.CultureInfo.InvariantCulture) };
					var newFl = await _dts.UpdKFlae(new FlaeGCl
					{
						type = "FeatureCollection",
						features = new[] { mFt }
					});
					// A null result means nothing was saved. In that case the parent is not told
					// and the dialog stays open; after a save it closes to the map.
					if(newFl != null)
					{
						OnFlChanged.InvokeAsync(newFl.features[0]);
						Console.WriteLine("sucessfully saved new fl");
						// Leaving new mode hides the OK button and the new-area form before the
						// map closes.
						IsNewMd = false;
						await OnHDCancel();
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without a feature, which Show can set to null, or when ExpFl returns null.
		/// The result is cast to byte[] and handed to webDownload with a name picked by mode: 1
		/// gives flaeExp.svg, 2 gives filename.pdf, 5 gives flaeExp.dxf.
		/// </summary>
		protected async Task OnExportClick(int imd)
		{
			if(edFt != null)
			{
				var retVl = await _dts.ExpFl(edFt.id, imd);
				if (retVl != null)
				{
					byte[] vl = (byte[])retVl;
					await _js.InvokeVoidAsync("bfapp.Main.webDownload",
													imd == 1 ? "flaeExp.svg" : imd<5 ? "filename.pdf" : "flaeExp.dxf",
													"application/octet-stream;base64",
													vl);
					Console.WriteLine("ExpF Success");
				}
			}
		}

		/// <summary>
		/// Called by the browser script through dnRef for back and sub-page navigation.
		/// </summary>
		[JSInvokable]
		public async Task OnBrowserBtn(string starg, string? ssb = null)
		{
			Console.WriteLine("Browser Btn " + starg + " curPg " + curPg + " sbpg " + ssb);
			// A browser back with no sub-page argument steps back one page: pgb goes to pga, and
			// pga goes to the main page. On the main page or sub-hst it closes to the map, and passing true
			// here keeps the second map argument false.
			if (ssb == null)		/* no parameter given, by defaut on nonsb pg is back to map without save */
			{
				if (curPg == "")
				{
					OnHDCancel(true);
					return;
				}
				else
				{
					if (curPg == "sub-pga")
					{
						curPg = "";
					}
					else if (curPg == "sub-pgb")
					{
						curPg = "sub-pga";
					}
					else OnHDCancel(true);
				}
			}
			else if (ssb.Length > 0)
			{
				// A non-empty argument jumps straight to that page, e.g. "pgb" gives sub-pgb. An
				// empty string leaves curPg as it is and only re-renders.
				curPg = "sub-" + ssb;
			}

			StateHasChanged();
		}

		/// <summary>
		/// Minimal model for the flb and detail EditForms; its single id carries no validation
		/// attributes here.
		/// </summary>
		protected class FlTstC
		{
			public int id { get; set; }
		}

		/// <summary>
		/// Selects what pga shows in the detail view (Ktr or other) and in edit mode (Fl, Ktr or
		/// other).
		/// </summary>
		protected enum VwDet { Fl, Msn, Ktr}
		/// <summary>
		/// None adds nothing to the wrapper class; Flb and Msn add "flb" and "msn", which the CSS
		/// and the pgh area react to.
		/// </summary>
		protected enum EdMds { None, Flb, Msn }
	}
}
