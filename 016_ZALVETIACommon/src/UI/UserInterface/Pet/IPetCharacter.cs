/*
 * Pet character view. It exposes its UiControl and a sleeping flag, offers an awaitable mood
 * change, and shows, hides or checks accessories by int id.
 */
using Slots.Common.API.Model.Pet;
using Slots.Common.Screen;
using System.Threading.Tasks;
using System.Threading;

namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    public interface IPetCharacter
    {
        UiControl UiControl { get; }
        bool IsSleeping { get; }

        Task SetMoodStateAsync(PetMood mood, CancellationToken cancellationToken);

        void ShowAccessory(int accessoryId);
        void HideAccessory(int accessoryId);
        bool IsAccessoryVisible(int accessoryId);

    }
}
