/*
 * Two dialog outcomes; Primary is zero, so it is the default.
 */
namespace Torsalor.Windows.Models
{
	public enum DialogModelResult
	{
		Primary,
		Secondary
	}
}
