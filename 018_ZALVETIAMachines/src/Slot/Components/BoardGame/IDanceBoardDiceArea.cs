using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
	/// <summary>
	/// Dice area shown between turns. TDice is left open so each game can supply its own dice
	/// behaviour, such as an IDiceController.
	/// </summary>
	public interface IDanceBoardDiceArea<TDice>
    {
        /// <summary>
        /// Dice behaviour controller
        /// </summary>
        TDice Dice { get; }

        /// <summary>
        /// Show dice
        /// </summary>
        /// <returns></returns>
        Task ShowDiceAreaAsync();

        /// <summary>
        /// Hide dice
        /// </summary>
        void HideDiceArea();

        /// <summary>
        /// How many points left
        /// </summary>
        /// <param name="pointsLeft"></param>
        void SetDiceAreaPointsLeft(int pointsLeft);

        /// <summary>
        /// What next point will have a feature to match, displayed in dice area
        /// </summary>
        /// <param name="nextFeatureId"></param>
        void SetNextFeatureId(int nextFeatureId);
    }
}
