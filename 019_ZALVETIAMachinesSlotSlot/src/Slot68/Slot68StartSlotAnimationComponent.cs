/*
 * Keeps the slot's start animation alive until the first spin request rather than freeing it on a
 * timer. On Initialize, a restored last spin that was a scatter frees the resources immediately on
 * the game thread. Otherwise OnSpin is subscribed to the request state's Entering event, and on
 * the first request it returns the scene and sound objects to "default" and frees resources. Load
 * must run first to supply the reels game, and Unload removes the subscription.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    class Slot68StartSlotAnimationComponent : StartSlotAnimationComponent
    {
        private BaseReelsGame _reelsGame;

        /// <summary>
        /// Ensures the reset and FreeResources happen only on the first spin request, even though
        /// the handler stays subscribed.
        /// </summary>
        private bool _firstSpin = true;

        public Slot68StartSlotAnimationComponent(string animStateName = "anim", bool isPopup = true) : base(animStateName, isPopup) { }

        public override void Load(SlotCommon.LoadContext context)
        {
            base.Load(context);
            // Kept so Initialize can subscribe and Unload can unsubscribe from the request state.
            _reelsGame = context.ReelsGame;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (_loadContext == null)
                return;
            if (_loadContext.ResponseWrapper.GameResponse.lastSpinResult.scatter)
            {
                var token = _loadContext.CancellationTokenSource.Token;
                // Blocks until FreeResources has run on the game thread; if the token is
                // cancelled, Wait throws OperationCanceledException.
                MachineEnvironment.Dispatcher.ToGameThreadAsync(FreeResources).Wait(token);
            }
            else
                _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
        }

        public override void Unload(SlotCommon.LoadContext context)
        {
            base.Unload(context);
            // Guards against Unload running without a prior Load or after the game logic is gone.
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
            _reelsGame = null;
        }

        /// <summary>
        /// Left empty so the base class never schedules timed freeing; resources are released only
        /// by OnSpin or the scatter branch.
        /// </summary>
        protected override void StartFreeResourceTimer()
        {

        }

        private void OnSpin()
        {
            if (_firstSpin)
            {
                if (_sceneObject != null)
                    _sceneObject.PostStateMachineEventAsync("default");
                if (_soundObject != null)
                    _soundObject.PostStateMachineEventAsync("default");

                FreeResources();
                _firstSpin = false;
            }
        }

    }
}
