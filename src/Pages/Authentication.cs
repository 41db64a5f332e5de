/*
 * Routes /authentication/{action} and binds the segment to Action; whenever parameters change it
 * resets its error boundary so a new action does not keep showing an earlier error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
namespace Zalbezo.Client.Pages
{
    [Route("/authentication/{action}")]
    public partial class Authentication
    {
        [Parameter]
        public string Action { get; set; }
        private ErrorBoundary ErrBound { get; set; }

        protected override void OnParametersSet()
        {
            // The null-conditional skips recovery until the boundary reference has been assigned.
            ErrBound?.Recover();
        }

        [Inject]
        private NavigationManager navMan { get; set; }

        private string strLogoutSuccess = "Logout von Sitzung erfolgreich!";
    }
}
