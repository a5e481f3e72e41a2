namespace Torsalor.Models
{
    /// <summary>
    /// Reply to a sign-in: the token that later requests carry.
    /// </summary>
    public class LoginResponse
    {
        public string token { get; set; }
    }
}
