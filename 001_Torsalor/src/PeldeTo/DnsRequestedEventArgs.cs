/*
 * Handlers set primary and alternative DNS addresses; only this assembly reads them back.
 */
using System.Net;

namespace PeldeTo
{
	public sealed class DnsRequestedEventArgs
	{
		public IPAddress Primary { internal get; set; }
		public IPAddress Alternative { internal get; set; }
	}
}
