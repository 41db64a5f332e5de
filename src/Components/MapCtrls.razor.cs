/*
 * Stores a selected option number, starting at 1, and rerenders when SetOpts changes it.
 */
using Microsoft.AspNetCore.Components;
using Zalbezo.Client.Shared;
using System.Threading.Tasks;
using Zalbezo.Client.Components;
using System.ComponentModel.Design;
using Zalbezo.Client.Pages;

namespace Zalbezo.Client.Components
{
	public partial class MapCtrls
	{
		[CascadingParameter]
		public MainLayout _main { get; set; }

		protected int Opts { get; set; } = 1;

		public async Task SetOpts(int opt)
		{
			Opts = opt;
			// Rerenders even when another component calls SetOpts.
			StateHasChanged();
		}

	}

}
