namespace Torsalor.Clients
{
    /// <summary>
    /// Outcome of one API call. Success: Result is set. HasError: the server answered with an
    /// error body, held in Error. Neither: no usable reply came (refused, timed out).
    /// </summary>
    public class ClientResponse<TResult, TError>
    {
        public bool Success { get; set; }
        public bool HasError { get; set; }
        public TResult Result { get; set; }
        public TError Error { get; set; }
    }
}
