/*
 * Drives a pet character's scene object through two state machines found by id, PetSpineRoot and
 * petMoods, which InitializeComponents assigns before calling the base initializer. Every named
 * method sends one constant from States to one machine's StateMachine.SendEvent. ShowAccessory and
 * HideAccessory instead build the event name from a number and post it with PostStateMachineEvent,
 * so these accessories are not tied to nodes in C# as they are in the tiger control.
 * SetMoodStateAsync maps a PetMood to a petMoods event, and IsSleeping checks whether petMoods is
 * in sleepState. Nothing is cached except the two nodes, so each call depends only on the scene's
 * machines.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.API.Model.Pet;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Pet.WorldMap
{
    [DynamicSceneResource("{WorldMapPetYetti}/Character{1}/petLevel.object", AsyncStates.Forget)]
    public class PetWorldMapCharacterV2LevelUiControl : UiControl, IPetCharacter
    {
        /// <summary>
        /// Event names passed verbatim to the two state machines. Happy2, Happy3, Happy4 and Sad
        /// are sent to both machines, while the Loop constants and the five *State values go only
        /// to petMoods.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string Feed = "feed";
            public const string Happy = "happy";
            public const string Happy2 = "happy2";
            public const string Happy3 = "happy3";
            public const string Happy4 = "happy4";
            public const string Idle = "idle";
            public const string Sad = "sad";
            public const string Sleep2Feed = "sleep_2_feed";
            public const string SleepIdle = "sleep_idle";
            public const string FeedRepeat = "feed_repeat";
            public const string HappyRepeat = "happy_repeat";
            public const string Happy2Repeat = "happy2_repeat";
            public const string Happy3Repeat = "happy3_repeat";
            public const string Happy4Repeat = "happy4_repeat";
            public const string IdleRepeat = "idle_repeat";
            public const string SadRepeat = "sad_repeat";
            public const string Sleep2FeedRepeat = "sleep_2_feed_repeat";
            public const string SleepIdleRepeat = "sleep_idle_repeat";
            /// <summary>
            /// The accessory pairs cover exactly the numbers 21 through 40, listed in no numeric
            /// order. Each value has the same form that ShowAccessory and HideAccessory produce
            /// with String.Format, so either route yields the same string for these numbers.
            /// </summary>
            public const string HidePetAccessory29 = "hidePetAccessory29";
            public const string ShowPetAccessory29 = "showPetAccessory29";
            public const string HidePetAccessory27 = "hidePetAccessory27";
            public const string ShowPetAccessory27 = "showPetAccessory27";
            public const string HidePetAccessory24 = "hidePetAccessory24";
            public const string ShowPetAccessory24 = "showPetAccessory24";
            public const string HidePetAccessory28 = "hidePetAccessory28";
            public const string ShowPetAccessory28 = "showPetAccessory28";
            public const string HidePetAccessory36 = "hidePetAccessory36";
            public const string ShowPetAccessory36 = "showPetAccessory36";
            public const string HidePetAccessory40 = "hidePetAccessory40";
            public const string ShowPetAccessory40 = "showPetAccessory40";
            public const string HidePetAccessory37 = "hidePetAccessory37";
            public const string ShowPetAccessory37 = "showPetAccessory37";
            public const string HidePetAccessory35 = "hidePetAccessory35";
            public const string ShowPetAccessory35 = "showPetAccessory35";
            public const string HidePetAccessory38 = "hidePetAccessory38";
            public const string ShowPetAccessory38 = "showPetAccessory38";
            public const string HidePetAccessory39 = "hidePetAccessory39";
            public const string ShowPetAccessory39 = "showPetAccessory39";
            public const string HidePetAccessory26 = "hidePetAccessory26";
            public const string ShowPetAccessory26 = "showPetAccessory26";
            public const string HidePetAccessory21 = "hidePetAccessory21";
            public const string ShowPetAccessory21 = "showPetAccessory21";
            /// <summary>
            /// The shadow toggles are the only show/hide pair here without a number, so
            /// ShowAccessory and HideAccessory can never produce these names.
            /// </summary>
            public const string ShowShadow = "showShadow";
            public const string HideShadow = "hideShadow";
            public const string HidePetAccessory30 = "hidePetAccessory30";
            public const string ShowPetAccessory30 = "showPetAccessory30";
            public const string HidePetAccessory25 = "hidePetAccessory25";
            public const string ShowPetAccessory25 = "showPetAccessory25";
            public const string HidePetAccessory34 = "hidePetAccessory34";
            public const string ShowPetAccessory34 = "showPetAccessory34";
            public const string HidePetAccessory33 = "hidePetAccessory33";
            public const string ShowPetAccessory33 = "showPetAccessory33";
            public const string HidePetAccessory22 = "hidePetAccessory22";
            public const string ShowPetAccessory22 = "showPetAccessory22";
            public const string HidePetAccessory23 = "hidePetAccessory23";
            public const string ShowPetAccessory23 = "showPetAccessory23";
            public const string HidePetAccessory32 = "hidePetAccessory32";
            public const string ShowPetAccessory32 = "showPetAccessory32";
            public const string HidePetAccessory31 = "hidePetAccessory31";
            public const string ShowPetAccessory31 = "showPetAccessory31";
            /// <summary>
            /// A bare "State" event, sent to PetSpineRoot by PetSpineRoot_State.
            /// </summary>
            public const string State = "State";
            public const string RegularState = "regularState";
            public const string FeedState = "feedState";
            public const string HappyState = "happyState";
            public const string SleepState = "sleepState";
            public const string SleepToFeedState = "sleepToFeedState";
            /// <summary>
            /// The Loop names exist only for petMoods; PetSpineRoot uses the separate
            /// Happy2Repeat-style names instead.
            /// </summary>
            public const string Happy2Loop = "happy2Loop";
            public const string Happy3Loop = "happy3Loop";
            public const string Happy4Loop = "happy4Loop";
        }

        /// <summary>
        /// Returns the instance itself so callers holding it as IPetCharacter can treat it as a
        /// UiControl.
        /// </summary>
        public UiControl UiControl
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Only the two machine nodes are kept as fields, since accessories are reached through
        /// events rather than child containers.
        /// </summary>
        protected ControlNode _petSpineRoot;
        protected ControlNode _petMoods;

        public bool IsSleeping
        {
            get
            {
                // SleepState is used here as a state name and elsewhere as an event name, so this
                // relies on the two sharing the string "sleepState".
                return _petMoods.IsInState(States.SleepState);
            }
        }

        public PetWorldMapCharacterV2LevelUiControl(AbstractNode rootNode)
            : base(rootNode) { }

        /// <summary>
        /// Completes synchronously and never reads the token. Happy goes to happyState, Regular to
        /// regularState and Sleep to sleepState; any other PetMood value sends nothing. The extra
        /// moods, such as Sad or Happy2, are reachable only through the PetMoods_ methods.
        /// </summary>
        public Task SetMoodStateAsync(PetMood mood, CancellationToken token)
        {
            switch (mood)
            {
                case PetMood.Happy:
                {
                    PetMoods_HappyState();
                    break;
                }
                case PetMood.Regular:
                {
                    PetMoods_RegularState();
                    break;
                }
                case PetMood.Sleep:
                {
                    PetMoods_SleepState();
                    break;
                }
            }
            return Task.CompletedTask;
        }

        public Task FeedPetAsync(PetMood mood, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public void ShowAccessory(int accessoryId)
        {
            // Builds the event name from the id; for example, 27 yields "showPetAccessory27", the
            // same string as States.ShowPetAccessory27. Any other int is formatted just as
            // readily, so 5 yields "showPetAccessory5", which matches no constant here. Unlike the
            // named methods, this goes through PostStateMachineEvent on the node rather than
            // StateMachine.SendEvent.
            _petSpineRoot.PostStateMachineEvent(String.Format("showPetAccessory{0}", accessoryId));
        }

        public void HideAccessory(int accessoryId)
        {
            // Mirrors ShowAccessory with the "hidePetAccessory" prefix; for example, 40 yields
            // "hidePetAccessory40".
            _petSpineRoot.PostStateMachineEvent(String.Format("hidePetAccessory{0}", accessoryId));
        }

        public bool IsAccessoryVisible(int accessoryId)
        {
            return false;
        }

        /// <summary>
        /// Each PetSpineRoot_ method sends one constant synchronously through
        /// StateMachine.SendEvent and returns nothing about whether the machine changed state.
        /// </summary>
        public void PetSpineRoot_Default()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Default);
        }

        public void PetSpineRoot_Feed()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Feed);
        }

        public void PetSpineRoot_Happy()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy);
        }

        /// <summary>
        /// The same Happy2, Happy3 and Happy4 strings are also sent to petMoods by the
        /// PetMoods_Happy2 to Happy4 methods, so the method prefix alone decides which machine
        /// receives them.
        /// </summary>
        public void PetSpineRoot_Happy2()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy2);
        }

        public void PetSpineRoot_Happy3()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy3);
        }
        
        public void PetSpineRoot_Happy4()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy4);
        }

        public void PetSpineRoot_Idle()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Idle);
        }
        

        /// <summary>
        /// Sad is likewise shared with PetMoods_Sad, which targets the other machine.
        /// </summary>
        public void PetSpineRoot_Sad()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Sad);
        }

        public void PetSpineRoot_Sleep2Feed()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Sleep2Feed);
        }

        public void PetSpineRoot_SleepIdle()
        {
            _petSpineRoot.StateMachine.SendEvent(States.SleepIdle);
        }

        /// <summary>
        /// The *Repeat events form a second group beside the one-shot names above; Sleep2FeedRepeat
        /// has no counterpart in the tiger control.
        /// </summary>
        public void PetSpineRoot_FeedRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.FeedRepeat);
        }

        public void PetSpineRoot_HappyRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HappyRepeat);
        }

        public void PetSpineRoot_Happy2Repeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy2Repeat);
        }
        
        public void PetSpineRoot_Happy3Repeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy3Repeat);
        }

        public void PetSpineRoot_Happy4Repeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy4Repeat);
        }

        public void PetSpineRoot_IdleRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.IdleRepeat);
        }

        public void PetSpineRoot_SadRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.SadRepeat);
        }

        public void PetSpineRoot_Sleep2FeedRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Sleep2FeedRepeat);
        }

        public void PetSpineRoot_SleepIdleRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.SleepIdleRepeat);
        }

        /// <summary>
        /// The accessory methods send the same strings ShowAccessory and HideAccessory build for 21
        /// through 40, but through StateMachine.SendEvent instead of PostStateMachineEvent, so the
        /// two routes are not interchangeable in delivery.
        /// </summary>
        public void PetSpineRoot_HidePetAccessory29()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory29);
        }

        public void PetSpineRoot_ShowPetAccessory29()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory29);
        }

        public void PetSpineRoot_HidePetAccessory27()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory27);
        }

        public void PetSpineRoot_ShowPetAccessory27()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory27);
        }

        public void PetSpineRoot_HidePetAccessory24()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory24);
        }

        public void PetSpineRoot_ShowPetAccessory24()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory24);
        }

        public void PetSpineRoot_HidePetAccessory28()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory28);
        }

        public void PetSpineRoot_ShowPetAccessory28()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory28);
        }

        public void PetSpineRoot_HidePetAccessory36()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory36);
        }

        public void PetSpineRoot_ShowPetAccessory36()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory36);
        }

        public void PetSpineRoot_HidePetAccessory40()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory40);
        }

        public void PetSpineRoot_ShowPetAccessory40()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory40);
        }

        public void PetSpineRoot_HidePetAccessory37()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory37);
        }

        public void PetSpineRoot_ShowPetAccessory37()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory37);
        }

        public void PetSpineRoot_HidePetAccessory35()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory35);
        }

        public void PetSpineRoot_ShowPetAccessory35()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory35);
        }

        public void PetSpineRoot_HidePetAccessory38()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory38);
        }

        public void PetSpineRoot_ShowPetAccessory38()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory38);
        }

        public void PetSpineRoot_HidePetAccessory39()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory39);
        }

        public void PetSpineRoot_ShowPetAccessory39()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory39);
        }

        public void PetSpineRoot_HidePetAccessory26()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory26);
        }

        public void PetSpineRoot_ShowPetAccessory26()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory26);
        }

        public void PetSpineRoot_HidePetAccessory21()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory21);
        }

        public void PetSpineRoot_ShowPetAccessory21()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory21);
        }

        /// <summary>
        /// The shadow toggles can only be sent through these two methods, since they carry no
        /// accessory number.
        /// </summary>
        public void PetSpineRoot_ShowShadow()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowShadow);
        }

        public void PetSpineRoot_HideShadow()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HideShadow);
        }

        public void PetSpineRoot_HidePetAccessory30()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory30);
        }

        public void PetSpineRoot_ShowPetAccessory30()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory30);
        }

        public void PetSpineRoot_HidePetAccessory25()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory25);
        }

        public void PetSpineRoot_ShowPetAccessory25()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory25);
        }

        public void PetSpineRoot_HidePetAccessory34()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory34);
        }

        public void PetSpineRoot_ShowPetAccessory34()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory34);
        }

        public void PetSpineRoot_HidePetAccessory33()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory33);
        }

        public void PetSpineRoot_ShowPetAccessory33()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory33);
        }

        public void PetSpineRoot_HidePetAccessory22()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory22);
        }

        public void PetSpineRoot_ShowPetAccessory22()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory22);
        }

        public void PetSpineRoot_HidePetAccessory23()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory23);
        }

        public void PetSpineRoot_ShowPetAccessory23()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory23);
        }

        public void PetSpineRoot_HidePetAccessory32()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory32);
        }

        public void PetSpineRoot_ShowPetAccessory32()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory32);
        }

        public void PetSpineRoot_HidePetAccessory31()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HidePetAccessory31);
        }

        public void PetSpineRoot_ShowPetAccessory31()
        {
            _petSpineRoot.StateMachine.SendEvent(States.ShowPetAccessory31);
        }

        /// <summary>
        /// Sends the bare "State" event to PetSpineRoot; no other method uses this constant.
        /// </summary>
        public void PetSpineRoot_State()
        {
            _petSpineRoot.StateMachine.SendEvent(States.State);
        }

        /// <summary>
        /// The PetMoods_ methods target the petMoods machine with the same one-event-per-call
        /// pattern; the first five match the events SetMoodStateAsync can send.
        /// </summary>
        public void PetMoods_RegularState()
        {
            _petMoods.StateMachine.SendEvent(States.RegularState);
        }

        public void PetMoods_FeedState()
        {
            _petMoods.StateMachine.SendEvent(States.FeedState);
        }

        public void PetMoods_HappyState()
        {
            _petMoods.StateMachine.SendEvent(States.HappyState);
        }

        public void PetMoods_SleepState()
        {
            _petMoods.StateMachine.SendEvent(States.SleepState);
        }

        public void PetMoods_SleepToFeedState()
        {
            _petMoods.StateMachine.SendEvent(States.SleepToFeedState);
        }

        /// <summary>
        /// This sends "happy2" to petMoods, whereas PetSpineRoot_Happy2 sends the identical string
        /// to PetSpineRoot.
        /// </summary>
        public void PetMoods_Happy2()
        {
            _petMoods.StateMachine.SendEvent(States.Happy2);
        }

        public void PetMoods_Happy3()
        {
            _petMoods.StateMachine.SendEvent(States.Happy3);
        }

        public void PetMoods_Happy4()
        {
            _petMoods.StateMachine.SendEvent(States.Happy4);
        }

        public void PetMoods_Sad()
        {
            _petMoods.StateMachine.SendEvent(States.Sad);
        }

        /// <summary>
        /// The Loop events reach petMoods only through these methods; SetMoodStateAsync never sends
        /// them.
        /// </summary>
        public void PetMoods_Happy2Loop()
        {
            _petMoods.StateMachine.SendEvent(States.Happy2Loop);
        }

        public void PetMoods_Happy3Loop()
        {
            _petMoods.StateMachine.SendEvent(States.Happy3Loop);
        }

        public void PetMoods_Happy4Loop()
        {
            _petMoods.StateMachine.SendEvent(States.Happy4Loop);
        }

        protected override void InitializeComponents()
        {
            // Both nodes are looked up on the scene object, and no child containers are searched
            // because accessories travel as events.
            _petSpineRoot = _sceneObject.FindById<ControlNode>("PetSpineRoot");
            _petMoods = _sceneObject.FindById<ControlNode>("petMoods");
            // The base initializer runs only after both fields are assigned.
            base.InitializeComponents();
        }
    }
}
