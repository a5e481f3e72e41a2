namespace Torsalor.Windows.Credentials
{
    /// <summary>
    /// Specifies the credential type.
    /// </summary>
    public enum CredentialType : uint
    {
        /// <summary>
        /// No credential type specified.
        /// </summary>
        None = 0,
        /// <summary>
        /// The credential is a generic credential. The credential will not be used by any particular authentication package. The credential will be stored securely but has no other significant characteristics.
        /// </summary>
        Generic = 1,
        /// <summary>
        /// The credential is a password credential and is specific to Microsoft's authentication packages. The NTLM, Kerberos, and Negotiate authentication packages will automatically use this credential when connecting to the named target.
        /// </summary>
        DomainPassword = 2,
        /// <summary>
        /// The credential is a certificate credential and is specific to Microsoft's authentication packages. The NTLM, Kerberos, and Negotiate authentication packages will automatically use this credential when connecting to the named target.
        /// </summary>
        DomainCertificate = 3,
        /// <summary>
        /// The credential is a password credential and is specific to Microsoft's authentication packages. The NTLM, Kerberos, and Negotiate authentication packages will automatically use this credential when connecting to the named target.
        /// </summary>
        DomainVisiblePassword = 4,
    }

    /// <summary>
    /// Defines the persistance mode for a username and password.
    /// </summary>
    public enum PersistanceType : uint
    {
        /// <summary>
        /// The credentials are persisted for the current logon session. The credentials will not be saved for future logon sessions.
        /// </summary>
        Session         = 1,
        /// <summary>
        /// The credentials are persisted for all future logon sessions on the local computer.
        /// They will be visible to the user in the Control Panel and will be available to applications
        /// that make the appropriate API call to query credentials. This persistence type can be changed
        /// by the user or an application.
        /// </summary>
        LocalComputer   = 2,
        /// <summary>
        /// The credentials are persisted for all future logon sessions, including during logon.
        /// Persistence to a network server is only applicable if such a server exists.
        /// </summary>
        Enterprise      = 3
    }
}
