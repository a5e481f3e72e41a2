/*
 * Fixed server categories; Any is zero, the default for an unset value.
 */
namespace Torsalor.Windows.Enums
{
	public enum ServerType
	{
		Any		= 0,
		B2B		= 1,
		P2P		= 2,
		Streaming = 3
	}
}
