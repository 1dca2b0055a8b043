/*
 * Drives a pet character's scene object through two embedded state machines. InitializeComponents
 * finds two control nodes by id, PetSpineRoot and petMoods, then ten Accessory container nodes
 * inside PetSpineRoot, and only then calls the base initializer. Almost every public method sends
 * one fixed event string from States to one of the two nodes' state machines. SetMoodStateAsync
 * translates a PetMood into a petMoods event, and IsSleeping reads back whether petMoods is in
 * sleepState. ShowAccessory unhides one of the ten containers chosen by number. Each member that
 * touches a node depends on InitializeComponents having assigned the fields first.
 */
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
    [DynamicSceneResource("WorldMapPetTiger/Character{1}/petLevel.object", AsyncStates.Forget)]
    public class PetWorldMapCharacterLevelUiControl : UiControl, IPetCharacter
    {
        /// <summary>
        /// Event names for the two state machines: the first thirteen are sent to PetSpineRoot, the
        /// last five to petMoods. The values are passed verbatim to SendEvent, so changing a value
        /// changes which event the scene's machine receives, while renaming a constant only affects
        /// C# callers.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string FeedRepeat = "feed_repeat";
            public const string Born = "born";
            public const string EggOut = "egg_out";
            public const string Feed = "feed";
            public const string HappyRepeat = "happy_repeat";
            public const string IdleRepeat = "idle_repeat";
            public const string SleepIdleRepeat = "sleep_idle_repeat";
            public const string Happy = "happy";
            public const string Idle = "idle";
            public const string IneggIdle = "inegg_idle";
            public const string Sleep2Feed = "sleep_2_feed";
            public const string SleepIdle = "sleep_idle";
            public const string RegularState = "regularState";
            public const string FeedState = "feedState";
            public const string HappyState = "happyState";
            public const string SleepState = "sleepState";
            public const string SleepToFeedState = "sleepToFeedState";
        }

        /// <summary>
        /// Returns the instance itself, so code holding this object through IPetCharacter can reach
        /// it as a UiControl.
        /// </summary>
        public UiControl UiControl
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Owns the animation events and is also the parent searched for the accessory containers,
        /// so it must be assigned before them.
        /// </summary>
        protected ControlNode _petSpineRoot;
        /// <summary>
        /// Holds the mood state machine, which receives mood events and is queried for the current
        /// state.
        /// </summary>
        protected ControlNode _petMoods;
        /// <summary>
        /// The ten containers are declared and looked up in no numeric order; ShowAccessory is what
        /// ties each one to its number.
        /// </summary>
        protected ContainerNode _accessory3;
        protected ContainerNode _accessory6;
        protected ContainerNode _accessory9;
        protected ContainerNode _accessory5;
        protected ContainerNode _accessory1;
        protected ContainerNode _accessory7;
        protected ContainerNode _accessory8;
        protected ContainerNode _accessory4;
        protected ContainerNode _accessory10;
        protected ContainerNode _accessory2;

        public bool IsSleeping
        {
            get
            {
                // SleepState serves here as a state name for IsInState and in PetMoods_SleepState
                // as an event name, so this property relies on the event and the state sharing the
                // same string.
                return _petMoods.IsInState(States.SleepState);
            }
        }

        public PetWorldMapCharacterLevelUiControl(AbstractNode rootNode)
            : base(rootNode) { }

        /// <summary>
        /// Runs synchronously and returns an already completed task; the token is never checked.
        /// Happy, Regular and Sleep map to happyState, regularState and sleepState; any other
        /// PetMood value falls through the switch and sends nothing.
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

        /// <summary>
        /// Only clears Hidden, so calling it twice for the same id leaves the container shown. The
        /// ids 1 through 10 map to the matching fields; 0, negative numbers or anything above 10
        /// match no case and are ignored.
        /// </summary>
        public void ShowAccessory(int accessoryId)
        {
            switch (accessoryId)
            {
                case 1:
                {
                    _accessory1.Hidden = false;
                    break;
                }
                case 2:
                {
                    _accessory2.Hidden = false;
                    break;
                }
                case 3:
                {
                    _accessory3.Hidden = false;
                    break;
                }
                case 4:
                {
                    _accessory4.Hidden = false;
                    break;
                }
                case 5:
                {
                    _accessory5.Hidden = false;
                    break;
                }
                case 6:
                {
                    _accessory6.Hidden = false;
                    break;
                }
                case 7:
                {
                    _accessory7.Hidden = false;
                    break;
                }
                case 8:
                {
                    _accessory8.Hidden = false;
                    break;
                }
                case 9:
                {
                    _accessory9.Hidden = false;
                    break;
                }
                case 10:
                {
                    _accessory10.Hidden = false;
                    break;
                }
            }
        }

        public void HideAccessory(int accessoryId)
        {
        }

        public bool IsAccessoryVisible(int accessoryId)
        {
            return false;
        }

        /// <summary>
        /// Each PetSpineRoot_ method sends its event straight through StateMachine.SendEvent and
        /// returns nothing, so the caller gets no sign of whether the machine reacted.
        /// </summary>
        public void PetSpineRoot_Default()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Default);
        }

        public void PetSpineRoot_FeedRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.FeedRepeat);
        }

        public void PetSpineRoot_Born()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Born);
        }

        public void PetSpineRoot_EggOut()
        {
            _petSpineRoot.StateMachine.SendEvent(States.EggOut);
        }

        public void PetSpineRoot_Feed()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Feed);
        }

        public void PetSpineRoot_HappyRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.HappyRepeat);
        }

        public void PetSpineRoot_IdleRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.IdleRepeat);
        }

        public void PetSpineRoot_SleepIdleRepeat()
        {
            _petSpineRoot.StateMachine.SendEvent(States.SleepIdleRepeat);
        }

        public void PetSpineRoot_Happy()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Happy);
        }

        public void PetSpineRoot_Idle()
        {
            _petSpineRoot.StateMachine.SendEvent(States.Idle);
        }

        public void PetSpineRoot_IneggIdle()
        {
            _petSpineRoot.StateMachine.SendEvent(States.IneggIdle);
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
        /// The PetMoods_ methods target the petMoods machine instead of PetSpineRoot, with the same
        /// one-event-per-call pattern.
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

        protected override void InitializeComponents()
        {
            // Both top-level nodes are searched on the scene object, not on each other.
            _petSpineRoot = _sceneObject.FindById<ControlNode>("PetSpineRoot");
            _petMoods = _sceneObject.FindById<ControlNode>("petMoods");
            // The accessory searches run on _petSpineRoot, so the line above must come first or
            // these lookups would dereference a null field.
            _accessory3 = _petSpineRoot.FindById<ContainerNode>("Accessory3");
            _accessory6 = _petSpineRoot.FindById<ContainerNode>("Accessory6");
            _accessory9 = _petSpineRoot.FindById<ContainerNode>("Accessory9");
            _accessory5 = _petSpineRoot.FindById<ContainerNode>("Accessory5");
            _accessory1 = _petSpineRoot.FindById<ContainerNode>("Accessory1");
            _accessory7 = _petSpineRoot.FindById<ContainerNode>("Accessory7");
            _accessory8 = _petSpineRoot.FindById<ContainerNode>("Accessory8");
            _accessory4 = _petSpineRoot.FindById<ContainerNode>("Accessory4");
            _accessory10 = _petSpineRoot.FindById<ContainerNode>("Accessory10");
            _accessory2 = _petSpineRoot.FindById<ContainerNode>("Accessory2");
            // The base initializer is called only after every field has been assigned.
            base.InitializeComponents();
        }
    }
}
