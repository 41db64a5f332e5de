/*
 * Contract exposing an online flag, a state-setting method and a StateChanged event.
 */
namespace Zalbezo.Client.Service
{
    public interface INetInf
    {
        event EventHandler<NetInfEventArgs> StateChanged;
         
        bool IsOnline { get;  }

        void ChangeState(bool bonl);
    }
}
