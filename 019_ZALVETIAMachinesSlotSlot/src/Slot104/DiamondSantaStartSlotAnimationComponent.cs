/*
 * Shows a start-of-slot popup once, when the game first goes from init to idle. It disposes the
 * popup when the first spin request or a bonus recovery begins, or on unload. Load loads the popup
 * scene, and showing it attaches the scene to the load context's scene. Handlers on the popup's
 * "anim" state add a fade and send a popup-opened message when the animation begins. When the
 * animation is done they send popup-closed and dispose the fade.
 */
using System;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V2;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext.Scene;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    class DiamondSantaStartSlotAnimationComponent : SlotComponent
    {
        private LoadContext _loadContext;
        private SceneObject _scene;

        public override void Load(LoadContext context)
        {
            _scene = LoadStartScene(context);
            _loadContext = context;
        }

        private SceneObject LoadStartScene(LoadContext context)
        {
            return context.ResourceFactory.Load<SceneObject>("slot/popups/start-slot/scene.object");
        }

        public override void Subscribe()
        {
            GameStateMachine.InitToIdle.Triggered += InitToIdleOnTriggered;
            GameStateMachine.MakeRequest.Entered += FreeResources;
            GameStateMachine.BonusRecovery.Entered += FreeResources;
        }

        public override void Unload(LoadContext context)
        {
            FreeResources();
        }

        private void InitToIdleOnTriggered(Evtero.Events.Event e)
        {
            // Unsubscribing at once means the popup is shown at most once per load.
            GameStateMachine.InitToIdle.Triggered -= InitToIdleOnTriggered;
            ShowStartScene();
        }

        private void ShowStartScene()
        {
            var anim = _scene.StateMachine.FindStateById<AbstractState>("anim");
            var fade = new FadeSceneObject(_scene.Game, 0.75f);

            // The action is declared as null first so the lambda can refer to itself and
            // unsubscribe after its first run.
            Action add = null;
            add = () =>
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
                _scene.AddChild(fade);

                anim.EnterAction.Beginning -= add;
            };

            Action end = null;
            end = () =>
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();

                // The fade is created for each show, so it is disposed rather than kept.
                _scene.RemoveChild(fade, ComponentRemoveMode.Dispose);

                anim.EnterAction.Done -= end;
            };

            anim.EnterAction.Beginning += add;
            anim.EnterAction.Done += end;

            _loadContext.Scene.AddChild(_scene);
        }

        /// <summary>
        /// This can run up to three times (MakeRequest, BonusRecovery, Unload). The null checks
        /// turn later calls into no-ops for the scene. They also cover Unload running before
        /// Subscribe set up the state machine.
        /// </summary>
        private void FreeResources()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitToIdle.Triggered -= InitToIdleOnTriggered;
                GameStateMachine.MakeRequest.Entered -= FreeResources;
                GameStateMachine.BonusRecovery.Entered -= FreeResources;
            }

            if (_scene != null)
            {
                _loadContext.Scene.RemoveChild(_scene, ComponentRemoveMode.Dispose);
                // The load context is cleared only with the scene, because ShowStartScene and this
                // removal both need it.
                _loadContext = null;
                _scene = null;
            }
        }
    }
}
