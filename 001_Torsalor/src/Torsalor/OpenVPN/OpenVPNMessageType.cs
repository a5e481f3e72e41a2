namespace Torsalor.OpenVPN
{
    /// <summary>
    /// The management line's prefix without '>'; the first member is what unknown prefixes give.
    /// </summary>
    public enum OpenVPNMessageType
    {
        Unknown,
        Hold,
        Password,
        State
    }
}
