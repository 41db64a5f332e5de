/*
 * Shows page text based on the signed-in user's claims. Each time parameters are set, it fetches
 * the current authentication state and looks up the "sop" claim. When that value parses, it builds
 * a Zalbezo.Shared.BFCSOpt, and that object's usm value decides whether usmText gets a usage-model
 * description.
 */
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
    [Route("/About")]
    public partial class About
    {
        [Inject]
        private AuthenticationStateProvider authState { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Holds the principal from the latest authentication-state lookup; it stays null until
        /// OnParametersSetAsync has completed once.
        /// </summary>
        protected ClaimsPrincipal User { get; set; }
        protected override async Task OnAfterRenderAsync(bool firstRender) { }
        private string usmText = "";
        protected override async Task OnParametersSetAsync()
        {
            var authS = await authState.GetAuthenticationStateAsync();
            User = authS.User;
            // Only the first claim of type "sop" is used; a missing or empty value skips the
            // lookup.
            var sopClaim = User.Claims.FirstOrDefault(p => p.Type == "sop");
            if (sopClaim != null && sopClaim.Value.Length > 0)
            {
                int sopVal = 0;
                // The "sop" claim is read as hexadecimal, so "1A" gives 26; an unparsable value
                // leaves usmText empty and no usage model is shown.
                if (Int32.TryParse(sopClaim.Value, System.Globalization.NumberStyles.HexNumber, null, out sopVal))
                {
                    var bfOpt = new Zalbezo.Shared.BFCSOpt(sopVal);
                    if (bfOpt.usm == Zalbezo.Shared.BFCSOpt.UsM.UsmRennorelBasic)
                    {
                        usmText = "medium usage model (#2)";
                    }
                }
            }
        }
    }
}
