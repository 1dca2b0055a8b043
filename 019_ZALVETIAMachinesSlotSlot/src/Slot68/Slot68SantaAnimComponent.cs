/*
 * After a spin, looks for special symbol 0 in the view reels and, failing that, symbol 1, then
 * plays the matching feature animation through a SlotFeatureHolder. The holder is placed two
 * symbol widths right of the animated icon renderer. Its start event plays a sound, and its done
 * event disposes the holder and sets it to null.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    class Slot68SantaAnimComponent : FeatureAnimComponent, IRunnerComponent
    {
        public void Run(Awaiter<bool> awaiter = null)
        {
            // Without a spin result there is nothing to inspect, so no holder is created.
            if (_responseWrapper == null || _responseWrapper.SpinResult == null)
                return;

            // Item1 of -1 means the symbol was not found. Symbol 0 takes precedence, so when both
            // are present only the bonus animation plays.
            var pos = SlotFeatureHolder.FindSpecialSymbol(_responseWrapper.SpinResult.viewReels, 0);

            if (pos.Item1 != -1)
                _featureHolder = new SlotFeatureHolder("slot/santa_bonus.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
            else
            {
                pos = SlotFeatureHolder.FindSpecialSymbol(_responseWrapper.SpinResult.viewReels, 1);

                if (pos.Item1 != -1)
                    _featureHolder = new SlotFeatureHolder("slot/santa_freeSpins.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
            }

            if (_featureHolder != null)
            {
                _featureHolder.OnAnimStart += OnAnimStart;
                _featureHolder.OnAnimDone += OnAnimDone;

                // With SymbolSize.X = 150 the holder starts 300 units right of the icon renderer
                // position.
                var pos1 = _iconRendererObject.TransformModel.Position + new Evtero.Vector2D(_reelConfig.SymbolSize.X * 2, 0);
                // The state name gets the found Item1 as a suffix, so Item1 = 2 starts state
                // "wild2".
                _featureHolder.Start(pos1, "wild" + pos.Item1);
            }
        }
        /// <summary>
        /// Unsubscribes first so the sound is posted only once for this holder.
        /// </summary>
        protected override void OnAnimStart(GameComponent holder)
        {
            if (_featureHolder == null)
                return;

            _featureHolder.OnAnimStart -= OnAnimStart;

            if (holder != null)
            {
                SceneObject playSound = holder.FindById<SceneObject>("sound");
                if (playSound != null)
                    playSound.PostStateMachineEventAsync("snd_play");
            }
        }

        /// <summary>
        /// Unsubscribes, disposes and clears the holder, so the next Run creates a new one.
        /// </summary>
        protected override void OnAnimDone(GameComponent holder)
        {
            if (_featureHolder == null)
                return;

            _featureHolder.OnAnimDone -= OnAnimDone;
            _featureHolder.Dispose();
            _featureHolder = null;
        }
    }
}
