/*
 * Configures a pick-style minigame for its base class, which runs the game itself, by giving it
 * game id 32, a loading screen built from the "game32" content and fixed round and finish-sound
 * paths.
 */
using ZALVETIA.Machines.Shared;
using Evtero.Content;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame32.MiniGame
{
    public class MiniGame32 : MiniGameWithPicks
    {
        public MiniGame32(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, Evtero.Content.IContentManager commonContentManager)
            : base(1, 32, gameService, startParams, dispatcher, game, commonContentManager)
        {
            m_isNeedInitExecuter = true;
        }

        public override void CreateLoadingScreen()
        {
            ContentSystem.IContentProvider contentProvider = Utils.GetContentProvider(_game, "game32");
            _loadingScreen = new LoadingScreenV2(_game, contentProvider);
        }

        protected override string GetRoundPath()
        {
            return ("bonus/round/");
        }

        protected override string PathForFinishSoundManager(bool isWin)
        {
            // Both outcomes return the same path, so win and loss finishes use one sound location.
            return "bonus/rounds/win";
        }
    }
}
