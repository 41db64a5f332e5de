using Microsoft.AspNetCore.Components;

namespace Zalbezo.Client.Components;

public partial class BFCts : ComponentBase
{
    #region Datas

    protected EdMds edMd;
    protected EdMds sbeMd;
    /// <summary>
    /// Nullable, so check for null before showing a message.
    /// </summary>
    protected DlgAlert? Alert;
    protected bool resSel;

    #endregion
}
