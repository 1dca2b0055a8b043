/*
 * A pick-style minigame that hands the constants 1 and 22 and its injected services to the
 * MiniGameWithPicks base, and overrides the round path with a fixed folder.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame {
    public class MiniGame22: MiniGame32.MiniGame.MiniGameWithPicks
    {
        public MiniGame22(Slots.Common.Plugin.IGameService gameService, Slots.Common.Machines.MinigameStartParams startParams, Slots.Common.Screen.IDispatcher dispatcher, Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager)
            : base(1, 22, gameService, startParams, dispatcher, game, commonContentManager){}

        /// <summary>
        /// The path is a constant, so every instance of this minigame resolves the same round
        /// folder.
        /// </summary>
        protected override string GetRoundPath(){
            return "bonus/round1/";
        }
    }
}
