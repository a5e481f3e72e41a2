/*
 * Carries the access token returned from a Facebook token exchange.
 */
namespace Torsalor.Models
{
    public class FacebookTokenResponse
    {
        public string access_token { get; set; }
    }
}
