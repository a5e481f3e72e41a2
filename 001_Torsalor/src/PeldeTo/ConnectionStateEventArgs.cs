/*
 * Immutable record of a connection state change with its error code, extended error code and
 * message; the constructor is internal, so only this assembly creates it.
 */
namespace PeldeTo
{
	public sealed class ConnectionStateEventArgs
	{
		public int State { get; }
		public int ErrorCode { get; }
		public int ExtendedErrorCode { get; }
		public string ErrorMessage { get; }
		
#pragma warning disable IDE1006 // Naming Styles
		internal ConnectionStateEventArgs(int state, int errorCode, int extendedErrorCode, string errorMessage)
#pragma warning restore IDE1006 // Naming Styles
		{
			State = state;
			ErrorCode = errorCode;
			ExtendedErrorCode = extendedErrorCode;
			ErrorMessage = errorMessage;
		}
	}
}
