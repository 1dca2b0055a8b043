/*
 * Defines an abstract kingdom-unlocked popup with one abstract InitializeState method and a
 * concrete scene-backed version. The concrete class drives a background, a group of air, fire and
 * water islands, an OK button, two texts and a ribbon, each through its own state machine using
 * the event names in States. InitializeState only selects the background; the islands, texts and
 * ribbon need their own method calls. InitializeComponents does the node lookups, and OnInitialize
 * binds the OK button to Close.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Autofac;
using ZALVETIA.Common.UI.Model.MonsterMiniGame;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    /// <summary>
    /// Lets callers set the popup's per-monster state through the base type without depending on
    /// the concrete scene class.
    /// </summary>
    public abstract class MiniGameKingdomUnlockedPopupBase : PopupV3Layout<Unit>
    {
        protected MiniGameKingdomUnlockedPopupBase(ContainerNode node) : base(node) {}

        /// <summary>
        /// Implementations pick visual states from the monster type; the concrete class below
        /// changes only the background.
        /// </summary>
        public abstract void InitializeState(MonsterNameType nameType);
    }

    /// <summary>
    /// Uses SceneResource with a plain path, unlike the DynamicSceneResource attributes with braced
    /// prefixes on the other popups here.
    /// </summary>
    [SceneResource("FourKingdoms/MiniGameKingdomUnlockedPopup/scene.object")]
    public class MiniGameKingdomUnlockedPopupUiControl : MiniGameKingdomUnlockedPopupBase
    {
        /// <summary>
        /// Init goes to the popup, islands group, both texts, ribbon and background; Show and Hide
        /// only to the popup. Air, Fire and Water go to the islands group, texts, ribbon and
        /// background. Appear, Loop0 and Loop1 go to each single island, and Up and Dis to the OK
        /// button.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";

            public const string Air = "air";
            public const string Fire = "fire";
            public const string Water = "water";

            public const string Appear = "appear";
            public const string Loop0 = "loop0";
            public const string Loop1 = "loop1";

            public const string Up = "up";
            public const string Dis = "dis";
        }

        public MiniGameKingdomUnlockedPopupUiControl(ContainerNode node) : base(node) {}
        
        protected ControlNode _popup;
        protected ControlNode _bg;
        protected ControlNode _islands;
        protected ButtonNode _okBtn;
        protected ControlNode _kingdomSetsText;
        protected ControlNode _textUnlocked;
        protected ControlNode _ribbon;
        protected ControlNode _airIsland;
        protected RenderStatesNode _lock;
        protected ControlNode _fireIsland;
        protected ControlNode _waterIsland;
        protected ContainerNode _key;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            // Clicking OK only closes the popup.
            _okBtn.Clicked += Close;
        }

        /// <summary>
        /// Character1, Character2 and Character3 map to air, fire and water here, unlike the
        /// completion popup, where Character1 maps to earth. Any other value, Character4 and
        /// Character5 included, sends no event and leaves the background unchanged.
        /// </summary>
        public override void InitializeState(MonsterNameType nameType)
        {
            switch (nameType)
            {
                case MonsterNameType.Character1:
                    Bg_Air();
                    break;
                case MonsterNameType.Character2:
                    Bg_Fire();
                    break;
                case MonsterNameType.Character3:
                    Bg_Water();
                    break;
            }
        }

        public void Popup_Init()
        {
            _popup.StateMachine.SendEvent(States.Init);
        }

        public void Popup_Show()
        {
            _popup.StateMachine.SendEvent(States.Show);
        }

        public void Popup_Hide()
        {
            _popup.StateMachine.SendEvent(States.Hide);
        }

        /// <summary>
        /// The Islands_ methods drive the island group as a whole, while the AirIsland_,
        /// FireIsland_ and WaterIsland_ methods drive one island each.
        /// </summary>
        public void Islands_Init()
        {
            _islands.StateMachine.SendEvent(States.Init);
        }

        public void Islands_Air()
        {
            _islands.StateMachine.SendEvent(States.Air);
        }

        public void Islands_Fire()
        {
            _islands.StateMachine.SendEvent(States.Fire);
        }

        public void Islands_Water()
        {
            _islands.StateMachine.SendEvent(States.Water);
        }

        /// <summary>
        /// Appear, Loop0 and Loop1 are sent one at a time per island; this class never sends them
        /// in sequence itself, so the caller chooses the order.
        /// </summary>
        public void AirIsland_Appear()
        {
            _airIsland.StateMachine.SendEvent(States.Appear);
        }

        public void AirIsland_Loop0()
        {
            _airIsland.StateMachine.SendEvent(States.Loop0);
        }

        public void AirIsland_Loop1()
        {
            _airIsland.StateMachine.SendEvent(States.Loop1);
        }

        public void FireIsland_Appear()
        {
            _fireIsland.StateMachine.SendEvent(States.Appear);
        }

        public void FireIsland_Loop0()
        {
            _fireIsland.StateMachine.SendEvent(States.Loop0);
        }

        public void FireIsland_Loop1()
        {
            _fireIsland.StateMachine.SendEvent(States.Loop1);
        }

        public void WaterIsland_Appear()
        {
            _waterIsland.StateMachine.SendEvent(States.Appear);
        }

        public void WaterIsland_Loop0()
        {
            _waterIsland.StateMachine.SendEvent(States.Loop0);
        }

        public void WaterIsland_Loop1()
        {
            _waterIsland.StateMachine.SendEvent(States.Loop1);
        }

        public void OkBtn_Up()
        {
            _okBtn.StateMachine.SendEvent(States.Up);
        }

        public void OkBtn_Dis()
        {
            _okBtn.StateMachine.SendEvent(States.Dis);
        }

        /// <summary>
        /// The kingdom sets text, unlocked text, ribbon and background each offer Init plus one
        /// event per element, matching the Islands_ set.
        /// </summary>
        public void KingdomSetsText_Init()
        {
            _kingdomSetsText.StateMachine.SendEvent(States.Init);
        }

        public void KingdomSetsText_Air()
        {
            _kingdomSetsText.StateMachine.SendEvent(States.Air);
        }

        public void KingdomSetsText_Fire()
        {
            _kingdomSetsText.StateMachine.SendEvent(States.Fire);
        }

        public void KingdomSetsText_Water()
        {
            _kingdomSetsText.StateMachine.SendEvent(States.Water);
        }

        public void TextUnlocked_Init()
        {
            _textUnlocked.StateMachine.SendEvent(States.Init);
        }

        public void TextUnlocked_Air()
        {
            _textUnlocked.StateMachine.SendEvent(States.Air);
        }

        public void TextUnlocked_Fire()
        {
            _textUnlocked.StateMachine.SendEvent(States.Fire);
        }

        public void TextUnlocked_Water()
        {
            _textUnlocked.StateMachine.SendEvent(States.Water);
        }

        public void Ribbon_Init()
        {
            _ribbon.StateMachine.SendEvent(States.Init);
        }

        public void Ribbon_Air()
        {
            _ribbon.StateMachine.SendEvent(States.Air);
        }

        public void Ribbon_Fire()
        {
            _ribbon.StateMachine.SendEvent(States.Fire);
        }

        public void Ribbon_Water()
        {
            _ribbon.StateMachine.SendEvent(States.Water);
        }

        public void Bg_Init()
        {
            _bg.StateMachine.SendEvent(States.Init);
        }

        public void Bg_Air()
        {
            _bg.StateMachine.SendEvent(States.Air);
        }

        public void Bg_Fire()
        {
            _bg.StateMachine.SendEvent(States.Fire);
        }

        public void Bg_Water()
        {
            _bg.StateMachine.SendEvent(States.Water);
        }

        protected override void InitializeComponents()
        {
            // bg is searched from the scene root rather than under popup. lock is searched under
            // islands, and key under lock, so islands and lock must be found before those child
            // lookups.
            _popup = _sceneObject.FindById<ControlNode>("popup");
            _bg = _sceneObject.FindById<ControlNode>("bg");
            _islands = _popup.FindById<ControlNode>("islands");
            _okBtn = _popup.FindById<ButtonNode>("OkBtn");
            _kingdomSetsText = _popup.FindById<ControlNode>("kingdomSetsText");
            _textUnlocked = _popup.FindById<ControlNode>("textUnlocked");
            _ribbon = _popup.FindById<ControlNode>("ribbon");
            _airIsland = _islands.FindById<ControlNode>("airIsland");
            _lock = _islands.FindById<RenderStatesNode>("lock");
            _fireIsland = _islands.FindById<ControlNode>("fireIsland");
            _waterIsland = _islands.FindById<ControlNode>("waterIsland");
            _key = _lock.FindById<ContainerNode>("key");

            base.InitializeComponents();
        }
    }
}
