/*
 * Plan and grade states; Unknown comes first in each, making it the default.
 */
namespace Torsalor.Windows.Models
{
	public enum PlanStatus
	{
		Unknown,
		Pending,
		Active,
		Suspended,
		Incomplete
	}

	public enum Grade
	{
		Unknown,
		Bad,
		OK,
		Good
	}
}
