using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
	/// <summary>
	/// Board win indication anim provider
	/// </summary>
    public interface IDanceBoardWinIndicationProvider
    {
		/// <summary>
		/// Get win indication
		/// </summary>
		/// <param name="type"></param>
		/// <param name="isUpgraded"></param>
		/// <returns></returns>
        AbstractIntervalAction GetWinAction(DanceBoardFeatureType type, bool isUpgraded);
    }
}
