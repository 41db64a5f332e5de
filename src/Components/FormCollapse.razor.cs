/*
 * Code-behind for a collapsible form section that shows optional fields as a checkable menu and
 * passes delete and add clicks up to its parent. Each menu checkbox change writes the new state
 * into the shared FCEditField object, then raises OnFieldChange with that same key-value pair, so
 * the parent receives the already changed field.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Client.Shared;
using Zalbezo.Shared;

namespace Zalbezo.Client.Components;

public partial class FormCollapse : ComponentBase {

	[Parameter] public RenderFragment? ChildContent { get; set; }

	[Parameter] public string? CollapseId { get; set; }
	[Parameter] public int? Pos { get; set; }
	[Parameter] public IEnumerable<KeyValuePair<string, FCEditField>>? OptFields { get; set; }
	[Parameter] public bool ShowDel { get; set; }
	[Parameter] public bool ShowAdd { get; set; }

	[Parameter] public EventCallback<KeyValuePair<string, FCEditField>> OnFieldChange { get; set; }
	[Parameter] public EventCallback OnDeleteClick { get; set; }
	[Parameter] public EventCallback OnAddClick { get; set; }


	public class FCEditField {
		public string txt { get; set; }= "";
		public bool Enabled { get; set; } = true;
		public bool Checked { get; set; } = true;
		public int? sbidx { get; set; }
		public string? scp { get; set; }
        /// <summary>
        /// A field shows only when it is both enabled and checked, so an enabled but unchecked
        /// field stays hidden.
        /// </summary>
        public bool Show => Enabled && Checked;
    }

	[Parameter] public string? HeadText { get; set; } = "";
	public bool bPin { get; set; } = false;


	protected override async Task OnParametersSetAsync() {
	}


//------------------------
	protected async Task OnToggleLink() {

	}

	protected async Task OnMenuCheckChanged(ChangeEventArgs e, KeyValuePair<string, FCEditField> itc) {
		Console.WriteLine("in check change " + itc.Key + " " + Convert.ToBoolean(e.Value) + " " + (itc.Value.sbidx==null ? "" : itc.Value.sbidx.ToString()));
		// FCEditField is a reference type, so this change is already visible through OptFields
		// before the parent is notified.
		itc.Value.Checked = Convert.ToBoolean(e.Value);
		OnFieldChange.InvokeAsync(itc);
	}
	protected async Task OnMenuDeleteClick() {
		OnDeleteClick.InvokeAsync();
	}
	protected async Task OnAddNewClicked() {
		OnAddClick.InvokeAsync();
	}



}
