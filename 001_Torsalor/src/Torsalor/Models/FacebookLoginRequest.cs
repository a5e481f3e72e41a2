/*
 * Builds a login body that carries one Facebook secure token, which is fixed once the constructor
 * runs.
 */
using Torsalor.Serialization;
using Newtonsoft.Json;
using System.Security;

namespace Torsalor.Models
{
    public class FacebookLoginRequest
    {
        public string secure_token { get; }

        public FacebookLoginRequest(string secure_token)
        {
            this.secure_token = secure_token;
        }
    }
}
