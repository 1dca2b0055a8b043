/*
 * Drives the bowl milestone visuals, keeping one lazily found scene node "bowl_{value}" per
 * Slot442BowlColor. UpdateBowlsAsync posts "step_{milestoneId}" states from the data provider's
 * milestones, or from its cache once respins end. SetStaticBowlsStatesAsync shows or hides each
 * bowl according to the respin mode. AwardAnimationAsync plays the trigger sound and the "step_5"
 * state on rewarded bowls. Node lookups are deferred until a bowl is first posted to.
 */
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using static ZALVETIA.Machines.Shared.Utils;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Progression;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Controllers
{
    public class Slot442BowlController
    {
        public Slot442BowlController(ISlotSceneProvider slotSceneProvider,
            Slot442BowlDataProvider dataProvider,
            IConditionProvider conditionProvider,
            IResponseProvider<Slot442MaasSpinModel> spinResponseProvider,
            IResponseProvider<Slot442MaasStartGameModel> startGameResponseProvider)
        {
            _dataProvider = dataProvider;
            _spinResponseProvider = spinResponseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _slotSceneProvider = slotSceneProvider;

            // The condition is fetched once here. It is evaluated again on each call and can
            // change between calls.
            _isRespinEnd = conditionProvider.GetCondition<ICondition>("IsReSpinsEnd");

            _bowlUpgradeSoundNode = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene
                .FindById<ControlNode>(BowlUpgradeSoundControlNode).ExtractSound());
            _bowlTriggerSoundNode = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene
                .FindById<ControlNode>(BowlTriggerSoundControlNode).ExtractSound());

            InitSlotNodes();
        }

        /// <summary>
        /// A bowl is posted only if its color has a node and one of three cases holds: a new
        /// milestone was reached, the call is for start game, or respins have ended. For example, a
        /// bowl with CurrentMilestoneId 3 receives "step_3". A null or empty progression returns
        /// without any work.
        /// </summary>
        public async Task UpdateBowlsAsync(CancellationToken token, bool isStartGame = false)
        {
            var progression = _isRespinEnd.IsSatisfied()
                ? _dataProvider.GetMilestoneCache()
                : _dataProvider.GetMilestones();

            if (progression.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                var bowlTasks = new List<Task>();

                foreach (var model in progression)
                {
                    if (_bowlNodes.TryGetValue(model.Key, out var bowlNode) &&
                        (model.Value.NewMilestoneReached || isStartGame || _isRespinEnd.IsSatisfied()))
                    {
                        bowlTasks.Add(bowlNode.Value.PostStateMachineEventAsync(string.Format(StagePattern, model.Value.CurrentMilestoneId), token));
                    }
                }

                // This branch runs only in normal play, when the call is not for start game and
                // respins have not ended. The state events are already posted in the loop above,
                // so the wait only delays the upgrade sound. The sound plays only if at least one
                // bowl was posted.
                if (!isStartGame && _isRespinEnd.GetInverted().IsSatisfied())
                {
                    await GameTimer.Wait(FlyAndHitAnimationDelay, null, token);
                    if (bowlTasks.Any())
                    {
                        _bowlUpgradeSoundNode.Value.PlaySound();
                    }
                }

                // Cancellation during the wait or the posts is swallowed, so callers see normal
                // completion.
                await Task.WhenAll(bowlTasks);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Each bowl defaults to "hide". It gets "static" when the mode matches its color or the
        /// mode is Both. For example, Green mode shows the green bowl and hides the orange one, and
        /// None hides every bowl.
        /// </summary>
        private Task SetAwardedRespinBowlAsync(Slot442BowlColor bowlColor, Lazy<ControlNode> bowl,
            Slot442ReSpinMode currentRespinMode, CancellationToken token)
        {
            var state = HideState;

            switch (currentRespinMode)
            {
                case Slot442ReSpinMode.Green when bowlColor == Slot442BowlColor.Green:
                case Slot442ReSpinMode.Orange when bowlColor == Slot442BowlColor.Orange:
                case Slot442ReSpinMode.Both:
                    state = StaticState;
                    break;
            }

            return bowl.Value.PostStateMachineEventAsync(state, token);
        }

        /// <summary>
        /// The trigger sound starts before the win state is posted. After the rewarded bowls
        /// finish, a further fixed wait follows.
        /// </summary>
        public async Task AwardAnimationAsync(CancellationToken token)
        {
            _bowlTriggerSoundNode.Value.PlaySound();
            await PlayAnimationForAwardedBowlAsync(BowlWinAnimation, token);
            await GameTimer.Wait(AwardAnimationDelay);
        }

        /// <summary>
        /// On recovery the respin mode comes from the start-game response, otherwise from the
        /// current spin response. Every bowl in the progression that has a node gets either
        /// "static" or "hide".
        /// </summary>
        public Task SetStaticBowlsStatesAsync(bool isRecovery, CancellationToken token)
        {
            var progression = _dataProvider.GetMilestones();

            if (progression.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }

            var currentRespinMode = isRecovery
                ? _startGameResponseProvider.Current.RespinMode
                : _spinResponseProvider.Current.RespinMode;

            try
            {
                var bowlTasks = new List<Task>();
                
                foreach (var model in progression)
                {
                    if (_bowlNodes.TryGetValue(model.Key, out var bowlNode))
                    {
                        bowlTasks.Add(SetAwardedRespinBowlAsync(model.Key, bowlNode, currentRespinMode, token));
                    }
                }

                return Task.WhenAll(bowlTasks);
            }
            catch (OperationCanceledException)
            {
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only milestones with Reward set are animated. Bowls without a node are skipped.
        /// </summary>
        private Task PlayAnimationForAwardedBowlAsync(string animation, CancellationToken token)
        {
            var progression = _dataProvider.GetMilestones();

            if (progression.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }

            try
            {
                var bowlTasks = new List<Task>();

                foreach (var model in progression)
                {
                    if (model.Value.Reward && _bowlNodes.TryGetValue(model.Key, out var bowlNode))
                    {
                        bowlTasks.Add(bowlNode.Value.PostStateMachineEventAsync(animation, token));
                    }
                }

                return Task.WhenAll(bowlTasks);
            }
            catch (OperationCanceledException)
            {
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing first lets a repeated call rebuild the map without Dictionary.Add throwing on
        /// duplicate keys.
        /// </summary>
        private void InitSlotNodes()
        {
            RemoveOldNodes();
            
            foreach (var bowlColor in System.Enum.GetValues(typeof(Slot442BowlColor)))
            {
                // Each lambda captures its own foreach variable, so each entry looks up the node
                // for its own color.
                var bowlNode = new Lazy<ControlNode>(() => _slotSceneProvider.SlotScene
                    .FindById<ControlNode>(string.Format(BowlPattern, ((Slot442BowlColor)bowlColor).Value())));

                _bowlNodes.Add((Slot442BowlColor)bowlColor, bowlNode);
            }
        }
        
        private void RemoveOldNodes()
        {
            _bowlNodes.Clear();
        }

        private const int FlyAndHitAnimationDelay = 1625;
        private const int AwardAnimationDelay = 1000;
        private const string BowlWinAnimation = "step_5";
        private const string BowlPattern = "bowl_{0}";
        private const string StagePattern = "step_{0}";

        private const string StaticState = "static";
        private const string HideState = "hide";

        private const string BowlUpgradeSoundControlNode = "bowl_upgrade_sound";
        private const string BowlTriggerSoundControlNode = "bowl_trigger_sound";

        private readonly Slot442BowlDataProvider _dataProvider;
        private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot442MaasSpinModel> _spinResponseProvider;
        private readonly ISlotSceneProvider _slotSceneProvider;

        private readonly Dictionary<Slot442BowlColor, Lazy<ControlNode>> _bowlNodes = new Dictionary<Slot442BowlColor, Lazy<ControlNode>>();
        private readonly ICondition _isRespinEnd;

        private readonly Lazy<SoundPlayerNode> _bowlUpgradeSoundNode;
        private readonly Lazy<SoundPlayerNode> _bowlTriggerSoundNode;
    }
}
