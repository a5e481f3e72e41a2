/*
 * Maps an API error body to a code, a message and untyped error items.
 */
namespace Torsalor.Models
{
    public class ErrorResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public object[] errors { get; set; }
        /// <summary>
        /// Code "401" with message "Unauthorized" gives "401 - Unauthorized", and a null part
        /// prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"{code} - {message}";
        }
    }
}
