/*
 * Drives the ice-cream scene under the holder object by posting state-machine events: per-reel
 * scoop and cone animations, static and animated ice-cream cells, icons that slide between cells,
 * and their sounds. Initialize must run first, since it looks up every object and creates the
 * action launcher the falls use. Waits use the scene's frame pulse and the caller's cancellation
 * token, and once cancellation is requested the methods that check it stop posting events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using Slots.Common.Utils;
using MoveToObject = Evtero.Actions.Interval.MoveToObject;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Scoops
{
    class Slot197ScoopsController : IDisposable
    {
        private const int ScoopsCount = 5;
        private const int IcecreamCount = 20;
        private const int FallenIconsMax = 10;
        private const string HolderId = "ice_cream_holder";
        private const string StaticId = "static_";
        private readonly Slot197Config _config;

        private readonly CancellationTokenSource _cts;
        private ActionLauncher _actionLauncher;

        private SceneObject _holder;
        /// <summary>
        /// These null-filled arrays are only placeholders until Initialize replaces each list with
        /// the objects matching its name pattern.
        /// </summary>
        private IList<SceneObject> _backs = new SceneObject[IcecreamCount];
        private IList<SceneObject> _cones = new SceneObject[ScoopsCount];
        private IList<SceneObject> _scoops = new SceneObject[ScoopsCount];
        private IList<SceneObject> _fallen = new SceneObject[FallenIconsMax];
        private IList<SceneObject> _icecreams = new SceneObject[IcecreamCount];

        private SceneObject _hitSound;
        private SceneObject _fallenSound;
        private SceneObject _scoopsSound;

        private readonly SceneObject _scene;

        public Slot197ScoopsController(SceneObject scene, CancellationTokenSource cts, Slot197Config config)
        {
            _config = config;
            _scene = scene;
            _cts = cts;
        }

        public void Initialize()
        {
            _holder = _scene.FindById<SceneObject>(HolderId);

            _backs = _holder.FindAllByPattern("back_{0}").ToArray();
            _cones = _holder.FindAllByPattern("cone_{0}").ToArray();
            _scoops = _holder.FindAllByPattern("scoop_{0}").ToArray();
            _fallen = _holder.FindAllByPattern("fallen_{0}").ToArray();
            _icecreams = _holder.FindAllByPattern("ice_cream_{0}").ToArray();

            _hitSound = _holder.FindById<SceneObject>("hit_sound");
            _fallenSound = _holder.FindById<SceneObject>("fallen_sound");
            _scoopsSound = _holder.FindById<SceneObject>("scoops_sounds");
            _actionLauncher = new ActionLauncher(_scene.Game.FramePulse);
        }

        public async Task ShowScoopAsync(IList<ReplaceableIcon> iconList, int reel)
        {
            if (_cts.IsCancellationRequested)
            {
                return;
            }

            // Icons are filtered by ReelId, but each addresses its cell through the flat Position
            // index into _icecreams, while reel itself indexes _scoops and _cones.
            List<ReplaceableIcon> iceOnReel = iconList.Where(x => x.ReelId == reel).ToList();

            ShowIcecreamOnReel(iceOnReel, true);

            // Backs on every reel are reset, not just this reel's, before the scoop animation
            // starts.
            ClearScoopsBack();

            _scoops[reel].PostStateMachineEvent("anim");
            _cones[reel].PostStateMachineEvent("anim");
            _scoopsSound.PostStateMachineEvent("stop");
            _scoopsSound.PostStateMachineEvent("play");

            // If the token is cancelled, WaitAsync returns without throwing, so the method still
            // runs to its end, though ShowIcecreamOnReel then posts nothing.
            await WaitAsync(_config.ScoopsPrepareAnimDuration);

            ShowIcecreamOnReel(iceOnReel, false);

            await WaitAsync(_config.ScoopsWinAnimationDuration);

            _scoopsSound.PostStateMachineEvent("stop");
        }

        public void HideScoop(IList<ReplaceableIcon> iconList, int reel)
        {
            List<ReplaceableIcon> iceOnReel = iconList.Where(x => x.ReelId == reel).ToList();

            // HideScoop does not check cancellation, so it still resets the reel's scoop and cone
            // to default after a cancel, while its static call posts nothing.
            ShowIcecreamOnReel(iceOnReel, true);
            _scoops[reel].PostStateMachineEvent("default");
            _cones[reel].PostStateMachineEvent("default");
        }

        private void ShowIcecreamOnReel(IList<ReplaceableIcon> iconList, bool isStatic)
        {
            if (_cts.IsCancellationRequested)
            {
                return;
            }

            foreach (ReplaceableIcon icon in iconList)
            {
                // Cell states are a prefix plus the icon id, so "static_" with an id of 3 posts
                // "static_3".
                string state = isStatic ? StaticId : "anim_";
                _icecreams[icon.Position].PostStateMachineEvent($"{state}{icon.IconId}");
            }
        }

        /// <summary>
        /// Unlike the private overload, this one ignores cancellation and also sets the cell's back
        /// to static.
        /// </summary>
        public void ShowIcecreamOnReel(ReplaceableIcon icon)
        {
            _icecreams[icon.Position].PostStateMachineEvent($"{StaticId}{icon.IconId}");
            _backs[icon.Position].PostStateMachineEvent("static");
        }

        public Task FallAsync(IList<Slot197FallenIcon> fallenList)
        {
            List<AbstractIntervalAction> actionsForRun = new List<AbstractIntervalAction>();
            // Entry i uses the fallen_ object with the same index, so the list may hold no more
            // entries than Initialize found such objects.
            for (int i = 0; i < fallenList.Count; i++)
            {
                SceneObject iconObject = _fallen[i];
                int fromIndex = fallenList[i].PostionFrom;
                SceneObject from = _icecreams[fromIndex];
                int toIndex = fallenList[i].PostionTo;
                SceneObject to = _icecreams[toIndex];
                int iconId = fallenList[i].IconId;

                AbstractIntervalAction action = GetFallAction(iconObject, from, to, _config.IconFallDuration);

                // This clear step runs in the same ParallelInterval as the moves, resetting the
                // source cell and its back and giving the moving object the static icon.
                var clearAction = new FuncIntervalAction(() =>
                {
                    _icecreams[fromIndex].PostStateMachineEvent("default");
                    _backs[fromIndex].PostStateMachineEvent("default");
                    iconObject.PostStateMachineEvent($"{StaticId}{iconId}");
                }, true);

                // The target cell gets the static icon only once that icon's own move is Done.
                action.Done += () => { _icecreams[toIndex].PostStateMachineEvent($"{StaticId}{iconId}"); };

                actionsForRun.Add(action);
                actionsForRun.Add(clearAction);
            }

            _fallenSound.PostStateMachineEvent("play");

            // All move and clear actions share one ParallelInterval, so the icons fall together
            // and one task covers them all.
            return _actionLauncher.StartActionAsync(new ParallelInterval(actionsForRun));
        }

        private AbstractIntervalAction GetFallAction(SceneObject element, SceneObject from, SceneObject to, int duration)
        {
            // The mover is first placed on the source cell; with t => t and linear interpolation,
            // MoveToObject then carries it at constant speed to the target over duration
            // milliseconds.
            element.TransformModel.Position = from.TransformModel.Position;
            var fallAction = new MoveToObject(element, to)
            {
                TimeFunction = (t) => t,
                InterpolateFunction = Vector2D.LinearInterpolationDelegate,
                DurationInMilliseconds = duration
            };
            fallAction.Beginning += () => element.PostStateMachineEvent("anim");
            return fallAction;
        }

        public void PlayHitSound()
        {
            _hitSound?.PostStateMachineEvent("stop");
            _hitSound?.PostStateMachineEvent("play");
        }

        public void ClearFallenIcons()
        {
            foreach (SceneObject icon in _fallen)
            {
                icon.PostStateMachineEvent("default");
            }
        }

        private void ClearScoopsBack()
        {
            foreach (SceneObject back in _backs)
            {
                back.PostStateMachineEvent("default");
            }
        }

        /// <summary>
        /// Resets backs, scoops and ice-cream cells but leaves cones and fallen objects as they
        /// are; HideScoop and ClearFallenIcons reset those.
        /// </summary>
        public void ClearScoops()
        {
            if (_cts.IsCancellationRequested)
            {
                return;
            }

            ClearScoopsBack();
            foreach (SceneObject scoop in _scoops)
            {
                scoop.PostStateMachineEvent("default");
            }

            foreach (SceneObject icecream in _icecreams)
            {
                icecream.PostStateMachineEvent("default");
            }
        }

        /// <summary>
        /// Cancellation is swallowed here, so callers awaiting a wait simply continue.
        /// </summary>
        public async Task WaitAsync(int duration)
        {
            try
            {
                await GameTimer.Wait(duration, _scene.Game.FramePulse, _cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Dispose()
        {
            // Only the launcher is disposed; the token source comes from the caller.
            _actionLauncher?.Dispose();
        }
    }
}
