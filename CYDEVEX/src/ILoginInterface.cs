namespace CYDEVEXDemo_CSharp
{
    /// <summary>
    /// Receives the state of the connection to the IM service.
    /// </summary>
    public interface ILoginInterface
    {
        /// <summary>Logged in (also after a lost connection came back).</summary>
        void onConnected();

        /// <summary>The login failed, the connection was lost, or the user logged in elsewhere.</summary>
        void onConnectError(ECConnectState reason);
    }
}
