/*
 * Asynchronously creates the chase progress popup and the mission complete popup.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    public interface IChaseProgressScreenFactory
    {
        Task<IChaseProgressPopup> CreateProgressPopupAsync();
        Task<IChaseMissionCompletePopup> CreateMissionCompletePopupAsync();
    }
}
