/*
 * Plays extended-grid win-box trail rays for a single icon and returns a task that ends after a
 * fixed wait, so callers can chain the rays. The constructor fills a map of extended win-box ray
 * ids to lazily found nodes, using ExtendedReSpinReelsHeight, and a map from respin mode to a
 * left, right or both handler. PlayTrailAsync looks up the handler for the given mode. Each
 * handler formats its id and goes through GetTrailActionAsync, which posts play and then waits.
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
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails
{
    public class Slot414ExtendedTrailWinBoxProcessor : ISlot414TrailWinBoxProcessor
    {
        private const string RightRay = "right_winbox_ray_extended_{0}_{1}";
        private const string LeftRay = "left_winbox_ray_extended_{0}_{1}";
        /// <summary>
        /// The wait after each posted play event. The two rays of ShowBothAsync wait at the same
        /// time.
        /// </summary>
        private const int Delay = 450;
        
        private readonly ISlotSceneProvider _slotScene;
        private readonly Slot414MainConfig _mainConfig;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Each Lazy keeps the first result of its scene search, so an absent node is looked up
        /// only once.
        /// </summary>
        private Dictionary<string, Lazy<ControlNode>> _trails;
        /// <summary>
        /// Handlers take the token before the icon, the reverse of PlayTrailAsync's parameters, so
        /// PlayTrailAsync swaps them when it invokes one.
        /// </summary>
        private Dictionary<Slot367RespinMode, System.Func<CancellationToken, IconIndex, Task>> _tasksByReSpinMode;
        public bool IsExtendedGrid { get; }

        public Slot414ExtendedTrailWinBoxProcessor(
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
        /// A mode with no entry, such as None, returns a completed task with nothing played.
        /// </summary>
        public Task PlayTrailAsync(IconIndex iconIndex, Slot367RespinMode reSpinMode, CancellationToken token)
        {
            if (!_tasksByReSpinMode.ContainsKey(reSpinMode))
            {
                return Task.CompletedTask;
            }

            return _tasksByReSpinMode[reSpinMode].Invoke(token, iconIndex);
        }
        
        /// <summary>
        /// With no key or no node found, the task completes at once and no wait happens. Otherwise
        /// the frame-paced wait is tied to the token.
        /// </summary>
        private Task GetTrailActionAsync(string id, CancellationToken token)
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
            
            // Ids use one-based reel numbers: ExtendedReSpinReelsHeight of [2, 5] gives keys 1_0
            // to 1_1 and 2_0 to 2_4. iconIndex.Reel is formatted unchanged, so it must use the
            // same numbering.
            for (int i = 0; i < _mainConfig.ExtendedConfig.ExtendedReSpinReelsHeight.Count; i++)
            {
                for (int h = 0; h <_mainConfig.ExtendedConfig.ExtendedReSpinReelsHeight[i]; h++)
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
            // The only dispatch table. A respin mode missing here plays no win-box ray.
            _tasksByReSpinMode = new Dictionary<Slot367RespinMode, System.Func<CancellationToken, IconIndex, Task>>()
            {
                [Slot367RespinMode.BothLions] = ShowBothAsync,
                [Slot367RespinMode.RightLion] = ShowRightAsync,
                [Slot367RespinMode.LeftLion] = ShowLeftAsync,
            };
        }
        
        private Task ShowLeftAsync(CancellationToken token, IconIndex iconIndex)
        {
            return GetTrailActionAsync(string.Format(LeftRay, iconIndex.Reel, iconIndex.Line), token);
        }
        
        private Task ShowRightAsync(CancellationToken token, IconIndex iconIndex)
        {
            return GetTrailActionAsync(string.Format(RightRay, iconIndex.Reel, iconIndex.Line), token);
        }
        
        private Task ShowBothAsync(CancellationToken token, IconIndex iconIndex)
        {
            // Both rays start before either wait finishes, so the result completes after roughly
            // one Delay.
            return Task.WhenAll(ShowLeftAsync(token, iconIndex), ShowRightAsync(token, iconIndex));
        }
    }
}
