/*
 * Builds a login body that sends one identity token, which the constructor sets.
 */
namespace Torsalor.Models
{
    public class IdTokenLoginRequest
    {
        public string identity_token { get; set; }
        public IdTokenLoginRequest(string token)
        {
            identity_token = token;
        }
    }
}
