/*
 * Pet speech bubble: Show and Hide both take the sleeping-mood flag, while UpdateMessage changes
 * only the text.
 */
namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    public interface IPetBubbleChat
    {
        void UpdateMessage(string message);
        void Show(string message, bool isSleepingMood, bool isContactAmButtonAvailable);
        void Hide(bool isSleepingMood);
    }
}
