/*
 * Builds an OAuth login body from an authorisation code and the redirect URI used with it.
 */
namespace Torsalor.Models
{
    public class OAuthLoginRequest
    {
        public string code { get; set; }
        public string redirect_uri { get; set; }
        public OAuthLoginRequest(string code, string redirect_uri)
        {
            this.code = code;
            this.redirect_uri = redirect_uri;
        }
    }
}
