/*
 * Carries one URL, the only payload of this response.
 */
namespace Torsalor.Models
{
    public sealed class AutoAuthUrlResponse
    {
        public string url { get; set; }
    }
}
