/*
 * Declares a Blazor component's state: a list, a validation summary and a current item, each
 * created empty rather than null.
 */
namespace Zalbezo.Client.Components
{
  using System.Collections.Generic;
  using Microsoft.AspNetCore.Components;
  using Zalbezo.Client.Data;
  using Zalbezo.Shared.BKat;

  public partial class BFTimeLine : ComponentBase
  {
    protected IList<BFCont> edMALst = new List<BFCont>();
    protected TimeLnValidation valSum = new();
    protected BFTLnItemEx curItem = new();
  }
}
