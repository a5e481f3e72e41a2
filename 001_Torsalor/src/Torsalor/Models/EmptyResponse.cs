/*
 * Has no members, for responses whose body carries nothing the caller reads.
 */
namespace Torsalor.Models
{
    public class EmptyResponse
    {
    }
}
