/*
 * Builds and runs the intro that plays when respins begin, centred on the joker icon of the
 * current spin response. GetBeginIntroAsync finds the first joker position and the reel engine
 * that holds it. It then chains actions into one series: hide the award zone; a parallel block
 * that plays the start sound, runs the balloon animation on the joker, swaps its icon after a
 * delay and posts the fly event to the balloon_fly node; stop the sound; play the respin intro;
 * and reset the award zone. The scene node and the sound node are looked up lazily, so the scenes
 * must be loaded before the first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Factory;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using static ZALVETIA.Machines.Shared.Utils;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ReelsEngine.Components;
using ZALVETIA.Machines.Slot.Slot.Slot417.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.IntroAnimation
{
    public class Slot417BeginRespinsIntroAnimationController
    {
        /// <summary>
        /// Length of the DelayAction after which the balloon animation is stopped and the joker's
        /// icon is swapped.
        /// </summary>
        private const int BalloonAnimationDelay = 975;
        /// <summary>
        /// This delay is 50 shorter than the balloon delay, so the fly event is posted 50 units
        /// before the joker's icon changes.
        /// </summary>
        private const int BeforeFlyBalloonAnimationDelay = 925;
        
        private const string BonusRsStartSoundControlNode = "bonus_rs_start";
        private const string BalloonState = "balloon";
        private const string BalloonFlyNodeId = "balloon_fly";
        /// <summary>
        /// Filled with the engine position of the joker, so a position of 3 gives the event name
        /// "fly_3".
        /// </summary>
        private const string FlyPattern = "fly_{0}";
        
        private readonly IResponseProvider<SpinResponse> _spinResponse;
        private readonly Slot417IntroAnimationController _introAnimationController;
        private readonly IAwardZoneController _awardZoneController;
        private readonly IAwardZoneDetectorFactory _awardZoneDetectorFactory;
        private readonly IReelEngineHelper _reelEngineHelper;
        private readonly Slot417MainConfig _mainConfig;
        /// <summary>
        /// Resolved on the first access to Value, which happens while GetBeginIntroAsync builds its
        /// workflow, not when the actions run.
        /// </summary>
        private readonly Lazy<ControlNode> _balloonFly;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Resolved on the first PlaySound call inside the running workflow, by extracting the
        /// sound from the control node in the sound scene.
        /// </summary>
        private readonly Lazy<SoundPlayerNode> _bonusRsStartSoundNode;

        public Slot417BeginRespinsIntroAnimationController(
            ISlotSceneProvider slotSceneProvider,
            IResponseProvider<SpinResponse> spinResponse,
            Slot417MainConfig mainConfig,
            IReelEngineHelper reelEngineHelper,
            IAwardZoneController awardZoneController,
            IAwardZoneDetectorFactory awardZoneDetectorFactory,
            Slot417IntroAnimationController introAnimationController,
            IFramePulse framePulse)
        {
            _spinResponse = spinResponse;
            _mainConfig = mainConfig;
            _reelEngineHelper = reelEngineHelper;
            _awardZoneController = awardZoneController;
            _awardZoneDetectorFactory = awardZoneDetectorFactory;
            _introAnimationController = introAnimationController;
            _framePulse = framePulse;
            _balloonFly = new Lazy<ControlNode>(() => 
                slotSceneProvider.SlotScene.FindById<ControlNode>(BalloonFlyNodeId));
            
            _bonusRsStartSoundNode = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene
                .FindById<ControlNode>(BonusRsStartSoundControlNode)
                .ExtractSound());
        }

        /// <summary>
        /// Returns an already completed task when the response has no joker. Otherwise the returned
        /// task ends when the whole series finishes or the token is cancelled.
        /// </summary>
        public Task GetBeginIntroAsync(CancellationToken token)
        {
            // Only the first joker found is animated, even when the response holds several.
            var jokerPosition =
                _spinResponse.Current.FindIcons(_mainConfig.Icons.Joker).FirstOrDefault();
            
            if (jokerPosition == null)
            {
                return Task.CompletedTask;
            }
            
            List<AbstractIntervalAction> workflow = new List<AbstractIntervalAction>();
            IReelEngine engineWithJoker = _reelEngineHelper.GetEngine(jokerPosition.Reel, jokerPosition.Line);
            // The entity at (0, 0) of the engine chosen for the joker's reel and line is the one
            // that gets animated and re-iconed.
            Entity jokerEntity = engineWithJoker.GetForceStopedEntity(0, 0);
            // The joker's drawable index plus the configured offset gives the icon shown after the
            // balloon. For example, drawable 5 with an offset of 10 becomes icon 15.
            var replaceWithIconId = jokerPosition.DrawableIndex + _mainConfig.ParamsConfig.IconIdColorToDimOffset;
            
            workflow.Add(_awardZoneController.HideAction());
            
            // All four branches start together, and the parallel block finishes only when its
            // longest branch ends.
            workflow.Add(new ParallelInterval(
                    new FuncIntervalAction(() => _bonusRsStartSoundNode.Value.PlaySound(), true),
                    new FuncIntervalAction(
                        () => engineWithJoker.StartAnimation(jokerEntity, BalloonState, null), true),
                    new SeriesAction(
                        new DelayAction(BalloonAnimationDelay),
                        new FuncIntervalAction(
                            () => engineWithJoker.StopAnimation(jokerEntity, BalloonState), true),
                        new FuncIntervalAction(
                            () => jokerEntity.Set(engineWithJoker.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex),
                                replaceWithIconId), true)),
                    new SeriesAction(
                        new DelayAction(BeforeFlyBalloonAnimationDelay),
                        _balloonFly.Value.PostStateMachineEventAndWait(
                            string.Format(FlyPattern,
                                _reelEngineHelper.GetPosition(jokerPosition.Reel, jokerPosition.Line)),
                            0)
                    )));
            
            // The sound stops only after the whole parallel block has ended, so it covers both the
            // balloon and the fly sequence.
            workflow.Add(new FuncIntervalAction(() => _bonusRsStartSoundNode.Value.Stop(), true));
            
            workflow.Add(_introAnimationController.PlayReSpinIntro());
            
            // After the intro, the award zone is reset to the begin-feature zone of the respin
            // detector, replacing the one hidden at the start.
            workflow.Add(_awardZoneController.ResetAction(_awardZoneDetectorFactory.ReSpinAwardZoneDetector
                .GetBeginFeatureAwardZone()));
            
            // Runs the series on the frame pulse. WithCancellation lets the returned task end as
            // soon as the token is cancelled.
            return _framePulse.StartActionSafeAsync(new SeriesAction(workflow), token).WithCancellation(token);
        }
    }
}
