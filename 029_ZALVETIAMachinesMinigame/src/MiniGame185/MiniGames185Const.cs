/*
 * Shared constants for mini-game 185: the minor and major jackpot indices, and the state names
 * used for the finish popup and the title.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame185
{
    public class MiniGames185Const
    {
        public const int MinorJackpotIndex = 0;
        public const int MajorJackpotIndex = 1;

        public const string DefaultFinishPopupState = "init";
        public const string FreeSpinFinishPopupState = "freespins";
        public const string DropsFinishPopupState = "drops";

        public const string TitleStateMajor = "major";
        public const string TitleStateMinor = "minor";
        public const string TitleStateMega = "mega";
        public const string TitleStateDefault = "default";
    }
}
