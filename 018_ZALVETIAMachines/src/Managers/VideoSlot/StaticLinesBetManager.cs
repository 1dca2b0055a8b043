using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Managers.VideoSlot
{
    /// <summary>
    /// The bet of a machine whose lines are not the player's to choose: it plays every line the start response
    /// offers, and only the bet per line changes.
    /// </summary>
    public class StaticLinesBetManager : GameFeatureManager
    {
        public StaticLinesBetManager(int gameSubTypeId, GameSession gameSession, IEventAggregator eventAggregator)
            : base(gameSubTypeId, gameSession, eventAggregator)
        {
        }

        public override void PostConstruction(StartGameResponse startGame)
        {
            base.PostConstruction(startGame);
            SetMaxLines();
        }
    }
}
