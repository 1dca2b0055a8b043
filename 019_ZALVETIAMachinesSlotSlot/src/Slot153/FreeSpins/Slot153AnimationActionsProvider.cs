/*
 * Builds the free-spins animations. One is a coin flight placed on its icon's cell, which stays
 * hidden until its sequence starts and reports its start and end through CoinFlyStarted and
 * CoinFlyEnded. The others are the two open-slot animations, each preceded by an instant update of
 * the coins-to-collect label. The label is looked up once in the constructor and reused by every
 * later update.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins
{
    class Slot153AnimationActionsProvider:
        Slot119AnimationActionsProvider
    {
        private readonly int _progressStepSize;
        private readonly BitmapTextSceneObject _coinsCollectTest;

        public Slot153AnimationActionsProvider(
                SceneObject scene,
                MultiReelEngines multiReelEngines,
                int substituteIconId,
                int progressStepSize)
            : base(scene, multiReelEngines, substituteIconId)
        {
            _progressStepSize = progressStepSize;
			
			// Resolved once here through the dimmed_top_slot, coins_collect and txt children, so
			// every GetCoinsToCollectAnimation writes to this same text object.
			_coinsCollectTest = scene.FindById<SceneObject>("dimmed_top_slot").FindById<SceneObject>("coins_collect").FindById<BitmapTextSceneObject>("txt");
        }
        public override AbstractIntervalAction GetFlyingObjectsAnimation(int reelEngineIndex, GameComponent flyingObj, Slot119FlyTarget target, IconIndex icon, Vector2D holderPosition)
        {
            var size = _multiReelEngines.ReelEngines[reelEngineIndex].ReelConfig.SymbolSize;
            var anim = flyingObj.GetAnimation("show");

            flyingObj.GetTransformModel().Position = holderPosition + new Vector2D(size.X * icon.Reel, size.Y * icon.Line);
            // Kept hidden until the sequence's Beginning fires, so the coin is not visible on its
            // cell before the show animation runs.
            flyingObj.Hidden = true;

            var seq = new SequenceInterval(anim);

            seq.Beginning += () =>
            {
                flyingObj.Hidden = false;
                CoinFlyStarted(flyingObj, target);
            };

            seq.Done += () =>
            {
                flyingObj.Hidden = true;
                CoinFlyEnded(flyingObj, target);
            };

            return seq;
        }

        /// <summary>
        /// The count is computed when the action runs, not when it is built, so the label shows the
        /// value for state at that moment.
        /// </summary>
        private AbstractIntervalAction GetCoinsToCollectAnimation(ProgressiveState state)
        {
            return new FuncIntervalAction(
                () => { _coinsCollectTest.TextRenderer.Text = Slot153Helper.GetCoinsToCollect(state, _progressStepSize).ToString(); }, 
                true);
        }

        public override AbstractIntervalAction GetOpenFirstSlotAnimation(ProgressiveState state)
        {
            return new SequenceInterval(
                GetCoinsToCollectAnimation(state),
                base.GetOpenFirstSlotAnimation(state));
        }

        public override AbstractIntervalAction GetOpenSecondSlotAnimation(ProgressiveState state)
        {
            return new SequenceInterval(
                GetCoinsToCollectAnimation(state),
                base.GetOpenSecondSlotAnimation(state));
        }
    }
}
