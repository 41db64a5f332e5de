namespace Zalbezo.Client.Service;

/// <summary>
/// Implementation des Dienstes für die Erfassung von Netzzustand
/// </summary>
public class NetInf : INetInf
{
    /// <summary>
    /// Starts as true, so IsOnline reports online until the first ChangeState call says otherwise.
    /// </summary>
    private bool onl { get; set; } = true;

    public NetInf() { }
    /// <summary>
    /// Das Ereignis erzeugen, wenn eine Statusänderung registriert wird
    /// </summary>
    public event EventHandler<NetInfEventArgs> StateChanged;

    /// <summary>
    /// Der Netzstatus ist online
    /// </summary>
    public bool IsOnline
    {
        get { return onl; }
    }

    /// <summary>
    /// Zustandsänderung von Mobile Blazor
    /// </summary>
    /// <param name="online">true/false</param>
    public void ChangeState(bool online)
    {
        onl = online;
        // Raised on every call, even when the value is unchanged, so subscribers may see repeated
        // identical states.
        OnNetStateChanged(new NetInfEventArgs(onl));
    }

    /// <summary>
    /// Zustandsänderung an abhängige Klassen weitergeben
    /// </summary>
    /// <param name="e">Ereignisdaten mit dem neuen Status</param>
    protected virtual void OnNetStateChanged(NetInfEventArgs e)
    {
        // With no subscribers the event is null and nothing is raised.
        StateChanged?.Invoke(this, e);
    }
}
