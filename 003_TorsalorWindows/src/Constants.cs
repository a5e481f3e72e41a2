/*
 * Holds compile-time settings shared by the Windows client: application and key names, sign-in
 * endpoints and client identifiers for three OAuth providers, the local redirect port, support
 * contact, OpenVPN file name and transport protocol, updater executable, two message codes,
 * default protocol and font size, plus the language enum. Because these are const, C# copies their
 * values into each using site at compile time, so code that uses them must be rebuilt to see a
 * change.
 */
namespace Torsalor.Windows
{
	internal static class Constants
	{
		public const string ApplicationName						= "PELDETO";
		public const string ApplicationKeyName					= "TORSALOR";
		public const string SubscribeUrl						= "https://portal.vpnvendor.example/register.php";
		public const string FacebookRedirectUrl					= "https://portal.vpnvendor.example/fbredirect.php";
		public const string FacebookOAuthUrl					= "https://www.facebook.com/v5.0/dialog/oauth";
		public const string FacebookAccessUrl					= "https://graph.facebook.com/oauth/access_token";
		public const string FacebookClientID					= "<facebook-client-id>";
		public const string FacebookSecret						= "<facebook-app-secret>";
		public const string GoogleOAuthUrl						= "https://accounts.google.com/o/oauth2/v2/auth";
		public const string GoogleClientID						= "<google-client-id>";
		public const string MicrosoftTenant						= "<microsoft-tenant-id>";
		public const string CommonTenant						= "common";
		public const string MicrosoftLoginUrl					= "https://login.microsoftonline.com/";
		/// <summary>
		/// The tenant segment is written into this literal directly, not built from
		/// MicrosoftLoginUrl and MicrosoftTenant, so editing those two leaves this URL unchanged.
		/// </summary>
		public const string MicrosoftOAuthUrl					= "https://login.microsoftonline.com/<microsoft-tenant-id>/oauth2/v2.0/authorize";
		public const string MicrosoftClientID					= "<microsoft-client-id>";
		public const int    RedirectPort						= 56743;
		public const string SupportEmail						= "support@vpnvendor.example";
		public const string OpenVPNConfigFile					= "config.ovpn";
		public const string OpenVPNProtocol						= "tcp";
		public const string AutoUpdaterExe						= "TorsalorUpdater.exe";

		/// <summary>
		/// TorsalorShow and TorsalorClose must keep distinct values so a receiver can tell the two
		/// requests apart.
		/// </summary>
		public const int TorsalorShow								= 0;
		public const int TorsalorClose								= 1;
		/// <summary>
		/// An enum member may be a const value because enum values are compile-time constants.
		/// </summary>
		public const PeldeTo.PeldeToProtocol DefaultProtocol	= PeldeTo.PeldeToProtocol.Automatic;
		public const double DefaultFontSize						= 12.0;
	}

	/// <summary>
	/// Automatic is first, value 0, so an unset TorsalorLanguage reads as Automatic.
	/// </summary>
	public enum TorsalorLanguage
	{
		Automatic,
		English,
		Dutch,
		German,
		French
	}
}
