/*
 * Two wheel kinds, Normal being zero and so the default.
 */
namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
	public enum DragonRunWheelType
	{
		Normal,
		Extra
	}
}
