/*
 * Runs a pick-and-spin bonus round with up to eight picks: it turns the server response into round
 * messages for boosts, wheel sector contents, star prizes and the final win. At start it builds a
 * stack of wheel states, one per picked boost, by walking back from the response's final wheels.
 * It shows the earliest state first, then replays each boost's change before the round resumes.
 * Each later pick sends a selection message. During play it also sends a spin message whose start
 * and stop actions drive one rotation controller per active wheel. The last wheel to stop triggers
 * the big-win, finish and last-round messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
using ZALVETIA.Machines.Slot.SlotCommon.Slot166;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Ext.Scene;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Messaging;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    public class ProgressiveMiniGame166 : MiniGamePluginV3<MiniGame166BonusLevelResponse, Slot166Config>
    {
        /// <summary>
        /// Unused here; ReplayBoosts writes the same key as a literal.
        /// </summary>
        private const string ActivatedWheels = "ActivatedWheels";

        /// <summary>
        /// Wait per picked boost before the round is started again after the replay; GameTimer.Wait
        /// receives it multiplied by the boost count.
        /// </summary>
        private const int OneBoostShowDuration = 1100;

        private const int PicksCount = 8;

        /// <summary>
        /// Wheel states for the boost replay, filled by InitializeReplayBoosts. The top holds the
        /// state with every boost removed, which InitializeWheels pops; below it, one entry per
        /// boost in ascending priority. ReplayBoosts empties what is left.
        /// </summary>
        private Stack<BoostReplayData> _wheelsData;

        /// <summary>
        /// Boosts already picked according to the response, in the order of userChoices.
        /// </summary>
        private IList<MiniGame166BonusBoostItem> _boostItems;

        private ActionActivator _actionActivator;

        /// <summary>
        /// Pick positions 0..7 not yet chosen. ConvertResponseToMessage removes each new pick, and
        /// the rest are reported as dimmed at the end.
        /// </summary>
        private List<int> _notSelectedIndexes;

        private IList<string> _starPrizes;

        private ButtonNode _backToGameButton;

        /// <summary>
        /// One entry per configured wheel, indexed as in CustomConfig.ProgressBonusWheels; it is
        /// kept for the whole game, so IsActive, SectorIndex and Controller persist between
        /// messages.
        /// </summary>
        private readonly List<MiniGame166WheelInfo> _wheels = new List<MiniGame166WheelInfo>();

        private ControlNode _wheelTickSound;

        private ControlNode _boostPopup;

        private GameComponent _fade;

        /// <summary>
        /// The subgame id defaults to 166 and is passed on with the fixed value 1 to the base
        /// plugin.
        /// </summary>
        public ProgressiveMiniGame166(IGameService gameService, MinigameStartParams startParams, SlotsGame game,
            int subGameId = 166) : base(1, subGameId, gameService, startParams, game)
        {
        }

        protected override string GetConfigFileName()
        {
            return "bonus/config1.xml";
        }

        public override void CreateLoadingScreen()
        {
            // Created here and stopped in Stop, so Stop depends on the loading screen having been
            // created first.
            _actionActivator = new ActionActivator(SlotsGame.FramePulse, null);
        }

        public override void Initialize()
        {
            base.Initialize();
            // May be null if the scene has no such node; WheelSectorChanged tolerates that.
            _wheelTickSound = Scene.FindById<ControlNode>("wheel_spin_sound");
            var roundScene = MiniGameEngine.CurrentRound.Scene;
            // Leaving the round scene's appear state is what starts the boost popup or replay, so
            // boosts are shown only once the wheel scene is visible.
            roundScene.GetStateMachine().FindStateById("appear").Exited += OnBonusWheelShowed;
            AddFadeToSceneObject(roundScene);
        }

        public override void Stop()
        {
            base.Stop();
            _actionActivator.Stop();
        }

        /// <summary>
        /// Order matters: InitializeReplayBoosts reads _boostItems from InitializeBoosts, and
        /// InitializeWheels pops the stack InitializeReplayBoosts builds.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage message, MiniGame166BonusLevelResponse response)
        {
            base.InitializeStartMessage(message, response);
            InitializeBoosts(message, response);
            InitializeReplayBoosts(response);
            InitializeStars(message, response);
            InitializeWheels(message, response);
        }

        /// <summary>
        /// Rebuilds the picked boosts from the response and reports them as the current selection.
        /// The remaining pick count is the number of the eight positions not yet chosen, e.g. picks
        /// at 1 and 5 leave six.
        /// </summary>
        private void InitializeBoosts(IRoundMessage message, MiniGame166BonusLevelResponse response)
        {
            _boostItems = new List<MiniGame166BonusBoostItem>();
            for (var i = 0; i < response.userChoices.Count; i++)
            {
                var boostItem = GetBoostItem(response, i);
                _boostItems.Add(boostItem);
            }

            var selectedIndexes = _boostItems.Select(item => item.Index).ToArray();
            message.SelectionArgs = new SelectionEventArgs(selectedIndexes);
            // The literal 8 sets the pick range; a selection outside 0..7 is not removed by
            // Except.
            _notSelectedIndexes =
                Enumerable.Range(0, 8)
                    .Except(selectedIndexes)
                    .ToList();
            message.Picks = _notSelectedIndexes.Count;
        }

        /// <summary>
        /// Works backwards from the final wheels in the response. Boosts are taken from highest to
        /// lowest priority. Each one is pushed with the current state, then the state is stepped
        /// back through GetWheels. The last push holds the wheels with every boost stepped back.
        /// Popping therefore yields that base state first, then each boost with the state after it,
        /// ending with the highest priority boost and the response's own wheels.
        /// </summary>
        private void InitializeReplayBoosts(MiniGame166BonusLevelResponse response)
        {
            _wheelsData = new Stack<BoostReplayData>();
            var boostItems = _boostItems
                .Select(item => new
                {
                    BoostItem = item, 
                    Priority = Slot166BoostsHelper.GetPriority(item.BoostType, item.BoostValue)
                })
                .OrderByDescending(item => item.Priority)
                .ToArray();
            // Copied so that stepping back never changes response.wheelMessages, which
            // InitializeWheels and SetWheelsData still read.
            var wheels = CreateCopy(response.wheelMessages);
            foreach (var boostItem in boostItems)
            {
                _wheelsData.Push(new BoostReplayData(wheels, boostItem.BoostItem));
                wheels = GetWheels(wheels, boostItem.BoostItem.BoostType);
            }

            var lastBoostData = new BoostReplayData(wheels);
            _wheelsData.Push(lastBoostData);
        }

        /// <summary>
        /// Each prize is shortened to a display string before it is sent under StarsValues.
        /// </summary>
        private void InitializeStars(IRoundMessage message, MiniGame166BonusLevelResponse response)
        {
            _starPrizes =
                response.bonusGamePrizes.Select(
                        prize => prize.ToShortenedString(3, 3, "#.###", TypeExtensions.RoundingMode.Slots))
                    .ToArray();
            message.SetValue("StarsValues", _starPrizes);
        }

        /// <summary>
        /// Takes the base state from the top of the stack, so the wheels first show their contents
        /// without any boost. Activity still comes from the response's final wheel flags.
        /// </summary>
        private void InitializeWheels(IRoundMessage message, MiniGame166BonusLevelResponse response)
        {
            var lastBoostData = _wheelsData.Pop();
            for (var i = 0; i < CustomConfig.ProgressBonusWheels.Length; i++)
            {
                // Stop order of each wheel: wheel 0 stops last, and every other wheel i stops in
                // slot i-1. With three wheels, the slots are 2, 0 and 1.
                var wheelStopIndex = GetStopIndex(i);
                var wheelConfig = CustomConfig.ProgressBonusWheels[i];
                var provider = new ProgressiveWheelStateProvider(lastBoostData.Wheels[i]);
                _wheels.Add(new MiniGame166WheelInfo
                {
                    Index = i,
                    StopIndex = wheelStopIndex,
                    SectorsCount = wheelConfig.SectorsCount,
                    StartDuration = wheelConfig.StartDuration,
                    StopDuration = wheelConfig.StopDuration,
                    RotationDuration = wheelConfig.RotationDuration,
                    RotationFrequency = wheelConfig.RotationFrequency,
                    SectorChanged = i == 0 ? WheelSectorChangedMain : (Action<int>) WheelSectorChangedSmall,
                    IsActive = response.wheelMessages[i].active,
                    StateProvider = provider
                });
            }

            InitializeWheelsData(message);
        }

        /// <summary>
        /// Returns the position in the stop order, used both to stagger stop durations and to find
        /// the last wheel to stop.
        /// </summary>
        private int GetStopIndex(int i)
        {
            return i == 0 ? CustomConfig.ProgressBonusWheels.Length - 1 : i - 1;
        }

        private void WheelSectorChangedMain(int sector)
        {
            WheelSectorChanged("play");
        }

        private void WheelSectorChangedSmall(int sector)
        {
            WheelSectorChanged("play2");
        }

        /// <summary>
        /// Sends every sector of every wheel, with its index, state and formatted value, under keys
        /// such as Wheel0SectorsIndexes; SetWheelsData later sends only the sectors that changed.
        /// </summary>
        private void InitializeWheelsData(IRoundMessage message)
        {
            foreach (var wheel in _wheels)
            {
                var wheelStates = new List<string>();
                var wheelValues = new List<string>();
                var provider = wheel.StateProvider;
                for (var i = 0; i < wheel.SectorsCount; i++)
                {
                    wheelStates.Add(provider.GetState(i));
                    wheelValues.Add(provider.GetFormatedValue(i));
                }

                message.SetValue("Wheel" + wheel.Index + "SectorsIndexes", Enumerable.Range(0, wheel.SectorsCount).ToList());
                message.SetValue("Wheel" + wheel.Index + "SectorsStates", wheelStates);
                message.SetValue("Wheel" + wheel.Index + "SectorsValues", wheelValues);
            }
        }

        /// <summary>
        /// Copies each wheel's active flag and values into a new array, so changes to the copy
        /// leave the source untouched.
        /// </summary>
        private IList<WheelItem> CreateCopy(IList<WheelItem> baseArray)
        {
            var wheelCopies = new List<WheelItem>();
            foreach (var wheel in baseArray)
            {
                var item = new WheelItem
                {
                    active = wheel.active,
                    values = new double[wheel.values.Length]
                };
                wheel.values.CopyTo(item.values, 0);
                wheelCopies.Add(item);
            }

            return wheelCopies;
        }

        /// <summary>
        /// Gives the wheel state before the given boost was applied. Wheel boosts keep the values
        /// as they are. Star boosts add one to every negative value, e.g. -3 becomes -2. Any other
        /// boost halves every positive value, e.g. 200 becomes 100. Zero is left alone by both.
        /// </summary>
        private IList<WheelItem> GetWheels(IList<WheelItem> wheels, string boostType)
        {
            var copiedWheels = CreateCopy(wheels);
            if (Slot166BoostsHelper.IsWheelBoost(boostType))
            {
                return copiedWheels;
            }

            var action = Slot166BoostsHelper.IsStarsBoost(boostType) ? (Action<WheelItem>) ProcessStars : ProcessCoins;
            foreach (var item in copiedWheels)
            {
                action(item);
            }

            return copiedWheels;
        }

        private void ProcessCoins(WheelItem wheel)
        {
            var values = wheel.values;
            for (var i = 0; i < values.Length; i++)
            {
                if (values[i] > 0.0)
                {
                    values[i] /= 2.0;
                }
            }
        }

        private void ProcessStars(WheelItem wheel)
        {
            var values = wheel.values;
            for (var i = 0; i < values.Length; i++)
            {
                if (values[i] < 0.0)
                {
                    values[i] += 1.0;
                }
            }
        }

        /// <summary>
        /// A restored game reuses the start message built from the saved response and queues an
        /// autostart message, so the round begins without user input.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(MiniGame166BonusLevelResponse restore)
        {
            var message = new RoundMessage();
            InitializeStartMessage(message, restore);
            RestoreMessages.Add(new RoundMessage
            {
                Result = MessageResult.AutostartRound
            });
            return new NextRoundMessage(0, message);
        }

        /// <summary>
        /// With no picked boosts, play continues at once. Otherwise the round is paused. A restored
        /// game replays the boosts directly; a new game first shows the instruction popup, and its
        /// close button starts the replay.
        /// </summary>
        private void OnBonusWheelShowed()
        {
            if (_boostItems.Count != 0)
            {
                MiniGameEngine.CurrentRound.Pause();
                if (BonusGameState == BonusState.RESTORED)
                {
                    ReplayBoosts();
                    return;
                }

                CreateBoostsPopup();
                return;
            }

            ProcessAfterReplayMessage();
        }

        private void CreateBoostsPopup()
        {
            _boostPopup = MiniGameEngine.CurrentRound.Scene.BfSearch<ControlNode>("instruction");
            _boostPopup.PostStateMachineEventAsync("show");
            // The fade is kept so OnBackToGameClicked can remove and dispose it when the popup
            // closes.
            _fade = AddFadeToSceneObject(_boostPopup);
            _backToGameButton = MiniGameEngine.CurrentRound.Scene.BfSearch<ButtonNode>("x_button");
            _backToGameButton.Clicked += OnBackToGameClicked;
        }

        /// <summary>
        /// Adds a non-touchable fade layer, drawn at order 0 with id Fade, as a child of the given
        /// object. The cast requires the object to be a ContainerNode and throws
        /// InvalidCastException otherwise.
        /// </summary>
        private GameComponent AddFadeToSceneObject(GameComponent sceneObject, float fade = 0.75f)
        {
            var adapter = sceneObject.CreateAdapter(new FadeSceneObject(sceneObject.Game, fade)
            {
                DrawOrder = 0,
                IsTouchable = false,
                Id = "Fade"
            });
            ((ContainerNode) sceneObject).AddSceneAsChild((AbstractNode) adapter);
            return adapter;
        }

        private void OnBackToGameClicked()
        {
            // Unsubscribing first keeps a repeated click from starting the replay again.
            _backToGameButton.Clicked -= OnBackToGameClicked;
            _boostPopup.PostStateMachineEventAsync("default");
            _boostPopup.RemoveChild(_fade, ComponentRemoveMode.RemoveAndDispose);
            ReplayBoosts();
        }

        /// <summary>
        /// Pops each remaining boost entry in ascending priority and sends one boost message per
        /// boost. For a wheel boost, its value is sent as the index of the wheel it activates.
        /// Passing each entry's wheels to SetWheelsData reports only the sectors that the boost
        /// changed compared with the state shown before.
        /// </summary>
        private void ReplayBoosts()
        {
            while (_wheelsData.Count != 0)
            {
                var message = new RoundMessage(MessageResult.PlayBoostMessage);
                var boostData = _wheelsData.Pop();
                message.SetValue("ActivatedIndex", boostData.Index);
                message.SetValue("ActivatedState",
                    Slot166BoostsHelper.GetBoostId(boostData.BoostType, boostData.BoostValue));
                var isWheelBoost = Slot166BoostsHelper.IsWheelBoost(boostData.BoostType);
                message.SetValue("ActivatedWheels", isWheelBoost ? new[] {(int) boostData.BoostValue} : new int[0]);
                SetWheelsData(boostData.Wheels, message);
                MiniGameEngine.ProceedMessage(message, false);
            }

            // Called after all boost messages are queued, so the round resumes once every boost
            // has had its show time.
            UnlockAfterWait();
        }

        private async void UnlockAfterWait()
        {
            // The wait grows with the number of boosts, e.g. three boosts wait 3 × 1100.
            await GameTimer.Wait(_boostItems.Count * OneBoostShowDuration, null, default);
            MiniGameEngine.CurrentRound.Start();
            ProcessAfterReplayMessage();
        }

        private void ProcessAfterReplayMessage()
        {
            var message = new RoundMessage();
            MiniGameEngine.ProceedMessage(message, false);
        }

        /// <summary>
        /// As an iterator, this body runs only when the result is enumerated, so the pick is
        /// removed from _notSelectedIndexes at that point. The selection message always comes
        /// first. A spin message with the wheel start and stop actions follows only during live
        /// play, not for other bonus states.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(MiniGame166BonusLevelResponse response,
            int localSelection)
        {
            // Removing an index that is not in the list leaves it unchanged, so a repeated pick
            // does not lower the count twice.
            _notSelectedIndexes.Remove(localSelection);
            var message = new RoundMessage(MessageResult.PlaySelectionMessage)
            {
                SelectionArgs = GetSelectionArgs(localSelection),
                Picks = _notSelectedIndexes.Count
            };
            // The newest pick is the last entry in userChoices; its boost state and value go into
            // the selection message.
            SetBoostData(response, message);
            SetWheelsData(response.wheelMessages, message);
            ActivateWheels(response, message);
            yield return message;
            if (BonusGameState == BonusState.GAME)
            {
                var doBonusMessage = new RoundMessage(MessageResult.DoBonus);
                var wheelsToSpin = _wheels.Where(item => item.IsActive).ToArray();
                doBonusMessage.DynamicActions.Add("StartWheel", GetStartWheelsAnimation(response, wheelsToSpin));
                doBonusMessage.DynamicActions.Add("StopWheel", GetStopWheelsAnimation(response, wheelsToSpin));
                yield return doBonusMessage;
            }
        }

        private void SetBoostData(MiniGame166BonusLevelResponse response, RoundMessage message)
        {
            // Reads the last choice, so the response must contain at least one user choice.
            var boostItem = GetBoostItem(response, response.userChoices.Count - 1);
            message.SetValue("ActivatedState", boostItem.State);
            message.SetValue("ActivatedValue", boostItem.BoostValue);
        }

        /// <summary>
        /// Asks each wheel's provider to take the new values. Only providers that report a change
        /// contribute their changed sectors, with their win states and values. Unchanged wheels
        /// still get their three keys, but with empty lists. ActiveWheels lists the active wheels
        /// only when at least one wheel changed.
        /// </summary>
        private void SetWheelsData(IList<WheelItem> data, RoundMessage message)
        {
            var isWheelsChanged = false;
            foreach (var wheelInfo in _wheels)
            {
                var wheelValues = new List<string>();
                var wheelSectors = new List<int>();
                var wheelStates = new List<string>();
                var provider = wheelInfo.StateProvider;
                if (provider.TrySetChangedWheelsData(data[wheelInfo.Index]))
                {
                    isWheelsChanged = true;
                    for (var i = 0; i < wheelInfo.SectorsCount; i++)
                    {
                        if (provider.IsSectorChanged(i))
                        {
                            wheelStates.Add(provider.GetWinState(i));
                            wheelValues.Add(provider.GetFormatedValue(i));
                            wheelSectors.Add(i);
                        }
                    }
                }

                message.SetValue("Wheel" + wheelInfo.Index + "SectorsIndexes", wheelSectors);
                message.SetValue("Wheel" + wheelInfo.Index + "SectorsValues", wheelValues);
                message.SetValue("Wheel" + wheelInfo.Index + "SectorsStates", wheelStates);
            }

            var activeWheels = isWheelsChanged
                ? _wheels
                    .Where(wheel => wheel.IsActive)
                    .Select(item => item.Index)
                    .ToArray()
                : new int[0];
            message.SetValue("ActiveWheels", activeWheels);
        }

        /// <summary>
        /// Marks wheels that the response shows as active but that were not active yet, and reports
        /// only those newly activated indexes.
        /// </summary>
        private void ActivateWheels(MiniGame166BonusLevelResponse response, RoundMessage message)
        {
            var newIndexes = response.wheelMessages
                .Select((item, index) => new {Item = item, Index = index})
                .Where(a => a.Item.active)
                .Select(a => a.Index)
                .ToArray();
            var activatedWheels = _wheels
                .Where(item => !item.IsActive && newIndexes.Contains(item.Index))
                .ToArray();
            foreach (var wheel in activatedWheels)
            {
                wheel.IsActive = true;
            }

            message.SetValue("ActivatedWheels", activatedWheels.Select(item => item.Index).ToArray());
        }

        /// <summary>
        /// Pairs the choice at the given position with the icon at the same position, then finds
        /// that icon's boost by id. First throws InvalidOperationException if no boost message has
        /// that id.
        /// </summary>
        private MiniGame166BonusBoostItem GetBoostItem(MiniGame166BonusLevelResponse response, int index)
        {
            var selection = response.userChoices[index];
            var icon = (int) response.icons[index];
            var boost = response.bonusGameBoostMessages.First(item => item.id == icon);
            return new MiniGame166BonusBoostItem(selection, boost.boostType, boost.boostValue);
        }

        /// <summary>
        /// Posting default before the target state returns the sound node to its default state, so
        /// each sector change enters the play state again.
        /// </summary>
        private void WheelSectorChanged(string state)
        {
            _wheelTickSound?.PostStateMachineEvent("default");
            _wheelTickSound?.PostStateMachineEvent(state);
        }

        /// <summary>
        /// All given wheels start together; each one's action lasts at least its StartDuration.
        /// </summary>
        private AbstractIntervalAction GetStartWheelsAnimation(MiniGame166BonusLevelResponse response,
            IEnumerable<MiniGame166WheelInfo> wheels)
        {
            return new ParallelInterval(wheels.Select(wheel => GetStartWheelAnimation(response, wheel)).ToArray());
        }

        private AbstractIntervalAction GetStartWheelAnimation(MiniGame166BonusLevelResponse response,
            MiniGame166WheelInfo wheel)
        {
            // The controller is created only when this action runs, so the stop action for the
            // same wheel must run after it.
            var rotationInit = new FuncIntervalAction(() =>
            {
                wheel.Controller = CreateRotationController(wheel);
                StartWheel(response, wheel);
            }, true);
            var delay = new DelayAction(wheel.StartDuration);
            return new SequenceInterval(rotationInit, delay);
        }

        /// <summary>
        /// Binds the controller to the scene node with id wheel_ plus the wheel index.
        /// </summary>
        private RobinHoodWheelController CreateRotationController(WheelInfo wheel)
        {
            var wheelId = $"wheel_{wheel.Index}";
            return new RobinHoodWheelController(MiniGameEngine.CurrentRound.Scene.FindById(wheelId),
                wheel.SectorsCount, 0.0f);
        }

        private void StartWheel(MiniGame166BonusLevelResponse response, MiniGame166WheelInfo wheel)
        {
            wheel.Controller.Start(wheel.StartDuration, wheel.RotationFrequency);
            // Each start uses a new controller, so these handlers are attached to that controller
            // only.
            wheel.Controller.WheelStopped += () => OnWheelStopped(response, wheel);
            wheel.Controller.SectorChanged += wheel.SectorChanged;
        }

        /// <summary>
        /// Each active wheel gets its position among the active wheels as SectorIndex, which is its
        /// index into response.values. With wheels 0 and 2 active, wheel 0 reads values[0] and
        /// wheel 2 reads values[1]. Wheels are then ordered by StopIndex, and each one's position
        /// in that order staggers its stop.
        /// </summary>
        private AbstractIntervalAction GetStopWheelsAnimation(MiniGame166BonusLevelResponse response,
            IEnumerable<MiniGame166WheelInfo> wheels)
        {
            var startIndex = 0;
            foreach (var wheel in wheels)
            {
                wheel.SectorIndex = startIndex++;
            }

            return new ParallelInterval(
                wheels.OrderBy(item => item.StopIndex)
                    .Select((wheel, i) => GetStopWheelAnimation(response, wheel, i))
                    .ToArray());
        }

        /// <summary>
        /// The target sector is counted back from the sector count. With 12 sectors, a value of 3
        /// gives 9, and a value of 0 gives 12 % 12 = 0. The stop duration grows by WheelStopDelay
        /// per place in the stop order: the third wheel to stop gets StopDuration + 2 ×
        /// WheelStopDelay. The stop begins after the wheel's RotationDuration.
        /// </summary>
        private AbstractIntervalAction GetStopWheelAnimation(MiniGame166BonusLevelResponse response,
            MiniGame166WheelInfo wheel, int startIndex)
        {
            int synchronizationTime;
            var responseValue = response.values[wheel.SectorIndex];
            var sectorForController = (wheel.SectorsCount - responseValue) % wheel.SectorsCount;
            var duration = wheel.StopDuration + startIndex * CustomConfig.WheelStopDelay;
            var stopWheel = new FuncIntervalAction(() =>
                {
                    wheel.Controller.Stop(sectorForController, duration, out synchronizationTime);
                }, true);
            return new SequenceInterval(GetRotateWheelAnimation(wheel), stopWheel);
        }

        private AbstractIntervalAction GetRotateWheelAnimation(WheelInfo wheel)
        {
            return new DelayAction(wheel.RotationDuration);
        }

        /// <summary>
        /// Every stopped wheel sends a sparkle message for its result. Only the active wheel with
        /// the highest StopIndex, which gets the longest stop duration, goes on to send the end
        /// messages.
        /// </summary>
        private void OnWheelStopped(MiniGame166BonusLevelResponse response, MiniGame166WheelInfo wheel)
        {
            var message = new RoundMessage(MessageResult.SparkleMessage);
            message.SetValue("SparkleIndex", wheel.Index);
            var sparkleState = wheel.StateProvider.GetSparkleState(response.values[wheel.SectorIndex]);
            message.SetValue("SparkleState", sparkleState);
            MiniGameEngine.ProceedMessage(message, false);
            var lastStopIndex = _wheels.Where(item => item.IsActive).Max(item => item.StopIndex);
            if (wheel.StopIndex != lastStopIndex)
            {
                return;
            }

            ProcessEndMessages(response);
        }

        /// <summary>
        /// Counts stars from the values the active wheels stopped on: negative values are stars and
        /// positive ones are not. For example, -2, -1 and 50 give 3 stars. Big win, finish and
        /// last-round messages are sent in that order.
        /// </summary>
        private void ProcessEndMessages(MiniGame166BonusLevelResponse response)
        {
            var starsCount = _wheels.Where(item => item.IsActive)
                .Select(wheelInfo => wheelInfo.StateProvider.GetValue(response.values[wheelInfo.SectorIndex]))
                .Where(value => value < 0.0)
                .Select(value => Math.Abs(value))
                .Sum(value => (int) value);
            ProcessBigWinMessage(response, starsCount);
            MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.FinishBonus), false);
            ProcessLastRoundMessage(response);
        }

        private void ProcessBigWinMessage(MiniGame166BonusLevelResponse response, int starsCount)
        {
            var message = new RoundMessage(MessageResult.PlayBigWin);
            message.SetValue("StarsCount", starsCount);
            // Boosts whose id is not among the response icons, in shuffled order, are shown dimmed
            // on the picks that were never chosen.
            var dimmedStates = response.bonusGameBoostMessages
                .Where(item => !response.icons.Contains(item.id))
                .Select(item => new MiniGame166BonusBoostItem(item.id, item.boostType, item.boostValue).State)
                .Randomize()
                .ToArray();
            message.SetValue("DimmedIndexes", _notSelectedIndexes);
            message.SetValue("DimmedStates", dimmedStates);
            // The total win is cast to long, so any fractional part is dropped.
            message.TotalWin = (long) response.totalWin;
            MiniGameEngine.ProceedMessage(message, false);
        }

        private void ProcessLastRoundMessage(MiniGame166BonusLevelResponse response)
        {
            var message = GetFinishMessage(response);
            var roundMessage = new NextRoundMessage(MiniGameEngine.LastRoundIndex, message);
            MiniGameEngine.ProceedMessage(roundMessage, false);
        }

        protected override IRoundMessage GetFinishMessage(MiniGame166BonusLevelResponse response, string formula = null)
        {
            var message = new RoundMessage();
            message.SetValue("TotalWinResult", (long) response.totalWin);
            return message;
        }

        /// <summary>
        /// Only wheels that have been spun have a controller, hence the null check.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (var wheelInfo in _wheels)
            {
                wheelInfo.Controller?.Dispose();
            }
        }
    }
}
