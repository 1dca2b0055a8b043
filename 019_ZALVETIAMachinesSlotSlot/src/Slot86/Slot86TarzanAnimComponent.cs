/*
 * Plays a one-off feature animation over a landed reel symbol and hides the real symbol while it
 * runs. Run scans the spin's view reels for special symbols 0, then 1, then 14, loads the feature
 * scene matching the first one found, places it at that cell and starts it. The holder's start
 * callback hides the cell's symbol and plays its sound; the done callback shows the symbol again,
 * disposes the holder and releases the awaiter taken in Run. _featureHolder, _currentIconPosition
 * and _awaiter carry the state between Run and these callbacks.
 */
using System;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    internal class Slot86TarzanAnimComponent : FeatureAnimComponent, IRunnerComponent
    {
        /// <summary>
        /// Referenced in Run and released in OnAnimDone, so its count stays raised for the whole
        /// animation.
        /// </summary>
        protected Awaiter<bool> _awaiter;

        protected BaseReelsGame _reelsGame;

        /// <summary>
        /// Row in Item1 and column in Item2, as returned by FindSpecialSymbol; -1 in Item1 means no
        /// match.
        /// </summary>
        protected Tuple<int, int> _currentIconPosition;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            if (_responseWrapper == null || _responseWrapper.SpinResult == null)
            {
                return;
            }
            var reels = _responseWrapper.SpinResult.viewReels;
            var res = SlotFeatureHolder.FindSpecialSymbol(reels, 0);

            // Symbols are checked in a fixed order and the first match picks the scene, so a spin
            // that has both 0 and 14 plays only the 0 scene.
            if (res.Item1 != -1)
                _featureHolder = new SlotFeatureHolder("slot/tarzan_bonus.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
            else
            {
                res = SlotFeatureHolder.FindSpecialSymbol(reels, 1);
                if (res.Item1 != -1)
                    _featureHolder = new SlotFeatureHolder("slot/tarzan_freeSpins.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
                else
                {
                    res = SlotFeatureHolder.FindSpecialSymbol(reels, 14);
                    if (res.Item1 != -1)
                        _featureHolder = new SlotFeatureHolder("slot/tarzan_reSpin.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);
                }
            }
            // With no match nothing starts, and the awaiter is neither referenced nor stored.
            if (_featureHolder != null)
            {
                _awaiter = awaiter;
                if (_awaiter != null)
                {
                    _awaiter.AddRef();
                }

                _featureHolder.OnAnimStart += OnAnimStart;
                _featureHolder.OnAnimDone += OnAnimDone;

                // The cell origin is the icon render object's position plus column times symbol
                // width and row times symbol height, e.g. row 2 and column 3 with 100 by 120
                // symbols adds (300, 240).
                var pos = _iconRendererObject.GetTransformModel().Position + new Vector2D(_reelConfig.SymbolSize.X * res.Item2, _reelConfig.SymbolSize.Y * res.Item1);

                _currentIconPosition = res;

                _featureHolder.Start(pos, "wild0");
            }
        }

        protected void SetIconVisible(Tuple<int, int> pos, bool v)
        {
            // GetStopedEntity takes the column first, so the tuple's parts are swapped here.
            var entity = _reelsGame.ReelEngine.GetStopedEntity(pos.Item2, pos.Item1);
            _reelsGame.ReelEngine.SetVisible(entity, v);
        }

        protected override void OnAnimStart(GameComponent holder)
        {
            SetIconVisible(_currentIconPosition, false);
            
            if (_featureHolder != null)
            {
                _featureHolder.OnAnimStart -= OnAnimStart;
            }

            if (holder != null)
            {
                var sndMachine = holder.FindById<SceneObject>("sound");
                sndMachine?.PostStateMachineEventAsync("snd_play");
            }
        }

        protected override void OnAnimDone(GameComponent holder)
        {
            SetIconVisible(_currentIconPosition, true);
            
            if (_featureHolder != null)
            {
                _featureHolder.OnAnimDone -= OnAnimDone;
                _featureHolder.Dispose();
                _featureHolder = null;
            }

            if (_awaiter != null)
            {
                _awaiter.Release();
                _awaiter = null;
            }
        }
    }
}
