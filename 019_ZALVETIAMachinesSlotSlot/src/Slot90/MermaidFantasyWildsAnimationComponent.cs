/*
 * Plays the wild overlays for the three short reels. When a spin request is left, the three
 * visible cells of each short reel are classed from the response. A short reel with wilds arms the
 * delay for its partner long reel, and a popup-open message is sent once. As each short reel
 * stops, its overlay is shown. Partial states post an overlay event and turn the three cells into
 * ordinary wilds, and the delay is disarmed when the animation ends. The blackout is shown after a
 * timer and reset when the sixth reel stops. Initialize must run after Load, and Run hides the
 * overlays again.
 */
using System;
using System.Linq;
using System.Threading;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;
using GameTimer = Evtero.GameTimer;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyWildsAnimationComponent : SlotComponent, IRunnerComponent
    {
        private const string WILDS_SCENE_PATH = "slot/wild/wild.object";
        private const string WILD_PATTERN = "wild_{0}";
        private const string SHORT_REEL_WILD = "child_1";
        private const string ANIM_PATTERN = "anim";
        private const string FADE_ID = "blackout";
        private const string SHOW_STATE = "show";
        private const string DEFAULT_STATE = "default";

        private const int SHORT_REEL_LENGTH = 3;
        private const int SHORT_REEL_COUNT = 3;
        private const int REEL_COUNT = 6;
        private const int SHOW_FADE_DELAY = 2500;

        private GameComponent _slotScene;
        private BaseReelsGame _reelsGame;
        private MermaidFantasyReelEngine _reelEngine;
        private IGraphicsSlotParams _slotParams;
        private IResourceFactory _resourceFactory;

        /// <summary>
        /// Indexed by short reel. It is written for each response in MakeRequestOnParamedExited and
        /// read when that reel stops.
        /// </summary>
        private readonly WildsState[] _wildsStates = new WildsState[SHORT_REEL_COUNT];
        private readonly AbstractNode[] _sceneWilds = new AbstractNode[SHORT_REEL_COUNT];
        private readonly ControlNode[] _shortReelWilds = new ControlNode[SHORT_REEL_COUNT];
        private Evtero.Entities.Index _drawIdx;
        private ControlNode _fadeScene;
        private int _offsetShortReel;
        
        public override void Load(LoadContext context)
        {
            _slotScene = context.Scene;
            _reelsGame = context.ReelsGame;
            _slotParams = context.SlotParams;
            _resourceFactory = context.ResourceFactory;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
        }
        public override void Initialize()
        {
            MermaidFantasyUtils.Init();
            // The number of rows above the short cells: 7 rows minus 3 gives 4, which matches
            // OFFSET_SHORT_REEL.
            _offsetShortReel = _slotParams.SlotRows - SHORT_REEL_LENGTH;
            // Requires MermaidFantasyReelEngine; any other engine type leaves null here, and the
            // subscription below throws.
            _reelEngine = _reelsGame.ReelEngine as MermaidFantasyReelEngine;
            _reelEngine.ReelStoped += ReelEngineOnReelStopped;
            _drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

            for (var i = 0; i < SHORT_REEL_COUNT; i++)
            {
                var sceneWild = _resourceFactory.Load<AbstractNode>(WILDS_SCENE_PATH);
                _sceneWilds[i] = sceneWild;
                _shortReelWilds[i] = sceneWild.BfSearch<ControlNode>(SHORT_REEL_WILD);
                // Each overlay goes into its holder, wild_holder_0 to wild_holder_2, and starts
                // hidden.
                _slotScene.BfSearch<ControlNode>(string.Format("wild_holder_{0}", i)).AddChild(sceneWild);
                sceneWild.SetVisibility(false);
            }
            _fadeScene = _slotScene.BfSearch<ControlNode>(FADE_ID);

        }

        /// <summary>
        /// Refreshes the state of every short reel from the new response. The popup-open message is
        /// sent at most once, however many reels have wilds.
        /// </summary>
        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            var fadeHolderHide = true;
            for (var i = 0; i < MermaidFantasyConstats.SHORT_REELS.Length; i++)
            {
                _wildsStates[i] = FindWildsState(current, i);
                if (_wildsStates[i] != WildsState.None)
                {
                     MermaidFantasyUtils.DelayReel(i, true);
                     if (fadeHolderHide)
                     {
                         fadeHolderHide = false;
                         MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
                     }
                }
            }
        }

        private async void ReelEngineOnReelStopped(int reelIndex)
        {
            // Reel index 5 is the last of six, so its stop resets the blackout before the
            // short-reel checks run.
            if (reelIndex + 1 == REEL_COUNT)
                HideFadeHolder();

            if (!MermaidFantasyConstats.SHORT_REELS.Contains(reelIndex))
                return;

            WildsState wildsState = _wildsStates[reelIndex];
            if(wildsState == WildsState.None)
                return;

            _sceneWilds[reelIndex].SetVisibility(true);

            // A Full reel needs no positioning, so its overlay only plays its animation. Partial
            // states post wild_<state value>, such as wild_4, then set rows 4 to 6 of the
            // force-stopped entities to the ordinary wild; a missing entity is skipped.
            if (wildsState != WildsState.Full)
            {
                await _shortReelWilds[reelIndex].PostStateMachineEventAsync(string.Format(WILD_PATTERN, (int)wildsState));

                for (var i = MermaidFantasyConstats.OFFSET_SHORT_REEL; i < SHORT_REEL_LENGTH + MermaidFantasyConstats.OFFSET_SHORT_REEL; i++)
                {
                    var entity = _reelEngine.GetForceStopedEntity(reelIndex, i);
                    entity?.Set(_drawIdx, MermaidFantasyConstats.ORDINARY_WILD_INDEX);
                        
                }
            }
            // The animation starts before the child is reset and the blackout timer is set. The
            // partner long reel's delay is disarmed only after the animation completes.
            var anim = _sceneWilds[reelIndex].PostStateMachineEventAsync(ANIM_PATTERN);
            _shortReelWilds[reelIndex].PostStateMachineEvent(DEFAULT_STATE);
            ShowFadeHolder(SHOW_FADE_DELAY);
            await anim;
            MermaidFantasyUtils.DelayReel(reelIndex,false);
        }

        private async void ShowFadeHolder(int fadeDelay)
        {
            // Waits 2.5 seconds with a token that cannot be cancelled, then shows the blackout.
            await GameTimer.Wait(fadeDelay, null, new CancellationToken());
            _fadeScene.PostStateMachineEvent(SHOW_STATE);
        }

        private void HideFadeHolder()
        {
            _fadeScene.PostStateMachineEvent(DEFAULT_STATE);
        }

        private WildsState FindWildsState(SpinResponse current, int reelIndex)
        {
            // Drops the rows above the short window, leaving its three cells.
            var shortReel = current.ViewReels[reelIndex].Skip(_offsetShortReel).ToList();
            var shortReelFsCount = shortReel.Where(icon => icon == MermaidFantasyConstats.FRESPINS_WILD_INDEX).ToList();
            var shortReelWilds = shortReel.Where(icon => icon == MermaidFantasyConstats.ORDINARY_WILD_INDEX).ToList();

            // Three free-spin wilds, or three ordinary wilds, make the state Full.
            if (shortReelFsCount.Count == SHORT_REEL_LENGTH || shortReelWilds.Count == SHORT_REEL_LENGTH)
                return WildsState.Full;

            if (shortReelFsCount.Count > 0)
            {
                var result = 0;
                for (var i = 0; i < shortReel.Count; i++)
                {
                    if (shortReel[i] == MermaidFantasyConstats.FRESPINS_WILD_INDEX)
                    {
                        // Positions 0, 1 and 2 add 1, 3 and 5, so each set of free-spin wild
                        // positions gets its own sum. Only free-spin wilds count here.
                        var step = i*2 + 1;
                        result += step;
                    }
                }
                return (WildsState) result;
            }
                

            return WildsState.None;
        }

        public override void Unsubscribe()
        {
            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= ReelEngineOnReelStopped;
            }

            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
            }
        }

        /// <summary>
        /// Resets every overlay to its default state and hides it.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            for (int i = 0; i < _sceneWilds.Length; i++)
            {
                _sceneWilds[i].PostStateMachineEvent(DEFAULT_STATE);
                _sceneWilds[i].SetVisibility(false);
            }
        }

        /// <summary>
        /// The values are the sums FindWildsState builds. Position 0 alone gives 1, position 1
        /// alone gives 3 and position 2 alone gives 5. Positions 0 and 1 give 4, and positions 1
        /// and 2 give 8. The value 9 marks a full reel.
        /// </summary>
        private enum WildsState
        {
            None = 0,
            UpOne = 8,
            UpTwo = 5,
            Center = 3,
            DownOne = 4,
            DownTwo = 1,
            Full = 9,
        }
    }
}
