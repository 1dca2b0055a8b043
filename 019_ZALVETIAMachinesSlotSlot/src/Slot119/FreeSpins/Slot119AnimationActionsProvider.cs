using System;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// The free spins' progressive's actions: a coin's flight (the machine's own, which tells when a coin takes off and
    /// lands), the coin's icon giving way to its substitute on its engine's reels, and the opening of the first and the
    /// second locked slot (their "open" animations in the scene's "locked_slot_1" and "locked_slot_2", invented ids).
    /// </summary>
    public abstract class Slot119AnimationActionsProvider
    {
        protected readonly SceneObject _scene;
        protected readonly MultiReelEngines _multiReelEngines;
        private readonly int _substituteIconId;

        protected Slot119AnimationActionsProvider(SceneObject scene, MultiReelEngines multiReelEngines, int substituteIconId)
        {
            _scene = scene;
            _multiReelEngines = multiReelEngines;
            _substituteIconId = substituteIconId;
        }

        /// <summary>A coin took off (the flying object and its target).</summary>
        public event Action<GameComponent, Slot119FlyTarget> FlyStarted;

        /// <summary>A coin landed (the flying object and its target).</summary>
        public event Action<GameComponent, Slot119FlyTarget> FlyEnded;

        public abstract AbstractIntervalAction GetFlyingObjectsAnimation(int reelEngineIndex, GameComponent flyingObj, Slot119FlyTarget target, IconIndex icon, Vector2D holderPosition);

        /// <summary>The icon's cell on its engine's stopped reels takes the substitute icon.</summary>
        public AbstractIntervalAction GetSubstituteAction(int reelEngineIndex, IconIndex icon)
        {
            return new FuncIntervalAction(() => _multiReelEngines.ReelEngines[reelEngineIndex].SetIconId(icon.Reel, icon.Line, _substituteIconId));
        }

        public virtual AbstractIntervalAction GetOpenFirstSlotAnimation(ProgressiveState state)
        {
            return _scene.FindById<SceneObject>("locked_slot_1").GetAnimation("open");
        }

        public virtual AbstractIntervalAction GetOpenSecondSlotAnimation(ProgressiveState state)
        {
            return _scene.FindById<SceneObject>("locked_slot_2").GetAnimation("open");
        }

        protected void CoinFlyStarted(GameComponent flyingObj, Slot119FlyTarget target)
        {
            FlyStarted?.Invoke(flyingObj, target);
        }

        protected void CoinFlyEnded(GameComponent flyingObj, Slot119FlyTarget target)
        {
            FlyEnded?.Invoke(flyingObj, target);
        }
    }
}
