/*
 * Blazor rating control offering points 1 to NumPts; it reports the chosen value to the parent
 * through ValChanged, sending 0 for no value.
 */
using Microsoft.AspNetCore.Components;

namespace Zalbezo.Client.Components
{
    public partial class RateCt : ComponentBase
    {
        [Parameter]
        public int NumPts { get; set; }
        [Parameter]
        public int? Val { get; set; } = null;

        [Parameter]
        public EventCallback<int> ValChanged { get; set; }

        private List<int> ivls { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // ivls stays null when NumPts is zero or negative, and later NumPts changes don't
            // rebuild it.
            if (NumPts > 0)
            {
                ivls = new();
                for (int i = 1; i <= NumPts; i++)
                {
                    ivls.Add(i);
                }
            }

        }
        protected async Task ToggleVal(int i)
        {
            // Clicking the current value lowers it by one, e.g. Val 3 clicked at 3 becomes 2; a
            // null Val never matches.
            if (Val == i)
            {
                Val = Val - 1;
            }
            else
            {
                Val = i;
            }

            _ = ValChanged.InvokeAsync(Val != null ? Val.Value : 0);
            StateHasChanged();
        }
    }

    
}
