namespace BaseData
{
    /// <summary>
    /// How this client reaches the internet.
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// Its own internet access; it may also serve the LAN as the workstation.
        /// </summary>
        Client = 0,
        /// <summary>
        /// Through a workstation's address, used as the HTTP proxy (company users only).
        /// </summary>
        WorkStation = 1
    }
}
