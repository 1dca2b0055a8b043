/*
 * Holds the settings for one scatter mini game: its scene path, its scatter mini game type and its
 * jackpot and win popup paths, all fixed at construction.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot112.ProgressPanel {
    public class Slot112MiniGameParameters {

        public string MiniGameScenePath { get; }

        public Slot112ScatterMiniGameType ScatterMiniGameType { get; }

        /// <summary>
        /// This is the only settable member, so the jackpot outcome can be recorded after the
        /// parameters are created.
        /// </summary>
        public bool JackotWon { get; set; }

        public string JackpotPopupPath { get; }

        public string WinPopupPath { get; }

        public Slot112MiniGameParameters(string miniGameScenePath, Slot112ScatterMiniGameType scatterMiniGameType, string jackpotPopupPath, string winPopupPath) {
            MiniGameScenePath = miniGameScenePath;
            ScatterMiniGameType = scatterMiniGameType;
            JackpotPopupPath = jackpotPopupPath;
            WinPopupPath = winPopupPath;
        }

    }

}
