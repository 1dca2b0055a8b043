using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2.Teaser
{
    /// <summary>
    /// The mission pass teaser of the quests' list: its control, and showing it.
    /// </summary>
    public interface IChallenges2TeaserUi
    {
        LayoutElementUiControl UiControl { get; }

        void Show();
    }
}
