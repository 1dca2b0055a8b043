using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The substitutions drawn over the stopped reels (an icon shown over a cell whose own entity is hidden:
    /// ReelEngineExtentions.SubstituteEntity): a machine's own component draws them; they stay until the reels
    /// are asked for the next spin, when this component removes them and shows the reels' entities again.
    /// </summary>
    public class SubstituteWildComponent : EnvironmentComponent
    {
        protected BaseReelsGame _reelsGame;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_reelsGame?.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering += RemoveSubstitutes;
            }
        }

        public override void Unsubscribe()
        {
            if (_reelsGame?.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= RemoveSubstitutes;
            }
            base.Unsubscribe();
        }

        public override void Unload(LoadContext context)
        {
            _reelsGame = null;
            base.Unload(context);
        }

        /// <summary>Removes the substitutes' entities and shows every entity of the reels again.</summary>
        protected void RemoveSubstitutes()
        {
            var reelEngine = _reelsGame?.ReelEngine;
            if (reelEngine == null)
            {
                return;
            }
            reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
            foreach (var entity in reelEngine.EntitiesEngine.GetAllEntities().Array)
            {
                if (entity != null)
                {
                    reelEngine.SetVisible(entity, true);
                }
            }
        }
    }
}
