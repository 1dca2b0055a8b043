/*
 * Binds a mini-game wheel scene to code: one prize wheel and one weapon wheel, each with four
 * wedges. InitializeComponents looks up scene nodes by id into protected fields. OnInitialize then
 * groups those fields into a PrizeWheel model and a WeaponWheel model, and both are in place
 * before base.OnInitialize runs. Visual states change by sending string events to node state
 * machines, either through the small public methods or through the delegates stored in the two
 * models. ShowSpotedAnimation returns an awaitable post of the show event to the win-sector node.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame.Wheels
{
    using System;
    using System.Collections.Generic;
    using ZALVETIA.Common.UI.Model.MonsterMiniGame;
    using Evtero.Ext;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Slots.Common.Scene.Resources;
    
    
    /// <summary>
    /// Ties the class to its scene object file for the widescreen aspect, so the id lookups in
    /// InitializeComponents resolve against that scene.
    /// </summary>
    [DynamicSceneResourceAttribute("{LantavexJourney}/MiniGame/sceneWheel4.object", SceneAspect.Widescreen)]
    public class Wheel4 : WheelBase
    {
        
        /// <summary>
        /// Root of the prize wheel; the prize and wedge lookups for this wheel search only inside
        /// it.
        /// </summary>
        protected ControlNode _prizeWheel;

        
        /// <summary>
        /// Root of the weapon wheel; the weapon_N and wedge_N lookups for this wheel search inside
        /// it, so its wedge ids can repeat the prize wheel's ids.
        /// </summary>
        protected ControlNode _weaponWheel;

        
        /// <summary>
        /// Win-sector animation node, driven with the default and show events and holding the
        /// chargeFx container.
        /// </summary>
        protected ControlNode _winSectorAnim;

        
        protected ControlNode _wheelSound;

        
        /// <summary>
        /// Prize fields are declared in the order 1, 3, 2, 4, but OnInitialize lists them as 1, 2,
        /// 3, 4; the list order, not the field order, pairs them with wedges.
        /// </summary>
        protected ControlNode _prize_1;

        
        protected ControlNode _prize_3;

        
        protected ControlNode _prize_2;

        
        protected ControlNode _prize_4;

        
        /// <summary>
        /// Weapon containers numbered 1, 9, 5 and 13; each holds its own shotType and multiplierTxt
        /// child, so those child ids repeat across the four containers.
        /// </summary>
        protected ControlNode _weapon_1;

        
        protected ControlNode _weapon_9;

        
        protected ControlNode _weapon_5;

        
        protected ControlNode _weapon_13;

        
        protected ContainerNode _chargeFx;

        
        /// <summary>
        /// Wedge fields come in pairs that share one scene id, wedge_N, resolved once under the
        /// prize wheel and once under the weapon wheel.
        /// </summary>
        protected ControlNode _prizeWheelwedge_1;

        
        protected ControlNode _weaponWheelwedge_1;

        
        protected ControlNode _prizeWheelwedge_3;

        
        protected ControlNode _weaponWheelwedge_3;

        
        protected ControlNode _prizeWheelwedge_2;

        
        protected ControlNode _weaponWheelwedge_2;

        
        protected ControlNode _prizeWheelwedge_4;

        
        protected ControlNode _weaponWheelwedge_4;

        
        /// <summary>
        /// State-machine nodes that show which character a weapon segment's shot belongs to; the
        /// WeaponNshotType_CharacterM methods drive them.
        /// </summary>
        protected ControlNode _weapon_1shotType;

        
        protected ControlNode _weapon_9shotType;

        
        protected ControlNode _weapon_5shotType;

        
        protected ControlNode _weapon_13shotType;

        
        /// <summary>
        /// Text nodes handed to the weapon wheel model as ShotCounTextNode, one per weapon segment.
        /// </summary>
        protected MultilineBitmapTextNode _weapon_1multiplierTxt;

        
        protected MultilineBitmapTextNode _weapon_9multiplierTxt;

        
        protected MultilineBitmapTextNode _weapon_5multiplierTxt;

        
        protected MultilineBitmapTextNode _weapon_13multiplierTxt;

        
        /// <summary>
        /// Returns the wheel object itself rather than the prize or weapon child, so anything
        /// reading WheelNode gets the whole scene object.
        /// </summary>
        public override AbstractNode WheelNode
        {
            get
            {
                return this;
            }
        }

        
        /// <param name="rootNode">
        /// Node from which current scene is obtained. Usually, it is a root node containing all
        ///            aspects of the scene.
        /// </param>
        public Wheel4(AbstractNode rootNode)
            : 
                base(rootNode)
        {
        }

        
        /// <summary>
        /// Builds the two wheel models from fields that InitializeComponents fills in; the
        /// collection initializers read the field values at construction time, so if this ran first
        /// they would store nulls. Both models are set before base.OnInitialize is called.
        /// </summary>
        protected override void OnInitialize()
        {
            // The three lists are parallel by index: wedge_1, prize_1 and Prize1_On share index 0,
            // and so on up to wedge_4, prize_4 and Prize4_On at index 3. PrizeStates stores only
            // the On methods as delegates, not the Off methods. Because no new list is assigned,
            // these initializers add items to lists that PrizeWheel itself must already hold.
            this.PrizeWheel = new PrizeWheel {
                    Wedges =
                            {
                                this._prizeWheelwedge_1,
                                this._prizeWheelwedge_2,
                                this._prizeWheelwedge_3,
                                this._prizeWheelwedge_4},
                    PrizeNodes =
                            {
                                this._prize_1,
                                this._prize_2,
                                this._prize_3,
                                this._prize_4},
                    PrizeStates =
                            {
                                Prize1_On,
                                Prize2_On,
                                Prize3_On,
                                Prize4_On},
                    Node = this._prizeWheel};
            // Unlike PrizeWheel, SegmentNodes gets a new list here. Segments are ordered by weapon
            // wedge, and wedge 2 pairs with weapon_5 while wedge 3 pairs with weapon_9. So index 1
            // uses wedge_2, weapon_5's text and the Weapon5 actions, and index 2 uses wedge_3,
            // weapon_9's text and the Weapon9 actions.
            this.WeaponWheel = new WeaponWheel {
                    Node = this._weaponWheel,
                    SegmentNodes = new List<WeaponWheelSegmentNode>
                            {
                                new WeaponWheelSegmentNode {
                                        // Each segment maps the five listed MonsterNameType values
                                        // to a method that sends the matching characterN event to
                                        // that segment's own shotType node. For example,
                                        // Character3 in segment 0 calls
                                        // Weapon1shotType_Character3.
                                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                                                {
                                                    {
                                                                MonsterNameType.Character1,
                                                                Weapon1shotType_Character1},
                                                    {
                                                                MonsterNameType.Character2,
                                                                Weapon1shotType_Character2},
                                                    {
                                                                MonsterNameType.Character3,
                                                                Weapon1shotType_Character3},
                                                    {
                                                                MonsterNameType.Character4,
                                                                Weapon1shotType_Character4},
                                                    {
                                                                MonsterNameType.Character5,
                                                                Weapon1shotType_Character5}},
                                        WedgeNode = this._weaponWheelwedge_1,
                                        ShotCounTextNode = this._weapon_1multiplierTxt},
                                new WeaponWheelSegmentNode {
                                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                                                {
                                                    {
                                                                MonsterNameType.Character1,
                                                                Weapon5shotType_Character1},
                                                    {
                                                                MonsterNameType.Character2,
                                                                Weapon5shotType_Character2},
                                                    {
                                                                MonsterNameType.Character3,
                                                                Weapon5shotType_Character3},
                                                    {
                                                                MonsterNameType.Character4,
                                                                Weapon5shotType_Character4},
                                                    {
                                                                MonsterNameType.Character5,
                                                                Weapon5shotType_Character5}},
                                        WedgeNode = this._weaponWheelwedge_2,
                                        ShotCounTextNode = this._weapon_5multiplierTxt},
                                new WeaponWheelSegmentNode {
                                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                                                {
                                                    {
                                                                MonsterNameType.Character1,
                                                                Weapon9shotType_Character1},
                                                    {
                                                                MonsterNameType.Character2,
                                                                Weapon9shotType_Character2},
                                                    {
                                                                MonsterNameType.Character3,
                                                                Weapon9shotType_Character3},
                                                    {
                                                                MonsterNameType.Character4,
                                                                Weapon9shotType_Character4},
                                                    {
                                                                MonsterNameType.Character5,
                                                                Weapon9shotType_Character5}},
                                        WedgeNode = this._weaponWheelwedge_3,
                                        ShotCounTextNode = this._weapon_9multiplierTxt},
                                new WeaponWheelSegmentNode {
                                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                                                {
                                                    {
                                                                MonsterNameType.Character1,
                                                                Weapon13shotType_Character1},
                                                    {
                                                                MonsterNameType.Character2,
                                                                Weapon13shotType_Character2},
                                                    {
                                                                MonsterNameType.Character3,
                                                                Weapon13shotType_Character3},
                                                    {
                                                                MonsterNameType.Character4,
                                                                Weapon13shotType_Character4},
                                                    {
                                                                MonsterNameType.Character5,
                                                                Weapon13shotType_Character5}},
                                        WedgeNode = this._weaponWheelwedge_4,
                                        ShotCounTextNode = this._weapon_13multiplierTxt}}};
            base.OnInitialize();
        }

        /// <summary>
        /// Returns the task from posting show to the win-sector state machine, so the caller can
        /// await it. WinSectorAnim_Show sends the same event through SendEvent and returns nothing.
        /// </summary>
        protected override System.Threading.Tasks.Task ShowSpotedAnimation()
        {
            return this._winSectorAnim.PostStateMachineEventAsync("show");
        }

        /// <summary>
        /// Each prize on/off method sends the literal matching States.On or States.Off to a single
        /// prize node; of these, only the On variants are stored in PrizeWheel.PrizeStates.
        /// </summary>
        public void Prize1_Off()
        {
            this._prize_1.StateMachine.SendEvent("off");
        }

        public void Prize1_On()
        {
            this._prize_1.StateMachine.SendEvent("on");
        }

        public void Prize3_Off()
        {
            this._prize_3.StateMachine.SendEvent("off");
        }

        public void Prize3_On()
        {
            this._prize_3.StateMachine.SendEvent("on");
        }

        public void Prize2_Off()
        {
            this._prize_2.StateMachine.SendEvent("off");
        }

        public void Prize2_On()
        {
            this._prize_2.StateMachine.SendEvent("on");
        }

        public void Prize4_Off()
        {
            this._prize_4.StateMachine.SendEvent("off");
        }

        public void Prize4_On()
        {
            this._prize_4.StateMachine.SendEvent("on");
        }

        /// <summary>
        /// Shot-type methods are grouped by weapon node. The number after Weapon picks the weapon_N
        /// shotType node, and the Character suffix picks the characterN event, matching the States
        /// constants.
        /// </summary>
        public void Weapon1shotType_Character1()
        {
            this._weapon_1shotType.StateMachine.SendEvent("character1");
        }

        public void Weapon1shotType_Character2()
        {
            this._weapon_1shotType.StateMachine.SendEvent("character2");
        }

        public void Weapon1shotType_Character3()
        {
            this._weapon_1shotType.StateMachine.SendEvent("character3");
        }

        public void Weapon1shotType_Character4()
        {
            this._weapon_1shotType.StateMachine.SendEvent("character4");
        }

        public void Weapon1shotType_Character5()
        {
            this._weapon_1shotType.StateMachine.SendEvent("character5");
        }

        /// <summary>
        /// This group targets weapon_9, which sits in segment index 2 of the weapon wheel model,
        /// not index 1.
        /// </summary>
        public void Weapon9shotType_Character1()
        {
            this._weapon_9shotType.StateMachine.SendEvent("character1");
        }

        public void Weapon9shotType_Character2()
        {
            this._weapon_9shotType.StateMachine.SendEvent("character2");
        }

        public void Weapon9shotType_Character3()
        {
            this._weapon_9shotType.StateMachine.SendEvent("character3");
        }

        public void Weapon9shotType_Character4()
        {
            this._weapon_9shotType.StateMachine.SendEvent("character4");
        }

        public void Weapon9shotType_Character5()
        {
            this._weapon_9shotType.StateMachine.SendEvent("character5");
        }

        /// <summary>
        /// This group targets weapon_5, which sits in segment index 1 of the weapon wheel model.
        /// </summary>
        public void Weapon5shotType_Character1()
        {
            this._weapon_5shotType.StateMachine.SendEvent("character1");
        }

        public void Weapon5shotType_Character2()
        {
            this._weapon_5shotType.StateMachine.SendEvent("character2");
        }

        public void Weapon5shotType_Character3()
        {
            this._weapon_5shotType.StateMachine.SendEvent("character3");
        }

        public void Weapon5shotType_Character4()
        {
            this._weapon_5shotType.StateMachine.SendEvent("character4");
        }

        public void Weapon5shotType_Character5()
        {
            this._weapon_5shotType.StateMachine.SendEvent("character5");
        }

        public void Weapon13shotType_Character1()
        {
            this._weapon_13shotType.StateMachine.SendEvent("character1");
        }

        public void Weapon13shotType_Character2()
        {
            this._weapon_13shotType.StateMachine.SendEvent("character2");
        }

        public void Weapon13shotType_Character3()
        {
            this._weapon_13shotType.StateMachine.SendEvent("character3");
        }

        public void Weapon13shotType_Character4()
        {
            this._weapon_13shotType.StateMachine.SendEvent("character4");
        }

        public void Weapon13shotType_Character5()
        {
            this._weapon_13shotType.StateMachine.SendEvent("character5");
        }

        /// <summary>
        /// Returns the win-sector node to its default state, the counterpart of the show event used
        /// by WinSectorAnim_Show and ShowSpotedAnimation.
        /// </summary>
        public void WinSectorAnim_Default()
        {
            this._winSectorAnim.StateMachine.SendEvent("default");
        }

        public void WinSectorAnim_Show()
        {
            this._winSectorAnim.StateMachine.SendEvent("show");
        }

        
        /// <summary>
        /// Fills every node field before base.InitializeComponents runs. Statement order matters:
        /// the four top-level nodes come from _sceneObject first because later lookups search
        /// inside them. For example, _weapon_1 must be set before its shotType and multiplierTxt
        /// can be found.
        /// </summary>
        protected override void InitializeComponents()
        {
            this._prizeWheel = this._sceneObject.FindById<ControlNode>("prizeWheel");
            this._weaponWheel = this._sceneObject.FindById<ControlNode>("weaponWheel");
            this._winSectorAnim = this._sceneObject.FindById<ControlNode>("winSectorAnim");
            this._wheelSound = this._sceneObject.FindById<ControlNode>("wheelSound");
            // Searched under _prizeWheel, so these prize ids are scoped to the prize wheel.
            this._prize_1 = this._prizeWheel.FindById<ControlNode>("prize_1");
            this._prize_3 = this._prizeWheel.FindById<ControlNode>("prize_3");
            this._prize_2 = this._prizeWheel.FindById<ControlNode>("prize_2");
            this._prize_4 = this._prizeWheel.FindById<ControlNode>("prize_4");
            // Weapon containers come from _weaponWheel and must be assigned before their shotType
            // and multiplierTxt children are looked up further down.
            this._weapon_1 = this._weaponWheel.FindById<ControlNode>("weapon_1");
            this._weapon_9 = this._weaponWheel.FindById<ControlNode>("weapon_9");
            this._weapon_5 = this._weaponWheel.FindById<ControlNode>("weapon_5");
            this._weapon_13 = this._weaponWheel.FindById<ControlNode>("weapon_13");
            // chargeFx is a ContainerNode found inside the win-sector animation rather than at the
            // top level of the scene.
            this._chargeFx = this._winSectorAnim.FindById<ContainerNode>("chargeFx");
            // The same wedge_N id is looked up in both wheels; the prize or weapon prefix on the
            // field name records which parent the node came from.
            this._prizeWheelwedge_1 = this._prizeWheel.FindById<ControlNode>("wedge_1");
            this._weaponWheelwedge_1 = this._weaponWheel.FindById<ControlNode>("wedge_1");
            this._prizeWheelwedge_3 = this._prizeWheel.FindById<ControlNode>("wedge_3");
            this._weaponWheelwedge_3 = this._weaponWheel.FindById<ControlNode>("wedge_3");
            this._prizeWheelwedge_2 = this._prizeWheel.FindById<ControlNode>("wedge_2");
            this._weaponWheelwedge_2 = this._weaponWheel.FindById<ControlNode>("wedge_2");
            this._prizeWheelwedge_4 = this._prizeWheel.FindById<ControlNode>("wedge_4");
            this._weaponWheelwedge_4 = this._weaponWheel.FindById<ControlNode>("wedge_4");
            // shotType and multiplierTxt repeat under every weapon node, so the parent node
            // decides which instance each lookup returns.
            this._weapon_1shotType = this._weapon_1.FindById<ControlNode>("shotType");
            this._weapon_9shotType = this._weapon_9.FindById<ControlNode>("shotType");
            this._weapon_5shotType = this._weapon_5.FindById<ControlNode>("shotType");
            this._weapon_13shotType = this._weapon_13.FindById<ControlNode>("shotType");
            this._weapon_1multiplierTxt = this._weapon_1.FindById<MultilineBitmapTextNode>("multiplierTxt");
            this._weapon_9multiplierTxt = this._weapon_9.FindById<MultilineBitmapTextNode>("multiplierTxt");
            this._weapon_5multiplierTxt = this._weapon_5.FindById<MultilineBitmapTextNode>("multiplierTxt");
            this._weapon_13multiplierTxt = this._weapon_13.FindById<MultilineBitmapTextNode>("multiplierTxt");
            base.InitializeComponents();
        }

        
        /// <summary>
        /// Event names accepted by the scene's state machines. The methods above pass the same
        /// values as separate string literals, so changing a constant here does not change what
        /// they send.
        /// </summary>
        public static class States
        {
            
            public const string Off = "off";

            public const string On = "on";

            /// <summary>
            /// Character event names sent to the shotType nodes, one for each MonsterNameType
            /// listed in the weapon segment maps.
            /// </summary>
            public const string Character1 = "character1";

            public const string Character2 = "character2";

            public const string Character3 = "character3";

            public const string Character4 = "character4";

            public const string Character5 = "character5";

            

            /// <summary>
            /// Default and Show are the events sent to the win-sector animation node.
            /// </summary>
            public const string Default = "default";

            public const string Show = "show";
        }
    }
}
