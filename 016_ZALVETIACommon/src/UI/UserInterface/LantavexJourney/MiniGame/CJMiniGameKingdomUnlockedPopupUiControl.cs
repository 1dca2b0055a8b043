/*
 * Drives the popup shown when a mini game kingdom is unlocked. It binds scene nodes by id, closes
 * on the OK button, and picks a background state for the monster type. Each public helper sends
 * one named event to one node's state machine, and these methods are how the scene's popup,
 * island, text, ribbon and background states are reached. InitializeComponents must fill the
 * fields before OnInitialize subscribes to the button.
 */
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Fsm;
using ZALVETIA.Common.UI.Model.MonsterMiniGame;

namespace ZALVETIA.Common.UI.UserInterface.LantavexJourney.MiniGame
{
    /// <summary>
    /// The node ids searched in InitializeComponents must exist in the scene at this path for the
    /// desktop aspect.
    /// </summary>
    [SceneResource("LantavexJourney/MiniGameKingdomUnlockedPopup/scene.object", SceneAspect.Desktop)]
    public class CJMiniGameKingdomUnlockedPopupUiControl :  MiniGameKingdomUnlockedPopupBase
    {
        /// <summary>
        /// Event names shared by several nodes. Air, Fire, Water and Riches are the per-kingdom
        /// variants, and each must match an event in the scene.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";

            public const string Air = "air";
            public const string Fire = "fire";
            public const string Water = "water";
            public const string Riches = "riches";

            public const string Up = "up";
            public const string Dis = "dis";
        }

        /// <summary>
        /// Filled in by InitializeComponents. _bg is found at the scene root rather than under
        /// _popup, and _key sits inside the lock node.
        /// </summary>
        protected ControlNode _popup;
         protected ControlNode _bg;
           protected ControlNode _islands;
            protected ButtonNode _okBtn;
            protected ControlNode _kingdomSetsText;
            protected ControlNode _textCollect;
            protected ControlNode _textUnlocked;
            protected ControlNode _ribbon;
            protected ControlNode _airIsland;
             protected RenderStatesNode _lock;
              protected ContainerNode _key;
            protected ControlNode _fireIsland;
            protected ControlNode _waterIsland;
            protected ControlNode _richesIsland;
        
        public CJMiniGameKingdomUnlockedPopupUiControl(ContainerNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A click on OK closes the popup directly, with no animation awaited first.
            _okBtn.Clicked += Close;
        }

   

           /// <summary>
           /// Only the background node is changed here: Character1 to Character4 map in order to
           /// Air, Fire, Water and Riches. Any other value hits the default case and leaves the
           /// background in whatever state it already had.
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
                case MonsterNameType.Character4:
                     Bg_Riches();
                break;
                default:
                break;
            }
        }




    /// <summary>
    /// The Popup_ and Islands_ methods send Init, Show or Hide, or a kingdom event, to the popup
    /// and island nodes.
    /// </summary>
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
    public void Islands_Riches()
    {
        _islands.StateMachine.SendEvent(States.Riches);
    }
    /// <summary>
    /// Up and Dis are events only the OK button uses.
    /// </summary>
    public void OkBtn_Up()
    {
        _okBtn.StateMachine.SendEvent(States.Up);
    }
    public void OkBtn_Dis()
    {
        _okBtn.StateMachine.SendEvent(States.Dis);
    }
    /// <summary>
    /// The kingdom sets text, collect text, unlocked text and ribbon nodes each take Init or one of
    /// the four kingdom events.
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
    public void KingdomSetsText_Riches()
    {
        _kingdomSetsText.StateMachine.SendEvent(States.Riches);
    }
    public void TextCollect_Init()
    {
        _textCollect.StateMachine.SendEvent(States.Init);
    }
    public void TextCollect_Air()
    {
        _textCollect.StateMachine.SendEvent(States.Air);
    }
    public void TextCollect_Fire()
    {
        _textCollect.StateMachine.SendEvent(States.Fire);
    }
    public void TextCollect_Water()
    {
        _textCollect.StateMachine.SendEvent(States.Water);
    }
    public void TextCollect_Riches()
    {
        _textCollect.StateMachine.SendEvent(States.Riches);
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
    public void TextUnlocked_Riches()
    {
        _textUnlocked.StateMachine.SendEvent(States.Riches);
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
    public void Ribbon_Riches()
    {
        _ribbon.StateMachine.SendEvent(States.Riches);
    }

    /// <summary>
    /// Bg_Air to Bg_Riches are the targets of InitializeState; Bg_Init is not reached from it.
    /// </summary>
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

    public void Bg_Riches()
    {
        _bg.StateMachine.SendEvent(States.Riches);
    }


        /// <summary>
        /// Parents are looked up before their children: _popup before its direct children, _islands
        /// before the island nodes, and _lock before _key. Base initialization runs after every
        /// field is set. The button's id is OkBtn with a capital O, unlike the other ids.
        /// </summary>
        protected override void InitializeComponents()
        {
            _popup = _sceneObject.FindById<ControlNode>("popup");
            _bg = _sceneObject.FindById<ControlNode>("bg");
            _islands = _popup.FindById<ControlNode>("islands");
            _okBtn = _popup.FindById<ButtonNode>("OkBtn");
            _kingdomSetsText = _popup.FindById<ControlNode>("kingdomSetsText");
            _textCollect = _popup.FindById<ControlNode>("textCollect");
            _textUnlocked = _popup.FindById<ControlNode>("textUnlocked");
            _ribbon = _popup.FindById<ControlNode>("ribbon");
            _airIsland = _islands.FindById<ControlNode>("airIsland");
            _lock = _islands.FindById<RenderStatesNode>("lock");
            _key = _lock.FindById<ContainerNode>("key");
            _fireIsland = _islands.FindById<ControlNode>("fireIsland");
            _waterIsland = _islands.FindById<ControlNode>("waterIsland");
            _richesIsland = _islands.FindById<ControlNode>("richesIsland");

            base.InitializeComponents();
        }
    }
}
