/*
 * Renders the results side panel: a header area whose content depends on the user's sign-in state
 * and roles, a debug button bar for signed-in users, a results list and a footer. The markup is
 * built by hand in BuildRenderTree, and each AuthorizeView section gets a local RenderFragment.
 * The debug buttons report back to the parent through OnMapResDbgBtnClick. Inline script links
 * switch between the header view and the results list by toggling CSS classes on the #rbox
 * element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.ComponentModel.Design;
using static System.Net.WebRequestMethods;
using System.Collections;
using static Zalbezo.Client.Pages.Index;
using Zalbezo.Client.Shared;

namespace Zalbezo.Client.Components
{
	public class ResBox : ComponentBase
	{
		/// <summary>
		/// Cascaded from an enclosing layout; here it is read only for its CCd value in the
		/// greeting, and the ?. there allows it to be absent.
		/// </summary>
		[CascadingParameter]
		protected MainLayout _Layout { get; set; }

		/// <summary>
		/// Cascaded result trees; in this component they are only checked for presence in the init
		/// log line.
		/// </summary>
		[CascadingParameter]
		protected IList<BFWTree>? fltRes { get; set; }

		/// <summary>
		/// Raised by the debug buttons, with 2 from the "fld" button and 1 from the "trd" button;
		/// the parent decides what each number opens.
		/// </summary>
		[Parameter]
		public EventCallback<int> OnMapResDbgBtnClick { get; set; }

		[Parameter]
		public bool showDrop { get; set; }

		[Inject]
		private NavigationManager NavMan { get; set; }

		[Inject]
		private IJSRuntime _js { get; set; }
		  
		/// <summary>
		/// Writes to the console whether fltRes was cascaded in when the component is first
		/// initialized.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{   
			Console.WriteLine("init ResBox " + (fltRes!=null ? "fltRes present" : "noRes found!!"));
	          
		}         

		protected async Task TstFlaeDlgShow()
		{		
			OnMapResDbgBtnClick.InvokeAsync(2); 
		} 

		protected async Task TstTreeDlgShow()
		{			
			OnMapResDbgBtnClick.InvokeAsync(1);
		}
		
		/// <summary>
		/// Extra CSS class for the authorizing placeholder: empty at first, then "fn" once FTxtTO
		/// has run.
		/// </summary>
		protected string fnCl { get; set; } = "";

		/// <summary>
		/// Waits 5 ms, then sets fnCl and asks for a re-render, so the placeholder is painted first
		/// with class "fntx " and then with "fntx fn". It is started from the authorizing fragment,
		/// so it runs again each time that fragment renders.
		/// </summary>
		protected async Task FTxtTO()
		{			 
			await Task.Delay(5);
			fnCl = "fn";
			StateHasChanged();			
		}

		/// <summary>
		/// Sequence numbers are fixed per source position so the renderer can diff one render
		/// against the next. They rise in source order across the outer tree and the local
		/// fragments. That is why the outer builder jumps from 16 to 28 to 32 and from 43 to 61:
		/// the skipped numbers belong to the fragments.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Card shown in the signed-in view to users holding any of the staff roles listed at
			// the first inner AuthorizeView.
			RenderFragment<AuthenticationState> contactCard = state => card =>
				card.AddMarkupContent(22, "<div class=\"card\" style=\"height:6rem;flex: 1 0 40%;\"><div class=\"card-body\" style=\"background-color: rgba(234,236,238,.6);\"><a href=\"javascript:void\" class=\"d-flex justify-content-start align-items-center\"><i class=\"bi bi-people fs-1\"></i><div style=\"margin-left:1.2rem;\">Kontaktverwaltung</div></a></div></div>");

			RenderFragment<AuthenticationState> adminCard = state => card =>
				card.AddMarkupContent(27, "<div class=\"card w-100 align-self-start\"><div class=\"card-body\"><div class=\"d-flex flex-grow-1 flex-wrap\" style=\"column-gap:5%;\"><a href=\"Help\" style=\"flex:1 1 10rem\">Project Doc / Help</a><a href=\"Identity/Account/Manage/BFManage\" style=\"flex:1 1 10rem\">manage accounts</a></div></div></div>");

			// Signed-in content with two nested AuthorizeViews: the first accepts any role in its
			// comma-separated list, the second only BFAdm. A user with roles of both kinds sees
			// both cards.
			RenderFragment<AuthenticationState> authorized = state => content =>
			{
				content.OpenElement(17, "div");
				content.AddAttribute(18, "class", "d-flex flex-grow-1");
				content.OpenComponent<AuthorizeView>(19);
				content.AddAttribute(20, "Roles", "CAdmin,GAdmin,PAdmin,CUser,GUser,PUser");
				content.AddAttribute(21, "Authorized", contactCard);
				content.CloseComponent();
				content.AddMarkupContent(23, "\r\n\t\t\t\t\t\t\t\t\t");
				content.OpenComponent<AuthorizeView>(24);
				content.AddAttribute(25, "Roles", "BFAdm");
				content.AddAttribute(26, "Authorized", adminCard);
				content.CloseComponent();
				content.CloseElement();
			};

			// Shown while the authentication state is still being resolved; unlike the other
			// fragments it receives no state.
			RenderFragment authorizing = content =>
			{
				// Started without awaiting, so this render goes on with the current fnCl and the
				// class change appears on a later render.
				FTxtTO();
				content.OpenElement(29, "div");
				content.AddAttribute(30, "class", "fntx " + fnCl);
				content.AddMarkupContent(31, "<div style=\"color:var(--bs-gray-500)\">auth check</div>");
				content.CloseElement();
			};

			// Greeting for visitors who are not signed in; the layout's CCd text, when present,
			// follows the welcome sentence directly with no separator.
			RenderFragment<AuthenticationState> notAuthorized = state => content =>
			{
				content.OpenElement(33, "div");
				content.AddAttribute(34, "class", "flex-grow-1");
				content.OpenElement(35, "div");
				content.AddAttribute(36, "class", "fs-3 text-black-50");
				content.AddContent(37, "Willkommen bei baumfinder.");
				content.AddContent(38, _Layout?.CCd);
				content.CloseElement();
				content.AddMarkupContent(39, "\r\n\t\t\t\t\t\t\t\t\t\t");
				content.AddMarkupContent(40, "<div class=\"px-1\"><div class=\"d-flex mb-2\"><div class=\"d-flex\" style=\"margin-right:.75rem;color:var(--bs-gray-600);\"><i class=\"bi bi-info-circle-fill d-flex\" style=\"font-size:3rem;\"></i></div><div><div>Die neue Version von arborsite.example wird gerade für die Präsentation von öffentlichen Inhalten vorbereitet.</div><div>Verwendung derzeit ausschließlich für angemeldete Benutzer</div></div></div>\r\n\t\t\t\t\t\t\t\t\t\t\t<p>Bitte haben Sie noch etwas Geduld und bleiben Sie dran!</p></div>");
				content.CloseElement();
			};

			// Debug bar shown to any signed-in user, because its AuthorizeView sets no roles.
			RenderFragment<AuthenticationState> debugBar = state => content =>
			{
				content.OpenElement(44, "div");
				content.AddAttribute(45, "style", "flex:0 0 3.8rem;");
				content.OpenElement(46, "div");
				content.AddAttribute(47, "class", "btn-group");
				content.OpenElement(48, "button");
				content.AddAttribute(49, "class", "btn btn-secondary");
				content.AddAttribute(50, "type", "button");
				// Creating the callback with this as receiver makes the component re-render after
				// the handler completes.
				content.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TstFlaeDlgShow));
				content.AddContent(52, "fld");
				content.CloseElement();
				content.AddMarkupContent(53, "\r\n\t\t\t\t\t\t\t\t\t\t");
				content.OpenElement(54, "button");
				content.AddAttribute(55, "class", "btn btn-secondary");
				content.AddAttribute(56, "type", "button");
				content.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TstTreeDlgShow));
				content.AddContent(58, "trd");
				content.CloseElement();
				content.CloseElement();
				content.AddMarkupContent(59, "\r\n\t\t\t\t\t\t\t\t\t");
				// The goto link adds class spg to the enclosing #rbox in the browser only. The
				// back link in the results markup removes it again, so the two switch views
				// without a Blazor render.
				content.AddMarkupContent(60, "<div class=\"col d-flex justify-content-end\"><div><a href=\"javascript:void(0)\" onclick=\"(function(){var el=event.srcElement.closest('#rbox');el.classList.add('spg');})()\">goto</a></div></div>");
				content.CloseElement();
			};

			// #rbox wraps .cwrp, which holds the .pgmain header area and the .pglst results list,
			// followed by the #ftr footer.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "id", "rbox");
			builder.AddAttribute(2, "class", "ms-0");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "container-fluid");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "d-block h-100");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "cwrp");
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "pgmain");
			builder.AddAttribute(11, "style");
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "d-flex flex-column h-100");
			builder.AddAttribute(14, "style", "padding:.4rem .65rem .2rem .65rem;");
			// With no Roles attribute this AuthorizeView only checks that the user is signed in;
			// role filtering happens inside the authorized fragment.
			builder.OpenComponent<AuthorizeView>(15);
			builder.AddAttribute(16, "Authorized", authorized);
			builder.AddAttribute(28, "Authorizing", authorizing);
			builder.AddAttribute(32, "NotAuthorized", notAuthorized);
			builder.CloseComponent();
			builder.AddMarkupContent(41, "\r\n\t\t\t\t\t\t");
			builder.OpenComponent<AuthorizeView>(42);
			builder.AddAttribute(43, "Authorized", debugBar);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(61, "\r\n\t\t\t\t");
			// Static results panel. Its close icon removes rbx from the nearest .fs-map.rbx
			// ancestor, and its back link removes the spg class that goto set. Blazor compares
			// each render with its previous render tree, not with the DOM, so these script-made
			// class changes last across re-renders as long as the rendered class values stay the
			// same.
			builder.AddMarkupContent(62, "<div class=\"pglst\" style=\"flex-direction:column;display: flex;justify-content: space-between;\"><div class=\"pg-bdy\"><div class=\"row w-100 m-0 justify-content-between flex-nowrap\"><div class=\"d-flex justify-content-between\"><div style=\"font-style:oblique;padding-top:.1rem;\">aktuelle Ergebnisse:</div>\r\n\t\t\t\t\t\t\t\t<div><i class=\"bi bi-bounding-box-circles\"></i>&nbsp;4\r\n\t\t\t\t\t\t\t\t\t<i class=\"bi bi-tree\"></i>&nbsp;63\r\n\t\t\t\t\t\t\t\t</div></div>\r\n\t\t\t\t\t\t\t<div class=\"col-auto\"><a href=\"javascript:void(0)\" onclick=\"(function(){var el=event.srcElement.closest('.fs-map.rbx');el.classList.remove('rbx');})()\"><i class=\"bi bi-x-circle-fill fs-4\"></i></a></div></div>\r\n\r\n\t\t\t\t\t\t<ul class=\"nav nav-tabs\"><li class=\"nav-item\"><a href=\"javascript:void(0)\" class=\"nav-link\">Kunden/Objekte</a></li>\r\n\t\t\t\t\t\t\t<li class=\"nav-item\"><a href=\"javascript:void(0)\" class=\"nav-link active\">Flächen</a></li>\r\n\t\t\t\t\t\t\t<li class=\"nav-item\"><a href=\"javascript:void(0)\" class=\"nav-link\">Bäume</a></li></ul>\r\n\r\n\t\t\t\t\t\t<div class=\"container-fluid\" style=\"padding:.2rem\"><div class=\"list-group-item\">&lsqb;blazor item paging here&rsqb;</div></div></div>\r\n\t\t\t\t\t<div style=\"text-align: end;padding: .2rem .8rem;\"><a href=\"javascript:void(0)\" onclick=\"(function(){var el=event.srcElement.closest('#rbox');el.classList.remove('spg');})()\">back</a></div></div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(63, "\r\n\t\t");
			builder.AddMarkupContent(64, "<div id=\"ftr\"><div>arborsite.example &copy; 2024</div></div>");
			builder.CloseElement();
			builder.CloseElement();
		}

	}
}
