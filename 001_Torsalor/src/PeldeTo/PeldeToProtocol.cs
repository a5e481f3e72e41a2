namespace PeldeTo
{
	/// <summary>
	/// The protocol setting. Both run over OpenVPN; Shadowsocks only changes how the app guards
	/// the tunnel.
	/// </summary>
	public enum PeldeToProtocol
	{
		Automatic,
		Shadowsocks
	}
}
