/*
 * Builds an email login body whose properties are set once in the constructor and cannot change
 * after.
 */
using Torsalor.Serialization;
using Newtonsoft.Json;
using System.Security;

namespace Torsalor.Models
{
    public class EmailLoginRequest
    {
        public string email { get; }

        /// <summary>
        /// The SecureString goes through SecurePasswordSerializer rather than default
        /// serialization, so the password's JSON form depends on that converter.
        /// </summary>
        [JsonConverter(typeof(SecurePasswordSerializer))]
        public SecureString password { get; }

        public EmailLoginRequest(string email, SecureString password)
        {
            this.email = email;
            this.password = password;
        }
    }
}
