using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Actions.Interval;
using Evtero.Actions;
using Evtero.Ext;
using Evtero.Utils;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using System;
using System.Linq;
using System.Collections.Generic;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    using Slots.Common.API.Model.Machine;


    /// <summary>
    ///     Slot 93 feature component.
    /// </summary>
    internal class Slot93FeatureComponent : EnvironmentComponent,
        IListener<StopPressed>, IListener<StopAutoSpinPressed>, IListener<Slot93Events.StartGameResponseReceived>
    {
        private const int MaxRandomVoices = 7;

        /// <summary>
        ///     Random generator.
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        ///     Sand falls.
        /// </summary>
        private readonly List<ControlNode> _sandFalls = new List<ControlNode>();

        /// <summary>
        ///     Game scene.
        /// </summary>
        private GameComponent _gameScene;

        /// <summary>
        ///     Giant icon.
        /// </summary>
        private ControlNode _giantIcon;

        /// <summary>
        ///     Random voice.
        /// </summary>
        private ControlNode _randomVoice;

        /// <summary>
        ///     Free spins BG.
        /// </summary>
        private ControlNode _freeSpinsBg;

        /// <summary>
        ///     Falling sand sound;
        /// </summary>
        private SoundPlayerNode _fallSound;

        ///<summary>
        ///     response wrapper
        ///</summary>
        private ResponseWrapper _responseWrapper;

        /// <summary>
        /// Current giant icon animation.
        /// </summary>
        private AbstractIntervalAction _currentGiantIconAction;

        /// <summary>
        /// Current giant icon animation (skipped).
        /// </summary>
        private AbstractIntervalAction _currentGiantIconSkipAction;

        /// <inheritdoc />
        public override void ProcessEnvironment()
        {
            // Sand falls are stored by list position, with a null entry kept for a missing node.
            CollectSandFalls(((GameEnvironment)this.MachineEnvironment).ReelConfig.ReelCount);
        }

        /// <inheritdoc />
        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);

            _gameScene = scene;
            _randomVoice = _gameScene.FindById<ControlNode>("random_voice");
            _freeSpinsBg = _gameScene.FindById<ControlNode>("fs_bg");
        }

        private Slots.Common.Machines.IResourceFactory _resourceFactory;

        /// <inheritdoc />
        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
            _resourceFactory = context.ResourceFactory;

            var collapsing = context.SoundsScene.FindById<ControlNode>("collapsing");
            if (collapsing != null && collapsing.Children.Count > 0)
            {
                _fallSound = collapsing.Children[0] as SoundPlayerNode;
            }
        }



        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();
            if (_responseWrapper.REStartGameResponse != null)
            {
                ShowInitialGiantIcon(_responseWrapper.REStartGameResponse.InitialReels);
            }
        }


        /// <inheritdoc />
        public override void Subscribe()
        {
            base.Subscribe();

            MachineEnvironment.EventAggregator.AddListener(this);
        }

        /// <inheritdoc />
        public override void Unsubscribe()
        {
            base.Unsubscribe();

            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        /// <inheritdoc />
        public void Handle(StopPressed message)
        {
            DoGiantIconSkip();
        }

        /// <inheritdoc />
        public void Handle(StopAutoSpinPressed message)
        {
            DoGiantIconSkip();
        }

        /// <inheritdoc />
        public void Handle(Slot93Events.StartGameResponseReceived message)
        {
            // Same path as Initialize, used when the start game response arrives after the
            // component is already running.
            ShowInitialGiantIcon(message.Response.InitialReels);
        }

        /// <summary>
        ///     Gets the falling sound.
        /// </summary>
        /// <returns>Sound player node.</returns>
        public SoundPlayerNode GetFallSound()
        {
            return _fallSound;
        }

        /// <summary>
        ///     Loads the giant icon.
        /// </summary>
        private void LoadGiantIcon()
        {
            // The icon is loaded once and reused; later calls return at once.
            if (_giantIcon != null)
            {
                return;
            }

            var holder = _gameScene.FindById<ControlNode>("door_holder");
            if (holder == null)
            {
                return;
            }

            _giantIcon = _resourceFactory.Load<AbstractNode>("slot/scatterpay.object") as ControlNode;
            if (_giantIcon == null)
            {
                return;
            }

            holder.AddChild(_giantIcon);
        }

        /// <summary>
        ///     Collects sand falls.
        /// </summary>
        /// <param name="reelsCount">
        ///     The reels count.
        /// </param>
        private void CollectSandFalls(int reelsCount)
        {
            for (int i = 0; i < reelsCount; ++i)
            {
                var sandFall = _gameScene.FindById<ControlNode>("sands_fall_" + i);
                _sandFalls.Add(sandFall);
            }
        }

        /// <summary>
        ///     Gets the reel animation.
        /// </summary>
        /// <param name="reel">
        ///     The reel.
        /// </param>
        /// <param name="animName">
        ///     The animation name.
        /// </param>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        private AbstractIntervalAction GetReelAnimation(int reel, string animName)
        {
            // Reels with no sand fall node or state machine get an empty action, so callers can
            // always run the result.
            if (reel >= _sandFalls.Count || _sandFalls[reel]?.StateMachine == null)
            {
                return new EmptyIntervalAction();
            }

            var state = _sandFalls[reel].StateMachine.FindStateById(animName);
            return state != null ? state.EnterAction : new EmptyIntervalAction();
        }

        /// <summary>
        ///     Determines whether is free spins.
        /// </summary>
        /// <returns>True/false.</returns>
        private bool IsFreeSpins()
        {
            if (_freeSpinsBg?.StateMachine?.GetActiveStates() == null)
            {
                return false;
            }

            // Either active background state counts as free spins, whether or not its sound plays.
            return _freeSpinsBg.StateMachine.GetActiveStates().Any(p => p.Id == "show" || p.Id == "without_sound");
        }

        /// <summary>
        ///     Gets the falling animation.
        /// </summary>
        /// <param name="reel">
        ///     The reel.
        /// </param>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        public AbstractIntervalAction GetStartFallAnimation(int reel)
        {
            return GetReelAnimation(reel, IsFreeSpins() ? "free_spin" : "regular_spin");
        }

        /// <summary>
        ///     Gets the falling animation.
        /// </summary>
        /// <param name="reel">
        ///     The reel.
        /// </param>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        public AbstractIntervalAction GetResetFallAnimation(int reel)
        {
            return GetReelAnimation(reel, "default");
        }

        /// <summary>
        ///     Gets the giant icon size.
        /// </summary>
        /// <param name="viewReels">
        ///     The view reels.
        /// </param>
        /// <returns>
        ///     The size.
        /// </returns>
        public string GetGiantIconSize(List<List<int>> viewReels)
        {
            // Icon id 0 at the top of the first reel marks the giant icon; without it there is no
            // size and callers skip the effect.
            if (viewReels[0][0] != 0)
            {
                return string.Empty;
            }

            // Counts leading reels whose top cell is 0; the width is that count and the height is
            // the full reel length, e.g. reels 0 to 2 starting with 0 on 4 rows give "3x4".
            var i = 1;
            for (; i < viewReels.Count; ++i)
            {
                if (viewReels[i][0] != 0)
                {
                    break;
                }
            }

            return i + "x" + viewReels[0].Count;
        }

        /// <summary>
        ///     Shows the initial giant icon.
        /// </summary>
        /// <param name="initialReels">
        ///     The initial reels.
        /// </param>
        private void ShowInitialGiantIcon(List<List<int>> initialReels)
        {
            if (initialReels == null)
            {
                return;
            }

            // The reels are flipped before measuring, because GetGiantIconSize reads
            // viewReels[i][0] as the top of reel i.
            var flipReels = IconConverter.FlipReels(initialReels);
            var size = GetGiantIconSize(flipReels);
            if (string.IsNullOrEmpty(size))
            {
                return;
            }

            LoadGiantIcon();
            if (_giantIcon != null)
            {
                // Posting "default" first resets the state machine, so the show state is entered
                // again even if it was already active.
                _giantIcon.PostStateMachineEvent("default");
                _giantIcon.PostStateMachineEvent("show_" + size);
            }
        }

        /// <summary>
        ///     Gets the giant icon animation.
        /// </summary>
        /// <param name="animName">
        ///     The animation name.
        /// </param>
        /// <param name="winAmount">
        ///     The win amount.
        /// </param>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        private AbstractIntervalAction GetGiantIconAnimation(string animName, long winAmount)
        {
            if (_giantIcon == null)
            {
                LoadGiantIcon();
            }

            // This throws if LoadGiantIcon could not create the icon (no holder or no resource),
            // because _giantIcon stays null.
            if (_giantIcon.StateMachine == null)
            {
                return new EmptyIntervalAction();
            }

            // The amount text is only rewritten for positive wins; on zero it keeps its last
            // value.
            if (winAmount > 0L)
            {
                var txt = _giantIcon.FindById<RenderStatesNode>("win_txt_anim")?.FindById<BitmapTextNode>("txt");
                if (txt != null)
                {
                    txt.TextRenderer.Text = winAmount.ToCommaSeparatedString();
                }
            }

            var state = _giantIcon.StateMachine.FindStateById(animName);
            return state != null ? state.EnterAction : new EmptyIntervalAction();
        }

        /// <summary>
        ///     Gets the giant icon animation.
        /// </summary>
        /// <param name="iconSize">
        ///     The icon size.
        /// </param>
        /// <param name="winAmount">
        ///     The win amount.
        /// </param>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        public AbstractIntervalAction GetGiantIconStartAnimation(string iconSize, long winAmount)
        {
            return _currentGiantIconAction = GetGiantIconAnimation("anim_" + iconSize, winAmount);
        }

        /// <summary>
        ///     Gets the skip giant icon animation.
        /// </summary>
        /// <param name="iconSize">
        ///     The icon size.
        /// </param>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        public AbstractIntervalAction GetGiantIconSkipAnimation(string iconSize, long winAmount)
        {
            _currentGiantIconSkipAction = GetGiantIconAnimation("skip_" + iconSize, winAmount);
            // Removing before adding keeps one subscription even when this is called again for the
            // same action.
            _currentGiantIconSkipAction.Beginning -= RemoveGiantIconSkipAnimation; // To be sure
            _currentGiantIconSkipAction.Beginning += RemoveGiantIconSkipAnimation;

            _currentGiantIconSkipAction.Done -= ResetGiantIconAnimations; // To be sure
            _currentGiantIconSkipAction.Done += ResetGiantIconAnimations;
            return _currentGiantIconSkipAction;
        }

        /// <summary>
        ///     Stops all the animations and begin skip one.
        /// </summary>
        private void DoGiantIconSkip()
        {
            // Detaching Beginning first means the skip animation is not ended by its own start, so
            // it plays to the end after a stop press.
            if (_currentGiantIconSkipAction != null)
            {
                _currentGiantIconSkipAction.Beginning -= RemoveGiantIconSkipAnimation;
            }

            // Ending the main animation lets the sequence move on to the skip animation; with
            // nothing running this does nothing.
            _currentGiantIconAction?.End();
        }

        /// <summary>
        ///     Removes giant icon skip animation.
        /// </summary>
        private void RemoveGiantIconSkipAnimation()
        {
            // While this handler is attached, the skip animation ends as soon as it begins, so it
            // only plays fully after DoGiantIconSkip detaches it.
            _currentGiantIconSkipAction?.End();
        }

        /// <summary>
        ///     Resets giant icon animations.
        /// </summary>
        private void ResetGiantIconAnimations()
        {
            // Clearing both after the skip finishes means a later stop press cannot end an old
            // animation.
            _currentGiantIconAction = null;
            _currentGiantIconSkipAction = null;
        }

        /// <summary>
        ///     Gets the giant icon reset animation.
        /// </summary>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        public AbstractIntervalAction GetGiantIconResetAnimation()
        {
            return GetGiantIconAnimation("default", 0);
        }

        /// <summary>
        ///     Gets the random voice animation.
        /// </summary>
        /// <returns>
        ///     The <see cref="AbstractIntervalAction" />.
        /// </returns>
        public AbstractIntervalAction GetRandomVoiceAnimation()
        {
            if (_responseWrapper == null || _responseWrapper.SpinResult == null
                || !CheckRandomVoiceConditions(_responseWrapper.SpinResult))
            {
                return new EmptyIntervalAction();
            }

            // The voice is chosen when the action runs, not when it is built.
            return new FuncIntervalAction(PlayRandomVoice);
        }

        /// <summary>
        ///     Plays a random voice.
        /// </summary>
        private void PlayRandomVoice()
        {
            if (_randomVoice == null)
            {
                return;
            }

            // A reset to "default" before each line lets the same voice state play again.
            _randomVoice.PostStateMachineEvent("default");
            // Next's upper bound is exclusive, so the events are vo_0 to vo_6.
            _randomVoice.PostStateMachineEvent("vo_" + _random.Next(0, MaxRandomVoices));
        }

        /// <summary>
        ///     Checks random voice conditions.
        /// </summary>
        /// <param name="spinResult">
        ///     The spin result.
        /// </param>
        /// <returns>
        ///     True/false.
        /// </returns>
        private bool CheckRandomVoiceConditions(SpinResult spinResult)
        {
            // No voice when the giant icon is on screen, so it does not overlap that win.
            if (spinResult.viewReels != null && spinResult.viewReels[0][0] == 0)
            {
                return false;
            }
            if (spinResult.winLines == null || spinResult.winLines.Count == 0)
            {
                return false;
            }
            // A single win on line id 0 is left out; the voice needs other line wins.
            if (spinResult.winLines.Count == 1 && spinResult.winLines[0].lineId == 0)
            {
                return false;
            }

            // The win must be more than three times the total stake, e.g. 20 lines at bet 5 need
            // more than 300.
            return spinResult.winAmount > spinResult.linesCount * spinResult.bet.value * 3;
        }
    }
}
