/*
 * Lets an event handler supply credentials that only this assembly can read.
 */
using System.Net;

namespace PeldeTo
{
	public sealed class CredentialsEventArgs
	{
		public NetworkCredential Credentials { internal get; set; }
	}
}
