namespace Zalbezo.Client.Service;
/// <summary>
/// Behandlung des Eräignis von Status Change
/// </summary>
public class NetInfEventArgs : EventArgs
{
    public NetInfEventArgs(bool isOnl)
    {
        // Carries the state current at the time the event was raised; it is settable, so a handler
        // can change it.
        IsOnl = isOnl;
    }
    /// <summary>
    /// Zeige an, dass der Dienst online ist.
    /// </summary>
    public bool IsOnl { get; set; }
}
