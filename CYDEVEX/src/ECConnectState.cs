namespace CYDEVEXDemo_CSharp
{
    /// <summary>
    /// Why the connection to the IM service failed or ended.
    /// </summary>
    public enum ECConnectStateCode
    {
        ECConnectStateError_Failed,
        ECConnectStateError_Replaced
    }

    /// <summary>
    /// A failed or ended connection: its kind and the reason code (see <see cref="CCErrorCode"/>).
    /// </summary>
    public class ECConnectState
    {
        public ECConnectStateCode code;
        public int reason;
    }
}
