/*
 * Plays win-box trail rays for one icon and returns a task that ends after a fixed wait, so
 * callers can await each ray in turn. The constructor builds a map from ray ids to lazily found
 * scene nodes, using ReSpinReelsHeight, and a map from respin mode to a left, right or both
 * handler. PlayTrailAsync dispatches through the mode map. Each handler formats an id and calls
 * GetTrailActionAsync, which posts the play event and starts the wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails
{
    public class Slot414DefaultTrailWinBoxProcessor : ISlot414TrailWinBoxProcessor
    {
        private const string RightRay = "right_winbox_ray_{0}_{1}";
        private const string LeftRay = "left_winbox_ray_{0}_{1}";
        /// <summary>
        /// The wait passed to GameTimer after a play event is posted. In ShowBothAsync the two
        /// waits run in parallel, not one after the other.
        /// </summary>
        private const int Delay = 450;
        
        private readonly ISlotSceneProvider _slotScene;
        private readonly Slot414MainConfig _mainConfig;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Each Lazy keeps its first FindById result, null included, so a node missing from the
        /// scene is searched only once.
        /// </summary>
        private Dictionary<string, Lazy<ControlNode>> _trails;
        private Dictionary<Slot367RespinMode, System.Func<IconIndex, CancellationToken, Task>> _tasksByReSpinMode;
        public bool IsExtendedGrid { get; }

        public Slot414DefaultTrailWinBoxProcessor(
            bool isExtendedGrid,
            ISlotSceneProvider slotScene,
            Slot414MainConfig mainConfig,
            IFramePulse framePulse)
        {
            IsExtendedGrid = isExtendedGrid;
            
            _slotScene = slotScene;
            _mainConfig = mainConfig;
            _framePulse = framePulse;
            
            InitializeTrails();
            InitializeTrailTasks();
        }
        
        /// <summary>
        /// A mode with no handler, such as None, gets an already finished task and plays nothing.
        /// </summary>
        public Task PlayTrailAsync(IconIndex iconIndex, Slot367RespinMode reSpinMode, CancellationToken token)
        {
            if (_tasksByReSpinMode.ContainsKey(reSpinMode))
            {
                return _tasksByReSpinMode[reSpinMode].Invoke(iconIndex, token);
            }
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// When the id has no key or its node is absent, the task finishes at once with no wait.
        /// Otherwise the wait follows the frame pulse and is bound to the token.
        /// </summary>
        public Task GetTrailActionAsync(string id, CancellationToken token)
        {
            if (_trails.TryGetValue(id, out var trail) && trail.Value != null)                
            {
                trail.Value.PostStateMachineEvent("play");
                return GameTimer.Wait(Delay, _framePulse, token).WithCancellation(token);
            }

            return Task.CompletedTask;
        }
        
        private void InitializeTrails()
        {
            _trails = new Dictionary<string, Lazy<ControlNode>>();
            
            // Reel numbers in the ids start at one. With ReSpinReelsHeight of [3, 4] the keys run
            // from 1_0 to 1_2 and from 2_0 to 2_3. iconIndex.Reel is used as it is, so it must
            // follow the same numbering to find a ray.
            for (int i = 0; i < _mainConfig.ExtendedConfig.ReSpinReelsHeight.Count; i++)
            {
                for (int h = 0; h <_mainConfig.ExtendedConfig.ReSpinReelsHeight[i]; h++)
                {
                    var leftRayId = string.Format(LeftRay, i + 1, h);
                    var rightRayId = string.Format(RightRay, i + 1, h);

                    _trails.Add(leftRayId, new Lazy<ControlNode>(() =>
                    {
                        return _slotScene.SlotScene.FindById<ControlNode>(leftRayId);
                    }));
                
                    _trails.Add(rightRayId, new Lazy<ControlNode>(() =>
                    {
                        return _slotScene.SlotScene.FindById<ControlNode>(rightRayId);
                    }));
                }
            }
        }
        
        private void InitializeTrailTasks()
        {
            // Built once in the constructor. Adding an entry here is the only way to make
            // PlayTrailAsync play for another mode.
            _tasksByReSpinMode = new Dictionary<Slot367RespinMode, System.Func<IconIndex, CancellationToken, Task>>()
            {
                [Slot367RespinMode.BothLions] = ShowBothAsync,
                [Slot367RespinMode.RightLion] = ShowRightAsync,
                [Slot367RespinMode.LeftLion] = ShowLeftAsync,
            };
        }
        
        private Task ShowLeftAsync(IconIndex iconIndex, CancellationToken token)
        {
            return GetTrailActionAsync(string.Format(LeftRay, iconIndex.Reel, iconIndex.Line), token);
        }
        
        private Task ShowRightAsync(IconIndex iconIndex, CancellationToken token)
        {
            return GetTrailActionAsync(string.Format(RightRay, iconIndex.Reel, iconIndex.Line), token);
        }
        
        private Task ShowBothAsync(IconIndex iconIndex, CancellationToken token)
        {
            // Both rays are posted before either wait ends, so the combined task takes about one
            // Delay rather than two.
            return Task.WhenAll(ShowLeftAsync(iconIndex, token), ShowRightAsync(iconIndex, token));
        }
    }
}
