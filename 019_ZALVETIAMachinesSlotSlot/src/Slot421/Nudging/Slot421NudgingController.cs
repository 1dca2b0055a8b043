/*
 * Plays a reel nudge described by the current spin response. For each step it rotates that reel's
 * view tape in place, animates every icon position, hands the rotated tape to the reel engine and
 * plays a nudge sound, or the scatter sound when a scatter icon sits at the checked index.
 * GetReelNudgeAsync chains one step per rotation count on the frame pulse and keeps
 * AnimateOverFrame set while they run. All steps share and mutate the response's own view-reel
 * list, so each step sees the earlier rotations. On cancellation it stops the icon and engine
 * animations under the stage token instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.Icons;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.Nudge;
using ZALVETIA.Machines.Slot.Slot.Slot421.ReelEngine;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Nudging
{
    public class Slot421NudgingController
    {
        /// <summary>
        /// Extra index step past MinLine or MaxLine when GetNudgeSound picks the icon that decides
        /// between the plain and the scatter sound.
        /// </summary>
        private const int ScatterIconOffset = 1;
        /// <summary>
        /// Wait used before each step's icon animations and at the end of the cancellation cleanup.
        /// </summary>
        private const int DrawDelay = 100;
        
        private readonly IReelEngine _reelEngine;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IIconAnimationProvider _iconAnimationProvider;
        private readonly Lazy<ContainerNode> _nudgeHolder;
        private readonly Lazy<ContainerNode> _animIconHolder;
        private readonly Slot421ReelEngineStateProvider _reelEngineStateProvider;
        private readonly IFramePulse _framePulse;
        private readonly Slot421NudgeConfig _nudgeConfig;
        private readonly Lazy<ControlNode> _nudgeSound;
        private readonly Lazy<ControlNode> _nudgeWithScatterSound;
        private readonly Slot421IconsConfig _iconsConfig;
        private readonly IStageHolder _stageHolder;
        
        private ContainerNode _animHolderParent;
        private Vector2D _originalPosition;
        private int _originalDrawOrder;

        public Slot421NudgingController(IReelEngine reelEngine, IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IIconAnimationProvider iconAnimationProvider, ISlotSceneProvider sceneProvider, IFramePulse framePulse,
            Slot421NudgeConfig nudgeConfig, Slot421IconsConfig iconsConfig, 
            IStageHolder stageHolder, Slot421ReelEngineStateProvider reelEngineStateProvider)
        {
            _reelEngine = reelEngine;
            _responseProvider = responseProvider;
            _iconAnimationProvider = iconAnimationProvider;
            _framePulse = framePulse;
            _nudgeConfig = nudgeConfig;
            _iconsConfig = iconsConfig;
            _stageHolder = stageHolder;
            _reelEngineStateProvider = reelEngineStateProvider;
            
            // Each scene lookup runs on first access to Value, so the scenes need only be loaded
            // by the time a node is first used.
            _nudgeHolder = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(_nudgeConfig.NudgeHolderId));
            _animIconHolder = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(_nudgeConfig.AnimIconsHolderId));
            _nudgeSound = new Lazy<ControlNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(_nudgeConfig.NudgeSoundId));
            _nudgeWithScatterSound = new Lazy<ControlNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(_nudgeConfig.NudgeWithScatterSoundId));
        }

        public async Task GetReelNudgeAsync(CancellationToken token)
        {
            try
            {
                // No nudge in this response: return at once, and the finally block still clears
                // AnimateOverFrame.
                if (_responseProvider.Current.ReelToNudge == null)
                {
                    return;
                }

                var reelToNudge = _responseProvider.Current.ReelToNudge;
                // Rotation.Times is the number of steps; every step rotates by OffsetStep, not by
                // the step index.
                var offset = (uint)reelToNudge.Rotation.Times;
                // This is the list held by the response, so the in-place rotations leave the
                // nudged tape in the response.
                var currentViewReel = _responseProvider.Current.ViewReels[reelToNudge.ReelId];
                // True means Down, which selects PositiveDirection for the velocity, a right
                // rotation of the tape and the icon before MinLine for the sound.
                var direction = reelToNudge.Rotation.Direction == Slot421NudgeDirection.Down;
                var velocity = _nudgeConfig.Velocity * (direction ? _nudgeConfig.PositiveDirection : _nudgeConfig.NegativeDirection);
                var nudgeActions = new List<AbstractIntervalAction>();
                for (var i = 0; i < offset; i++)
                {
                    // GetNudgeSound runs here, while the actions are built and before any step has
                    // rotated the tape, so step i looks i places further past the line: with
                    // MinLine 3 on a Down nudge, step 0 reads index 2 and step 1 reads index 1.
                    // Both sounds are stopped before the new one plays, so one step's sound does
                    // not overlap the next.
                    nudgeActions.Add(new ParallelInterval(
                        new SeriesAction(
                            StopSounds(),
                            new PlaySoundAction(GetNudgeSound(i, currentViewReel, direction)?.ExtractSound()?.ToSoundWrapper())
                        ),
                        NudgeStep(reelToNudge.ReelId, (uint)_nudgeConfig.OffsetStep, currentViewReel, velocity, direction)
                    ));
                }

                _reelEngineStateProvider.AnimateOverFrame = true;
                await _framePulse.StartActionAsync(new SeriesAction(nudgeActions), token).WithCancellation(token);
            }
            catch (OperationCanceledException)
            {
                // Cleanup runs only while the response still names a reel, and it uses the stage
                // token because the nudge token is already cancelled.
                if (_responseProvider.Current?.ReelToNudge?.ReelId != null)
                {
                    var nudgeReelId = _responseProvider.Current.ReelToNudge.ReelId;
                    var stageToken = _stageHolder.CurrentStage.StageCancellationToken;
                    await _framePulse.StartActionAsync(
                        new SeriesAction(
                            StopIconAnimations(nudgeReelId, _responseProvider.Current.ViewReels[nudgeReelId]),
                            new FuncIntervalAction(() => { _reelEngine.StopAllAnimations(); }),
                            new DelayAction(DrawDelay)), stageToken).WithCancellation(stageToken);
                }
            }
            finally
            {
                _reelEngineStateProvider.AnimateOverFrame = false;
            }
        }

        /// <summary>
        /// One stop action for the nudge animation id per icon position of the reel, all in
        /// parallel.
        /// </summary>
        private AbstractIntervalAction StopIconAnimations(int reelId, List<int> currentViewReel)
        {
            var stopIconActions = new List<AbstractIntervalAction>();
            for (var i = 0; i < currentViewReel.Count; i++)
            {
                stopIconActions.Add(new SeriesAction(_iconAnimationProvider.StopAnimationOnIcon(reelId, i, _nudgeConfig.NudgeAnimationId)));
            }

            return new ParallelInterval(stopIconActions);
        }

        /// <summary>
        /// One step: rotate the tape, wait DrawDelay, play and stop the nudge animation on every
        /// position, pass the rotated tape with velocity (0, velocityY) to the reel engine, then
        /// wait NudgeDelay. The rotation happens when the action runs, not when it is built.
        /// </summary>
        private AbstractIntervalAction NudgeStep(int reelId, uint offset, List<int> winTape, int velocityY, bool direction) =>
            new SeriesAction(
                new FuncIntervalAction(() => RotateWinTape(winTape, (int)offset, direction)),
                new SeriesAction(
                    new DelayAction(DrawDelay),
                    GetIconAnimations(reelId, winTape),
                    new FuncIntervalAction(() =>
                    {
                        _reelEngine.NudgeReel(reelId, offset, winTape, new Vector2D(0, velocityY));
                    }),
                    new DelayAction(_nudgeConfig.NudgeDelay)
                ));

        private AbstractIntervalAction StopSounds() => new SeriesAction(
            new StopSoundAction(_nudgeWithScatterSound.Value?.ExtractSound()?.ToSoundWrapper()),
            new StopSoundAction(_nudgeSound.Value?.ExtractSound()?.ToSoundWrapper()));

        /// <summary>
        /// For each position, start the nudge animation, hold it for IconAnimationLength, then stop
        /// it; the positions run in parallel.
        /// </summary>
        private AbstractIntervalAction GetIconAnimations(int reelId, List<int> winTape)
        {
            var iconAnimations = new List<AbstractIntervalAction>();
            for (var i = 0; i < winTape.Count; i++)
            {
                iconAnimations.Add(new SeriesAction(_iconAnimationProvider.GetAnimationOnIcon(reelId, i, _nudgeConfig.NudgeAnimationId),
                    new DelayAction(_nudgeConfig.IconAnimationLength),
                    _iconAnimationProvider.StopAnimationOnIcon(reelId, i, _nudgeConfig.NudgeAnimationId)));
            }

            return new ParallelInterval(iconAnimations);
        }

        /// <summary>
        /// Splits at index and swaps the halves in place. For [a,b,c,d,e] with offset 1,
        /// rotateRight gives index 4 and [e,a,b,c,d], otherwise index 1 and [b,c,d,e,a]. An offset
        /// of 0 or Count leaves the order unchanged, and any offset outside 0..Count makes GetRange
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private void RotateWinTape(List<int> winTape, int offset, bool rotateRight = true)
        {
            if (winTape.IsNullOrEmpty())
            {
                return;
            }
            var index = rotateRight ? winTape.Count - offset : offset;
            var lastPart = winTape.GetRange(index, winTape.Count - index);
            var firstPart = winTape.GetRange(0, index);
            
            // GetRange has already copied both halves, so clearing the list loses nothing.
            winTape.Clear();
            winTape.AddRange(lastPart);
            winTape.AddRange(firstPart);
        }

        /// <summary>
        /// Down reads the tape at MinLine - offset - 1, otherwise at MaxLine + offset + 1, and a
        /// scatter id there selects the scatter sound. For Down the index stays in range only while
        /// Rotation.Times is at most MinLine.
        /// </summary>
        private ControlNode GetNudgeSound(int offset, List<int> winTape, bool direction)
        {
            var icon = direction ?
                winTape[_iconsConfig.MinLine - offset - ScatterIconOffset] :
                winTape[_iconsConfig.MaxLine + offset + ScatterIconOffset];
            
            return icon == _iconsConfig.ScatterIconId ? _nudgeWithScatterSound.Value : _nudgeSound.Value; 
        }
    }
}
