using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Client.Components;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
namespace Zalbezo.Client.Pages
{
    [RouteAttribute("/About")]
    public partial class About
    {
        [Inject]
        private AuthenticationStateProvider authState { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        protected ClaimsPrincipal User { get; set; }
        protected override async Task OnAfterRenderAsync(bool firstRender) { }
        private string smd = "";
        protected override async Task OnParametersSetAsync()
        {
            var authS = await authState.GetAuthenticationStateAsync();
            // User stays null until this await completes, which is why the markup checks it before
            // listing claims.
            User = authS.User;
            var tstClm = User.Claims.FirstOrDefault(p => p.Type == "sop");
            if (tstClm != null && tstClm.Value.Length > 0)
            {
                int uTyp = 0;
                // The "sop" claim is read as hexadecimal, so "1A" gives 26; an unparsable value
                // leaves smd empty and no usage model is shown.
                if (Int32.TryParse(tstClm.Value, System.Globalization.NumberStyles.HexNumber, null, out uTyp))
                {
                    var bfOpt = new Zalbezo.Shared.BFCSOpt(uTyp);
                    if (bfOpt.usm == Zalbezo.Shared.BFCSOpt.UsM.UsmRennorelBasic)
                    {
                        smd = "medium usage model (#2)";
                    }
                }
            }
        }
    }
}
