/*
 * Controls the door, the fader and the auto-spin sound, both for other components and for its own
 * awaitable calls. OnGameSceneLoaded finds "sticky_holder" and "door", creates one activator on
 * the frame pulse and adds a fader under the sticky holder. That method must run before any other
 * call, since all of them use these fields. The Get methods return actions for callers to run. The
 * Async methods run the same actions through the shared activator and finish when the action
 * signals Done.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot113;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Compatibility;
using Evtero.Threading;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Helpers;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Events;
using AutoSpinEvents = ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.SlotCommon;
using static ReelsEngine.EventArgs.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    class Slot113DoorOpenerComponent : SlotComponent
    {
        private SceneObject _stickyHolder;

        private SceneObject _doorObject;

        private FaderSceneObject _fader;

        private ActionActivator _actionActivator;

        private SlotStateListener _slotStateListener;

        private const string DOOR_OPENING_NAME = "door_opening";
		private const string DOOR_CLOSING_NAME = "door_closing";
		private const string DOOR_CLOSED_NAME = "door_closed";

		public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);

            _stickyHolder = scene.FindById<SceneObject>("sticky_holder");
            _doorObject = scene.FindById<SceneObject>("door");
            _slotStateListener = (MachineEnvironment.GameScene as GraphicsSlotGame<BaseReelsGame>).SlotStateListener;

            // One activator serves every Async method; each call sets its Action, so calls that
            // overlap share it.
            _actionActivator = new ActionActivator(MachineEnvironment.GameScene.Game.FramePulse);

            _fader = new FaderSceneObject(MachineEnvironment.GameScene.Game);
            

            _stickyHolder.AddChild(_fader);
        }

        #region Часть метода для запуска анимаций 

        public AbstractIntervalAction GetShowFadeAnimation()
        {
            return _fader.GetShowFadeAnimation();
        }


        public AbstractIntervalAction GetHideFadeAnimation()
        {
            return _fader.GetHideFadeAnimation();
        }

        private AbstractIntervalAction GetDoorAnimation(string state)
        {
            return _doorObject.GetAnimation(state);
        }


        public AbstractIntervalAction GetDoorOpenAnimation()
        {
			return GetDoorAnimation(DOOR_OPENING_NAME);
        }

        
        public AbstractIntervalAction GetDoorCloseAnimation()
        {
            // Closing is a sequence: the closing animation plays, then the closed animation.
            var doorCloseActionSquence = new SequenceInterval(
                GetDoorAnimation(DOOR_CLOSING_NAME),
                GetDoorAnimation(DOOR_CLOSED_NAME)
            );

            return doorCloseActionSquence;
        }
        #endregion


        public Task ShowFadeAsync()
        {
            return StartActionAsync(GetShowFadeAnimation());
        }

        public Task HideFadeAsync()
        {
            return StartActionAsync(GetHideFadeAnimation());
        }

        public void OpenDoor()
        {
            _doorObject.PostStateMachineEvent(DOOR_OPENING_NAME);
        }

        public void CloseDoor()
        {
            // Posts the closed state directly rather than the closing one, so no closing animation
            // runs here.
            _doorObject.PostStateMachineEvent(DOOR_CLOSED_NAME);
        }

        public Task OpenDoorAsync()
        {
            return StartActionAsync(GetDoorOpenAnimation());
        }

        public Task CloseDoorAsync()
        {
            return StartActionAsync(GetDoorCloseAnimation());
        }

        public void PlaySound()
        {
            // Sends nothing outside auto-spins, so the auto-spin sound component is only asked to
            // change the sound while auto-spins are on.
            if(_slotStateListener.IsAutoSpins)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new AutoSpinEvents.PlaySound());
            }
        }

        public void MuteSound()
        {
            if(_slotStateListener.IsAutoSpins)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new AutoSpinEvents.StopSound());
            }
        }

        public AbstractIntervalAction GetPlaySoundAnimation()
        {
            return new FuncIntervalAction(() => PlaySound(), true);
        }

        public AbstractIntervalAction GetMuteSoundAnimation()
        {
            // Stops the regular start-spin sound first, then sends the auto-spin StopSound message
            // through MuteSound.
            var muteSpinSoundAction = new StopSoundAction((MachineEnvironment as GameEnvironment).RegularSpinSoundModel.GetStartSpinSound());

            var muteBonusSpinSoundAction = new FuncIntervalAction(() => MuteSound(), true);

            return new SequenceInterval(muteSpinSoundAction, muteBonusSpinSoundAction);
        }

        #region Кушим activator

        private async Task StartActionAsync(AbstractIntervalAction action)
        {
            // The action is set before Start so the activator runs this action rather than the
            // previous one.
            _actionActivator.Action = action;

            _actionActivator.Start();

            // Subscribes to Done and completes when it fires; the handler is removed again after
            // the wait.
            await TaskHelpers.FromEvent((System.Action s) =>
            {
                action.Done += s;
            },
            s =>
            {
                action.Done -= s;
            }).ConfigureAwait(false);

            // ConfigureAwait(false) lets the code after the wait run off the game thread, so
            // execution switches back to the game thread environment before the activator is
            // stopped.
            await SwitchContext.To(MachineEnvironment.GameScene.Game.Platform.GameThreadEnvironment);

            _actionActivator.Stop();
        }

        #endregion
    }
}
