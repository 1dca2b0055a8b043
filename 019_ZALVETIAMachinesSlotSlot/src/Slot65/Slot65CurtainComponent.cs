/*
 * Looks for a curtain icon at the same position on every reel after a spin, then plays a combined
 * animation. After a one-second pause the curtain at that index comes down while the Musketeer
 * animates and then shows. Run holds the spin awaiter until that animation is done. The matching
 * curtain-up action is stored and played when the next spin request begins, through the same
 * shared action activator. When free spins end and Aramis is the current musketeer, the musketeer
 * and curtain nodes are cleared.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    /// <summary>
    /// On this machine a curtain comes down over a reel line when the curtain icon
    /// lands on the same line of every reel. The Musketeer appears meanwhile, and
    /// the curtain goes up when the next spin request starts.
    /// </summary>
    class Slot65CurtainComponent : SlotComponent,
        IMusketeerType,
        IListener<ReelsEngine.EventArgs.FreeSpins.End>,
        IRunnerComponent
    {
        GameComponent _gameScene;
        ResponseWrapper _responseWrapper;
        AbstractNode _musketeerHolder;
        AbstractNode _curtainHolder;
        readonly int _curtainID;
        /// <summary>
        /// Every animation this component starts goes through this one activator, and assigning a
        /// new action replaces the one it held.
        /// </summary>
        ActionActivator _actionActivator;
        MusketeerComponent _musketeerComponent;
        FooterComponent _footerComponent;
        BaseReelsGame _reelsGame;
        /// <summary>
        /// Curtain-up action waiting for the next spin request; it is null when nothing is pending.
        /// </summary>
        AbstractIntervalAction _curtainUpAction;

        const int CURTAIN_DELAY = 1000; // delay before the curtain comes down

        /// <param name="musketeerComponent">Component managing musketeer instances</param>
        /// <param name="curtainID">Curtain icon identifier</param>
        public Slot65CurtainComponent(MusketeerComponent musketeerComponent, FooterComponent footerComponent, int curtainID)
        {
            _curtainID = curtainID;
            _musketeerComponent = musketeerComponent;
            _footerComponent = footerComponent;
        }

        public MusketeerType GetMusketeerType()
        {
            return MusketeerType.Aramis;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            // With a null context these fields stay null, and Run then exits early because
            // _responseWrapper is null.
            if (context != null)
            {
                _gameScene = context.GameScene;
                _reelsGame = context.ReelsGame;
                _responseWrapper = context.ResponseWrapper;
            }
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            MachineEnvironment.EventAggregator.AddListener(this);
            _musketeerHolder = scene.FindById<AbstractNode>(MusketeerHelper.MUSKETEER_HOLDER_NAME);
            _curtainHolder = scene.FindById<AbstractNode>(MusketeerHelper.CURTAIN_HOLDER_NAME);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            MachineEnvironment.EventAggregator.RemoveListener(this);
            // Guarded because Load may have left _reelsGame null.
            if (_reelsGame != null && _reelsGame.GameLogic != null)
                _reelsGame.GameLogic.MakeRequest.Entering -= UpCurtain;
            _gameScene = null;
            _responseWrapper = null;
            _musketeerHolder = null;
            _curtainHolder = null;
            _actionActivator = null;
            _musketeerComponent = null;
            _reelsGame = null;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Relies on Load having set _reelsGame; Unload removes this handler again.
            _reelsGame.GameLogic.MakeRequest.Entering += UpCurtain;
        }

        public void Handle(ReelsEngine.EventArgs.FreeSpins.End e)
        {
            RemoveMusketeer();
        }

        ActionActivator GetActionActivator(AbstractAction action)
        {
            // On first use the activator is created and bound to the scene's frame pulse; later
            // calls only swap its action.
            if (_actionActivator == null)
            {
                _actionActivator = new ActionActivator(_gameScene.Game.FramePulse, action);
            }
            else
            {
                _actionActivator.Action = action;
            }
            return _actionActivator;
        }

        // Get the line index if the icon is found on the same line of every reel.
        // Otherwise return -1.
        int GetCurtainReelIndex(List<List<int>> viewReels)
        {
            int curtainXn = -1;
            for (int i = 0; i < viewReels.Count; i++)
            {
                if (i == 0)
                {
                    curtainXn = viewReels[i].FindIndex(x => x == _curtainID);
                }
                else
                {
                    // Only the first occurrence in each reel counts. With curtain id 7, reels
                    // [3,7,5,1] and [2,7,9,4] both give 1, so 1 is returned. If the second reel
                    // were [7,2,9,4], the result would be -1. An icon missing everywhere gives -1
                    // on each reel, and an empty grid returns the initial -1.
                    if (curtainXn != viewReels[i].FindIndex(x => x == _curtainID))
                        return -1;
                }
            }
            return curtainXn;
        }

        ControlNode GetCurtain(int reelNum)
        {
            // Curtains live under the first child of the curtain holder and are found by the id
            // "reel_" plus the index; null is returned when the holder or that child is missing.
            if (_curtainHolder == null || _curtainHolder.Children.Count == 0)
                return null;
            var main = _curtainHolder.Children[0];
            if (main == null)
                return null;
            return main.FindById<ControlNode>("reel_" + reelNum);
        }

        void UpCurtain()
        {
            // Nothing is pending unless Run found a curtain since the last request.
            if (_curtainUpAction == null)
                return;
            GetActionActivator(_curtainUpAction).Start();
            // Cleared after starting so that later requests do not replay it.
            _curtainUpAction = null;
        }

        AbstractIntervalAction GetCurtainAction(int reelNum, string stateName)
        {
            var curtain = GetCurtain(reelNum);
            // A missing node, state machine or state yields an empty action, so the surrounding
            // sequence still completes.
            if (curtain == null || curtain.StateMachine == null)
                return new EmptyIntervalAction();
            var state = curtain.StateMachine.FindStateById(stateName);
            if (state != null)
                return state.EnterAction;
            return new EmptyIntervalAction();
        }

        AbstractIntervalAction CreateAnimationActions(int reelNum)
        {
            var outerActions = new List<AbstractIntervalAction>();
            var innerActions = new List<AbstractIntervalAction>();

            // First branch: wait CURTAIN_DELAY milliseconds, then enter the curtain's down state.
            var timer = new TimedIntervalAction(new EmptyIntervalAction(), CURTAIN_DELAY);
            innerActions.Add(timer);
            innerActions.Add(GetCurtainAction(reelNum, MusketeerHelper.CURTAIN_DOWN_STATE_NAME));
            outerActions.Add(new SequenceInterval(innerActions));
            innerActions.Clear();

            // Second branch, grouped in parallel with the first: the musketeer animation state
            // followed by its show state.
            innerActions.Add(MusketeerHelper.GetMusketeerAnim(_musketeerHolder, MusketeerHelper.ANIM_STATE_NAME));
            innerActions.Add(MusketeerHelper.GetMusketeerAnim(_musketeerHolder, MusketeerHelper.SHOW_STATE_NAME));
            outerActions.Add(new SequenceInterval(innerActions));

            // The up action is only prepared here; UpCurtain starts it when the next request
            // begins.
            _curtainUpAction = GetCurtainAction(reelNum, MusketeerHelper.CURTAIN_UP_STATE_NAME);
            return new ParallelInterval(outerActions);
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            if (_responseWrapper == null)
                return;

            // SpinResult comes from the SlotComponent base.
            var viewReels = SpinResult.viewReels;

            var reelIDx = GetCurtainReelIndex(viewReels);
            if (reelIDx < 0)
                return;

            _footerComponent.Footer.ToBusySpin();
            // The added reference keeps the caller waiting until action.Done fires once and
            // releases it.
            awaiter.AddRef();
            var action = CreateAnimationActions(reelIDx);
            GetActionActivator(action).Start();
            EventUtils.SubscribeFireOnceEvent(a => action.Done += a, a => action.Done -= a, () =>
            {
                awaiter.Release();
            });
        }

        void RemoveMusketeer()
        {

            // Acts only when Aramis is the current musketeer.
            if (_musketeerComponent.CurrentMusketeer == GetMusketeerType())
            {
                // The pending up action is dropped and the activator stopped before the curtain
                // nodes are removed below, so a later request does not animate removed nodes.
                _curtainUpAction = null;
                if (_actionActivator != null)
                {
                    _actionActivator.Stop();
                    _actionActivator = null;
                }
                if (_musketeerHolder != null)
                    _musketeerHolder.RemoveAllChildren(ComponentRemoveMode.INCOMPONENTS_WITH_EXECUTOR_MODE);
                if (_curtainHolder != null)
                    _curtainHolder.RemoveAllChildren(ComponentRemoveMode.INCOMPONENTS_WITH_EXECUTOR_MODE);
                _musketeerComponent.OnMusketeerRemoved(GetMusketeerType());
            }
        }
    }
}
