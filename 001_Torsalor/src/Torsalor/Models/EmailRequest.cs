/*
 * Builds a request body holding one email address, set only at construction.
 */
namespace Torsalor.Models
{
    public class EmailRequest
    {
        public string email { get; }
        public EmailRequest(string email)
        {
            this.email = email;
        }
    }
}
