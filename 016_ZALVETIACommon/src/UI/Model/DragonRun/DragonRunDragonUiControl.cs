/*
 * Drives the dragon character of the DragonRun scene, whose mood is Sleepy, Angry or Furious. Each
 * part of the loaded scene (dragon, content container, speech bubble, transition, timer) is a node
 * with its own state machine, and the class moves each one by sending it named events. State holds
 * the current mood. Lookup maps turn that mood into the content, timer and add-time event names,
 * and a queue per mood rotates the speech-bubble lines. OnInitialize needs the nodes that
 * InitializeComponents finds, and the timer and bubble calls read State, so Initialize or SetState
 * must set the mood first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.DragonRun.Models;
using ZALVETIA.Common.UserInterface;
using Evtero.Fsm;
using Evtero.Ext.Utils;
using Evtero.Ext;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun
{
    [SceneResource(ResourcePath, SceneAspect.Release)]
    public class DragonRunDragonUiControl : UiControl, IBackgroundSound
    {
        private const string ResourcePath = "DragonRun/Dragon/sceneMain.object";

        /// <summary>
        /// Names of the scene events and states. The wrapper methods below send literal strings
        /// equal to these, so renaming a scene state means changing both places.
        /// </summary>
        public static class States
        {
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Default = "default";
            public const string Burn = "burn";
            public const string Flying = "flying";
            public const string IdleAngry = "idle_angry";
            public const string IdleCalm = "idle_calm";
            public const string IdleFury = "idle_fury";
            public const string Landing = "landing";
            public const string TakeOff = "take_off";
            public const string BurnRepeat = "burn_repeat";
            public const string FlyingRepeat = "flying_repeat";
            public const string IdleAngryRepeat = "idle_angry_repeat";
            public const string IdleCalmRepeat = "idle_calm_repeat";
            public const string IdleFuryRepeat = "idle_fury_repeat";
            public const string LandingRepeat = "landing_repeat";
            public const string TakeOffRepeat = "take_off_repeat";
            public const string FlyOut = "flyOut";
            public const string Fly = "fly";
            public const string FlyIn = "flyIn";
            public const string Sleepy = "sleepy";
            public const string Angry = "angry";
            public const string Furious = "furious";
            public const string Fire = "fire";
            public const string ShowSleepy = "showSleepy";
            public const string ShowAngry1 = "showAngry1";
            public const string ShowAngry2 = "showAngry2";
            public const string ShowFurious1 = "showFurious1";
            public const string ShowFurious2 = "showFurious2";
            public const string TurnOff = "turnOff";
            public const string TurnOn = "turnOn";
            public const string Hidden = "hidden";
            public const string Appear = "appear";
            public const string SleepyTimer = "sleepyTimer";
            public const string SleepyAddTime = "sleepyAddTime";
            public const string AngryTimer = "angryTimer";
            public const string FuriousTimer = "furiousTimer";
            public const string FuriousAddTime = "furiousAddTime";
            public const string AngryAddTime = "angryAddTime";
            public const string Disappear = "disappear";
        }

        /// <summary>
        /// Only Sleepy, Angry and Furious have entries in the lookup maps. ShowTalkBubble,
        /// ShowTimerAsync, UpdateTimeAnim and PlayMusic throw KeyNotFoundException if State holds
        /// any other value.
        /// </summary>
        public DragonRunDragonState State { get; private set; }

        /// <summary>
        /// Map a mood to three event names: the one that shows it on the content container
        /// (_dragonStates), the timer's look for that mood (_timerStates) and the timer's add-time
        /// animation (_addTimeStates).
        /// </summary>
        private Dictionary<DragonRunDragonState, string> _dragonStates;
        private Dictionary<DragonRunDragonState, string> _timerStates;

        private Dictionary<DragonRunDragonState, string> _addTimeStates;
    
        /// <summary>
        /// Per-mood queue of bubble actions that ShowTalkBubble rotates through.
        /// </summary>
        private Dictionary<DragonRunDragonState, Queue<Action>> _talks;
    
        protected ControlNode _dragonControl;
        protected ControlNode _contentContainer;
        protected ControlNode _dragonBubble;
        protected ControlNode _transition;
        protected ControlNode _dragonTimer;
        protected ControlNode _dragon;
        protected ContainerNode _sleepy;
        protected ContainerNode _angry;
        protected ContainerNode _furious;
        protected RenderStatesNode _timerContent;
        protected BitmapTextNode _timerValueHours;
        protected BitmapTextNode _timerValueMinutes;
        protected BitmapTextNode _timerValueSeconds;

        /// <summary>
        /// Custom format that pads each unit to at least two digits: 5 becomes 05, and 42 stays 42.
        /// </summary>
        private static string TIME_UNIT_FORMAT = "0#";
    
        protected override void OnInitialize()
        {
            // Angry and Furious each get two lines, in the order Randomize returns. That order is
            // built once here and kept for the life of this control. Sleepy has one line, so it
            // repeats on every call.
            _talks = new Dictionary<DragonRunDragonState, Queue<Action>>
            {
                {DragonRunDragonState.Sleepy, new Queue<Action>(new List<Action>{DragonBubble_ShowSleepy})},
                {
                    DragonRunDragonState.Angry,
                    new Queue<Action>(new List<Action>
                    {
                        DragonBubble_ShowAngry1,
                        DragonBubble_ShowAngry2
                    }.Randomize())
                },
                {
                    DragonRunDragonState.Furious, 
                    new Queue<Action>(new List<Action>
                    {
                        DragonBubble_ShowFurious1,
                        DragonBubble_ShowFurious2,
                    }.Randomize())
                }
            };

            _dragonStates = new Dictionary<DragonRunDragonState, string>
            {
                {DragonRunDragonState.Sleepy, States.Sleepy},
                {DragonRunDragonState.Angry, States.Angry},
                {DragonRunDragonState.Furious, States.Furious}
            };
        
            _timerStates = new Dictionary<DragonRunDragonState, string>
            {
                {DragonRunDragonState.Sleepy, States.SleepyTimer},
                {DragonRunDragonState.Angry, States.AngryTimer},
                {DragonRunDragonState.Furious, States.FuriousTimer}
            };

            _addTimeStates = new Dictionary<DragonRunDragonState, string>
            {
                {DragonRunDragonState.Sleepy, States.SleepyAddTime},
                {DragonRunDragonState.Angry, States.AngryAddTime},
                {DragonRunDragonState.Furious, States.FuriousAddTime}
            };

            // Forwards the scene's named events from the furious container to the C# events.
            // _furious must already be assigned by InitializeComponents, or these lines throw.
            _furious.EventFilters.Add(
                new EventFilterByEventName(
                    "OnAvatarHit",
                    () =>  OnAvatarHit?.Invoke()));
            _furious.EventFilters.Add(
            new EventFilterByEventName(
                "OnDragonFired",
                () => OnDragonFired?.Invoke()));
        }

        public DragonRunDragonUiControl(AbstractNode rootNode) : base(rootNode)
        {
            
        }

        /// <summary>
        /// Sets the starting mood without the transition effect or the timer appear animation that
        /// SetState uses. The timer is switched to the mood's look only when time remains. With
        /// zero or negative time it is left as it is.
        /// </summary>
        public void Initialize(DragonRunDragonState newState, TimeSpan timeRemains)
        {
            _contentContainer.StateMachine.SendEvent(_dragonStates[newState]);
            State = newState;
            if (timeRemains > TimeSpan.Zero)
            {
                _dragonTimer.StateMachine.SendEvent(_timerStates[newState]);
            }
        }

        public event Action OnAvatarHit;
        public event Action OnDragonFired;


        /// <summary>
        /// Plays the next line for the current mood and puts it back at the end of the queue. With
        /// Angry lines A and B, calls go A, B, A, B.
        /// </summary>
        public void ShowTalkBubble()
        {
            var talks = _talks[State];
            var talk = talks.Dequeue();
            talk.Invoke();
            talks.Enqueue(talk);
        }

        public Task HideTimerAsync()
        {
            // Posts disappear only when the timer isn't in the hidden state. Otherwise it returns
            // an already-completed task, so callers can await either way.
            if (IsTimerShown)
            {
                return _dragonTimer.PostStateMachineEventAsync("disappear");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The timer counts as shown in any state other than the one named hidden.
        /// </summary>
        private bool IsTimerShown => !_dragonTimer.IsInState("hidden");

        /// <summary>
        /// Waits for the appear animation, then switches the timer to the current mood's look. When
        /// the timer is already shown, it returns at once without changing the look.
        /// </summary>
        public async Task ShowTimerAsync()
        {
            if (IsTimerShown) return;

            await _dragonTimer.PostStateMachineEventAsync("appear");

            _dragonTimer.StateMachine.SendEvent(_timerStates[State]);
        }

        /// <summary>
        /// Hours come from TotalHours, so whole days fold into the hour field, while minutes and
        /// seconds are components of the span. For example, 1 day 3 h 4 min 9 s gives 27, 04, 09.
        /// Hours above 99 take three digits.
        /// </summary>
        public void SetTimerText(TimeSpan timeLeft)
        {
            _timerValueHours.TextLineRenderer.Text = Math.Floor(timeLeft.TotalHours).ToString(TIME_UNIT_FORMAT);
            _timerValueMinutes.TextLineRenderer.Text = timeLeft.Minutes.ToString(TIME_UNIT_FORMAT);
            _timerValueSeconds.TextLineRenderer.Text = timeLeft.Seconds.ToString(TIME_UNIT_FORMAT);
        }

        public Task FlyInAsync(CancellationToken cancellationToken)
        {
            return _contentContainer.PostStateMachineEventAsync("flyIn", cancellationToken);
        }

        /// <summary>
        /// Clears the bubble and resets State to Sleepy before the fly-out starts. The content
        /// container is not sent the sleepy event here, and a later SetState(Sleepy) returns early
        /// because State already matches.
        /// </summary>
        public Task FlyOutAsync(CancellationToken cancellationToken)
        {
            _dragonBubble.StateMachine.SendEvent("default");
            State = DragonRunDragonState.Sleepy;
            
            return _contentContainer.PostStateMachineEventAsync("flyOut", cancellationToken);
        }

        /// <summary>
        /// SetState is async void, so it returns at its first pending await, and the fire event may
        /// be posted while the timer is still appearing. The returned task covers only the fire
        /// animation.
        /// </summary>
        public Task FireAsync(CancellationToken cancellationToken)
        {
            SetState(DragonRunDragonState.Furious, true);

            return _contentContainer.PostStateMachineEventAsync("fire", cancellationToken);
        }

        /// <summary>
        /// Plays the add-time animation for the current mood. The digits are not changed here;
        /// SetTimerText does that.
        /// </summary>
        public Task UpdateTimeAnim()
        {
            return _dragonTimer.PostStateMachineEventAsync(_addTimeStates[State]);
        }

        /// <summary>
        /// Does nothing when newState equals State. Otherwise it turns the transition on and stores
        /// the new State before sending events, so that ShowTimerAsync reads the new mood. It then
        /// either shows the timer and sets its mood look, or hides it. Being async void, it can't
        /// be awaited by callers.
        /// </summary>
        public async void SetState(DragonRunDragonState newState, bool showTimer = true)
        {
            if (newState == State)
                return;
            
            Transition_TurnOn();
            State = newState;
            _contentContainer.StateMachine.SendEvent(_dragonStates[newState]);

            if (showTimer)
            {
                await ShowTimerAsync();
                // Needed when the timer was already shown, because ShowTimerAsync then returns
                // without changing its look. When the timer was hidden, the same event has already
                // been sent once inside ShowTimerAsync.
                _dragonTimer.StateMachine.SendEvent(_timerStates[newState]);
            }
            else
            {
                await HideTimerAsync();
            }
        }

        /// <summary>
        /// Re-sends the current mood to the content container; StopMusic sends default instead.
        /// Both do nothing while _contentContainer is null, and in that case the mood lookup isn't
        /// evaluated either.
        /// </summary>
        public void PlayMusic()
        {
            _contentContainer?.StateMachine.SendEvent(_dragonStates[State]);
        }

        public void StopMusic()
        {
            _contentContainer?.StateMachine.SendEvent("default");
        }

        /// <summary>
        /// From here down, each wrapper sends one fixed event to one node. None of them reads or
        /// changes State or awaits an animation.
        /// </summary>
        public void DragonControl_Hide()
        {
            _dragonControl.StateMachine.SendEvent("hide");
        }

        public void DragonControl_Show()
        {
            _dragonControl.StateMachine.SendEvent("show");
        }

        public void Dragon_Default()
        {
            _dragon.StateMachine.SendEvent("default");
        }

        public void Dragon_Burn()
        {
            _dragon.StateMachine.SendEvent("burn");
        }

        public void Dragon_Flying()
        {
            _dragon.StateMachine.SendEvent("flying");
        }

        public void Dragon_IdleAngry()
        {
            _dragon.StateMachine.SendEvent("idle_angry");
        }

        public void Dragon_IdleCalm()
        {
            _dragon.StateMachine.SendEvent("idle_calm");
        }

        public void Dragon_IdleFury()
        {
            _dragon.StateMachine.SendEvent("idle_fury");
        }

        public void Dragon_Landing()
        {
            _dragon.StateMachine.SendEvent("landing");
        }

        public void Dragon_TakeOff()
        {
            _dragon.StateMachine.SendEvent("take_off");
        }

        public void Dragon_BurnRepeat()
        {
            _dragon.StateMachine.SendEvent("burn_repeat");
        }

        public void Dragon_FlyingRepeat()
        {
            _dragon.StateMachine.SendEvent("flying_repeat");
        }

        public void Dragon_IdleAngryRepeat()
        {
            _dragon.StateMachine.SendEvent("idle_angry_repeat");
        }

        public void Dragon_IdleCalmRepeat()
        {
            _dragon.StateMachine.SendEvent("idle_calm_repeat");
        }

        public void Dragon_IdleFuryRepeat()
        {
            _dragon.StateMachine.SendEvent("idle_fury_repeat");
        }

        public void Dragon_LandingRepeat()
        {
            _dragon.StateMachine.SendEvent("landing_repeat");
        }

        public void Dragon_TakeOffRepeat()
        {
            _dragon.StateMachine.SendEvent("take_off_repeat");
        }

        /// <summary>
        /// ContentContainer_Sleepy, _Angry and _Furious change the shown mood without updating
        /// State. ShowTalkBubble, the timer calls and PlayMusic therefore keep following the old
        /// State.
        /// </summary>
        public void ContentContainer_Default()
        {
            _contentContainer.StateMachine.SendEvent("default");
        }

        public void ContentContainer_FlyOut()
        {
            _contentContainer.StateMachine.SendEvent("flyOut");
        }

        public void ContentContainer_Fly()
        {
            _contentContainer.StateMachine.SendEvent("fly");
        }

        public void ContentContainer_FlyIn()
        {
            _contentContainer.StateMachine.SendEvent("flyIn");
        }

        public void ContentContainer_Sleepy()
        {
            _contentContainer.StateMachine.SendEvent("sleepy");
        }

        public void ContentContainer_Angry()
        {
            _contentContainer.StateMachine.SendEvent("angry");
        }

        public void ContentContainer_Furious()
        {
            _contentContainer.StateMachine.SendEvent("furious");
        }

        public void ContentContainer_Fire()
        {
            _contentContainer.StateMachine.SendEvent("fire");
        }

        public void DragonBubble_Default()
        {
            _dragonBubble.StateMachine.SendEvent("default");
        }

        public void DragonBubble_ShowSleepy()
        {
            _dragonBubble.StateMachine.SendEvent("showSleepy");
        }

        public void DragonBubble_ShowAngry1()
        {
            _dragonBubble.StateMachine.SendEvent("showAngry1");
        }

        public void DragonBubble_ShowAngry2()
        {
            _dragonBubble.StateMachine.SendEvent("showAngry2");
        }

        public void DragonBubble_ShowFurious1()
        {
            _dragonBubble.StateMachine.SendEvent("showFurious1");
        }

        public void DragonBubble_ShowFurious2()
        {
            _dragonBubble.StateMachine.SendEvent("showFurious2");
        }

        public void Transition_TurnOff()
        {
            _transition.StateMachine.SendEvent("turnOff");
        }

        public void Transition_TurnOn()
        {
            _transition.StateMachine.SendEvent("turnOn");
        }

        /// <summary>
        /// Sends hidden as an event, while IsTimerShown tests for a state of the same name.
        /// </summary>
        public void DragonTimer_Hidden()
        {
            _dragonTimer.StateMachine.SendEvent("hidden");
        }

        public void DragonTimer_Appear()
        {
            _dragonTimer.StateMachine.SendEvent("appear");
        }

        public void DragonTimer_SleepyTimer()
        {
            _dragonTimer.StateMachine.SendEvent("sleepyTimer");
        }

        public void DragonTimer_SleepyAddTime()
        {
            _dragonTimer.StateMachine.SendEvent("sleepyAddTime");
        }

        public void DragonTimer_AngryTimer()
        {
            _dragonTimer.StateMachine.SendEvent("angryTimer");
        }

        public void DragonTimer_FuriousAddTime()
        {
            _dragonTimer.StateMachine.SendEvent("furiousAddTime");
        }

        public void DragonTimer_FuriousTimer()
        {
            _dragonTimer.StateMachine.SendEvent("furiousTimer");
        }

        public void DragonTimer_AngryAddTime()
        {
            _dragonTimer.StateMachine.SendEvent("angryAddTime");
        }

        public void DragonTimer_Disappear()
        {
            _dragonTimer.StateMachine.SendEvent("disappear");
        }

        /// <summary>
        /// Nodes are looked up by id. _dragon, the mood containers and the timer texts are searched
        /// inside parents found earlier, so each parent's line has to stay above its children's.
        /// base.InitializeComponents runs last.
        /// </summary>
        protected override void InitializeComponents()
        {
            _dragonControl = _sceneObject.FindById<ControlNode>("dragonControl");
            _contentContainer = _sceneObject.FindById<ControlNode>("contentContainer");
            _dragonBubble = _sceneObject.FindById<ControlNode>("dragonBubble");
            _transition = _sceneObject.FindById<ControlNode>("transition");
            _dragonTimer = _sceneObject.FindById<ControlNode>("dragonTimer");
            _dragon = _dragonControl.FindById<ControlNode>("dragon");
            _sleepy = _contentContainer.FindById<ContainerNode>("sleepy");
            _angry = _contentContainer.FindById<ContainerNode>("angry");
            _furious = _contentContainer.FindById<ContainerNode>("furious");
            _timerContent = _dragonTimer.FindById<RenderStatesNode>("timerContent");
            _timerValueHours = _timerContent.FindById<BitmapTextNode>("timerValueHours");
            _timerValueMinutes = _timerContent.FindById<BitmapTextNode>("timerValueMinutes");
            _timerValueSeconds = _timerContent.FindById<BitmapTextNode>("timerValueSeconds");
        
            base.InitializeComponents();
        }

    }
}
