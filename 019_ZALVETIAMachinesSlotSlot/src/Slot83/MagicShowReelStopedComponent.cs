/*
 * Reacts to reel stops. When reel 2 stops, it scans that column of the current stop response for
 * icon 3. For the first one found, it marks cloning in the shared MagicShowUtils, redraws the
 * stopped entity as icon 15, plays its "twink" animation with the stop sound and stops it after
 * the twink duration. Load must run before Initialize, which needs the reels game, environment and
 * scene. Unsubscribe detaches the handler and resets the shared utils.
 */
using System;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    internal class MagicShowReelStopedComponent : SlotComponent
    {
        private MagicShowReelEngine _reelEngine;
        private BaseReelsGame _reelsGame;
        private GameEnvironment _gameEnvironment;

        private int _twinkDuration;
        private MagicShowUtils _utils;

        private AbstractNode _iconSound;
        private GameComponent _slotScene;

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _gameEnvironment = context.GameEnvironment;
            _slotScene = context.Scene;
        }

        public override void Initialize()
        {
            _reelEngine = _reelsGame.ReelEngine as MagicShowReelEngine;
            _reelEngine.ReelStoped += ReelEngineOnReelStoped;
            _iconSound =  _slotScene.BfSearch<ControlNode>("mag_icon_stop");

            // The wait length is read once from icon 15's "twink" action and truncated to whole
            // milliseconds.
            _twinkDuration = (int)((_gameEnvironment.IconModel.Icon(15, true) as ControlNode).Actions["twink"] as AbstractIntervalAction).DurationInMilliseconds;
            _utils = MagicShowUtils.Create();
        }

        private async void ReelEngineOnReelStoped(int reelIndex)
        {
            if (reelIndex == 2)
            {
                var currentColumn = ((ResponseState<SpinResponse>) GameStateMachine.Stop).CurrentResponse.ViewReels[reelIndex];
                
                for (var row = 0; row < currentColumn.Count; row++)
                {
                    if (currentColumn[row] == 3)
                    {
                        // Set before the entity lookup, so the flag stays on even when no stopped
                        // entity exists and nothing is animated.
                        _utils.IsRunCloning = true;
                        var entity = _reelEngine.GetForceStopedEntity(reelIndex, row);
                        
                        if (entity == null) break;
                        // Sets TwinkAction.Skip to false while the animation runs; the next
                        // assignment after the wait sets it back to true.
                        _utils.TwinkAnimationPlayed = true;
                        var index = _reelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);
                        // Replaces the drawable index with 15, so the cell shows the icon whose
                        // twink duration was measured.
                        entity.Set(index, 15);
                        _reelEngine.StartAnimation(entity, "twink");
                        _iconSound.PostStateMachineEvent("default");
                        _iconSound.PostStateMachineEvent("on");
                        await GameTimer.Wait(_twinkDuration);
                        _reelEngine.StopAnimation(entity, "twink");
                        _utils.TwinkAnimationPlayed = false;
                        // Only the first icon 3 in the column is handled per stop.
                        break;
                    }
                }
            }
        }

        public override void Unsubscribe()
        {
            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= ReelEngineOnReelStoped;
            }

            _utils?.Clear();
        }
    }
}
