using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
	/// <summary>
	/// Character controller, that moves token on display
	/// </summary>
    public interface IDanceBoardCharacterController
    {
		/// <summary>
		/// Character id
		/// </summary>
        int Id { get; }

        /// <summary>
        /// Character current position
        /// </summary>
        IDanceBoardPointController CurrentPosition { get; }

		/// <summary>
		/// Move token to new position
		/// </summary>
		/// <param name="stepsCount"></param>
        void MoveForward(int stepsCount);

		/// <summary>
		/// Move token to new position, async
		/// </summary>
		/// <param name="stepsCount"></param>
		/// <returns></returns>
        Task MoveForwardAsync(int stepsCount);

		/// <summary>
		/// Play win anim
		/// </summary>
		/// <returns></returns>
        Task WinAsync();
    }
}
