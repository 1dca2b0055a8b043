using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
	/// <summary>
	/// Dice view driven by a value already decided elsewhere. The value is only displayed here,
	/// never rolled.
	/// </summary>
	public interface IDiceController
    {
        /// <summary>
        /// Drop a dice with given value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        Task DropAsync(int value);

        /// <summary>
        /// Hide a dice
        /// </summary>
        void Hide();
    }
}
