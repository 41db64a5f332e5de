/*
 * Tracks whether the browser reports the client as online and lets the script layer push status
 * changes into this component. After each render, until the script first reports a status, Init
 * waits for the bfapp module and a complete document state, then gives the script a reference to
 * this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Client.Shared;

namespace Zalbezo.Client.Components;


public partial class INetConn : ComponentBase, IAsyncDisposable {
	[Inject] IJSRuntime _js { get; set; }

	public bool IsOnline { get; set; } = true;
	[Parameter] public RenderFragment? Online { get; set; }
	[Parameter] public RenderFragment? Offline { get; set; }
	[Parameter] public EventCallback<bool> ClientOnlineStatusChanged { get; set; }
	protected bool IsInit { get; set; }


	[JSInvokable("INetConn.StatusChanged")]
	public void OnConnectionStatusChanged(bool isOnl) {
		if (!IsInit) IsInit = true;
		// Only an actual change raises ClientOnlineStatusChanged and re-renders; a repeated report
		// of the same status does nothing.
		if (isOnl != IsOnline) {
			IsOnline = isOnl;
			ClientOnlineStatusChanged.InvokeAsync(IsOnline);
			Console.WriteLine("INetConn:: CLIENT connection changed");
			StateHasChanged();
		}
	}


	protected override async Task OnAfterRenderAsync(bool firstRender) {
		// Init is tried after every render, until script reports a status.
		if (!IsInit) {
			await Task.Run(async () => {
				await Init();
			});
		}
	}

	protected async Task Init() {
		var bfappLoaded=await MainLayout.JSModules.awaitModule(_js, "bfapp");
		var docState = await _js.InvokeAsync<string>("getState");
		if (bfappLoaded && !IsInit && docState == "complete") {
			_js.InvokeVoidAsync("bfapp.NetConn.Init", DotNetObjectReference.Create(this));
		}
	}


	/// <summary>
	/// The script side is disposed only if it has reported a status at least once.
	/// </summary>
	public async ValueTask DisposeAsync() {
		if (IsInit) {
			await _js.InvokeVoidAsync("bfapp.NetConn.Dispose");
		}
	}

}
