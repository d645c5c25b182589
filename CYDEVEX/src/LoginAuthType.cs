namespace CYDEVEXDemo_CSharp
{
    /// <summary>
    /// How the IM service checks a login.
    /// </summary>
    public enum LoginAuthType
    {
        /// <summary>By the app's key and token and the user name.</summary>
        LoginAuthType_NormalAuth = 1
    }
}
