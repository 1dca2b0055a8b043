/*
 * Binds a six-slot wheel scene to the WheelBase logic by looking up its child nodes and wiring
 * them into a prize wheel model and a weapon wheel model. InitializeComponents fills the node
 * fields by id, and OnInitialize reads those fields to build PrizeWheel and WeaponWheel, so it
 * relies on that lookup having run first. Every visual change is a string event sent to a node's
 * state machine. The public methods wrap those events and are handed to the models as delegates.
 * Slot N of each model uses the nodes and methods numbered N.
 */
using ZALVETIA.Common.UI.Model.MonsterMiniGame;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame.Wheels
{
    /// <summary>
    /// The attribute ties this class to the scene object at the given path; every id looked up in
    /// InitializeComponents names a node in that scene, so renaming a node there means changing the
    /// lookup here.
    /// </summary>
    [DynamicSceneResource("{FourKingdoms}/MiniGame/sceneWheel6.object")]
    public class Wheel6 : WheelBase
    {
        #region override

        /// <summary>
        /// Returns this instance itself, so for this wheel the node that base code treats as the
        /// wheel is the whole object rather than one of its children.
        /// </summary>
        public override AbstractNode WheelNode
        {
            get { return this; }
        }

        /// <summary>
        /// Does no work of its own; node lookup and model setup happen later, in
        /// InitializeComponents and OnInitialize.
        /// </summary>
        public Wheel6(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Builds both wheel models from the looked-up fields and only then runs base
        /// initialization. List position is the slot number minus one in every collection, so
        /// reordering one list without the others pairs a wedge with the wrong prize or state.
        /// </summary>
        protected override void OnInitialize()
        {
            // Wedges, PrizeNodes and PrizeStates use collection-initializer syntax without new,
            // which calls Add on the collections the PrizeWheel already holds, so those properties
            // must be non-null after construction. PrizeStates receives only the On methods; for
            // example, its third entry, Prize3_On, belongs with wedge_3 and prize_3.
            PrizeWheel = new PrizeWheel
            {
                Wedges =
                {
                    _prizeWheelwedge_1,
                    _prizeWheelwedge_2,
                    _prizeWheelwedge_3,
                    _prizeWheelwedge_4,
                    _prizeWheelwedge_5,
                    _prizeWheelwedge_6
                },
                PrizeNodes =
                {
                    _prize_1,
                    _prize_2,
                    _prize_3,
                    _prize_4,
                    _prize_5,
                    _prize_6
                },
                PrizeStates =
                {
                    Prize1_On,
                    Prize2_On,
                    Prize3_On,
                    Prize4_On,
                    Prize5_On,
                    Prize6_On
                },
                Node = _prizeWheel
            };
            // Unlike the prize wheel, SegmentNodes is assigned a newly created list. Its six
            // segments are in slot order, each holding the wedge, the multiplier text and the
            // shot-type events of one weapon.
            WeaponWheel = new WeaponWheel
            {
                Node = _weaponWheel,
                SegmentNodes = new List<WeaponWheelSegmentNode>
                {
                    new WeaponWheelSegmentNode()
                    {
                        // Maps each monster to the method that sets this weapon's shot type;
                        // Character4 and Character5 both map to the Water event, so the five keys
                        // produce only four distinct events.
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon1shotType_Earth },
                            { MonsterNameType.Character2, Weapon1shotType_Air },
                            { MonsterNameType.Character3, Weapon1shotType_Fire },
                            { MonsterNameType.Character4, Weapon1shotType_Water },
                            { MonsterNameType.Character5, Weapon1shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_1,
                        ShotCounTextNode = _weapon_1multiplierTxt,
                    },
                    new WeaponWheelSegmentNode()
                    {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon2shotType_Earth },
                            { MonsterNameType.Character2, Weapon2shotType_Air },
                            { MonsterNameType.Character3, Weapon2shotType_Fire },
                            { MonsterNameType.Character4, Weapon2shotType_Water },
                            { MonsterNameType.Character5, Weapon2shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_2,
                        ShotCounTextNode = _weapon_2multiplierTxt,
                    },
                    new WeaponWheelSegmentNode()
                    {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon3shotType_Earth },
                            { MonsterNameType.Character2, Weapon3shotType_Air },
                            { MonsterNameType.Character3, Weapon3shotType_Fire },
                            { MonsterNameType.Character4, Weapon3shotType_Water },
                            { MonsterNameType.Character5, Weapon3shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_3,
                        ShotCounTextNode = _weapon_3multiplierTxt,
                    },
                    new WeaponWheelSegmentNode()
                    {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon4shotType_Earth },
                            { MonsterNameType.Character2, Weapon4shotType_Air },
                            { MonsterNameType.Character3, Weapon4shotType_Fire },
                            { MonsterNameType.Character4, Weapon4shotType_Water },
                            { MonsterNameType.Character5, Weapon4shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_4,
                        ShotCounTextNode = _weapon_4multiplierTxt,
                    },
                    new WeaponWheelSegmentNode()
                    {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon5shotType_Earth },
                            { MonsterNameType.Character2, Weapon5shotType_Air },
                            { MonsterNameType.Character3, Weapon5shotType_Fire },
                            { MonsterNameType.Character4, Weapon5shotType_Water },
                            { MonsterNameType.Character5, Weapon5shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_5,
                        ShotCounTextNode = _weapon_5multiplierTxt,
                    },
                    new WeaponWheelSegmentNode()
                    {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon6shotType_Earth },
                            { MonsterNameType.Character2, Weapon6shotType_Air },
                            { MonsterNameType.Character3, Weapon6shotType_Fire },
                            { MonsterNameType.Character4, Weapon6shotType_Water },
                            { MonsterNameType.Character5, Weapon6shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_6,
                        ShotCounTextNode = _weapon_6multiplierTxt,
                    }
                },
            };

            // Called last, so that anything base initialization does with PrizeWheel or
            // WeaponWheel finds them already assigned.
            base.OnInitialize();
        }

        /// <summary>
        /// Returns the task from PostStateMachineEventAsync so the caller can await the win
        /// sector's show event, whereas WinSectorAnim_Show sends the same event through SendEvent
        /// and returns nothing.
        /// </summary>
        protected override Task ShowSpotedAnimation()
        {
            return _winSectorAnim.PostStateMachineEventAsync("show");
        }

        #endregion

        #region States
        #region Prize1

        /// <summary>
        /// Sends off to the first prize node; OnInitialize puts only the On counterparts into
        /// PrizeStates.
        /// </summary>
        public void Prize1_Off()
        {
            _prize_1.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// First entry of PrizeStates, paired with wedge_1 and prize_1.
        /// </summary>
        public void Prize1_On()
        {
            _prize_1.StateMachine.SendEvent("on");
        }

        #endregion
        #region Prize4

        /// <summary>
        /// These regions appear out of numeric order, but PrizeStates lists the On methods by slot,
        /// so the order in source has no effect.
        /// </summary>
        public void Prize4_Off()
        {
            _prize_4.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// Fourth entry of PrizeStates, paired with wedge_4 and prize_4.
        /// </summary>
        public void Prize4_On()
        {
            _prize_4.StateMachine.SendEvent("on");
        }

        #endregion
        #region Prize2

        public void Prize2_Off()
        {
            _prize_2.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// Second entry of PrizeStates, paired with wedge_2 and prize_2.
        /// </summary>
        public void Prize2_On()
        {
            _prize_2.StateMachine.SendEvent("on");
        }

        #endregion
        #region Prize5

        public void Prize5_Off()
        {
            _prize_5.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// Fifth entry of PrizeStates, paired with wedge_5 and prize_5.
        /// </summary>
        public void Prize5_On()
        {
            _prize_5.StateMachine.SendEvent("on");
        }

        #endregion
        #region Prize3

        public void Prize3_Off()
        {
            _prize_3.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// Third entry of PrizeStates, paired with wedge_3 and prize_3.
        /// </summary>
        public void Prize3_On()
        {
            _prize_3.StateMachine.SendEvent("on");
        }

        #endregion
        #region Prize6

        public void Prize6_Off()
        {
            _prize_6.StateMachine.SendEvent("off");
        }

        /// <summary>
        /// Last entry of PrizeStates, paired with wedge_6 and prize_6.
        /// </summary>
        public void Prize6_On()
        {
            _prize_6.StateMachine.SendEvent("on");
        }

        #endregion
        #region Weapon1shotType

        /// <summary>
        /// Used for Character1 on the first weapon segment. The event literals in these methods
        /// share their values with the constants in States, so renaming an event in the scene's
        /// state machine means updating both.
        /// </summary>
        public void Weapon1shotType_Earth()
        {
            _weapon_1shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon1shotType_Air()
        {
            _weapon_1shotType.StateMachine.SendEvent("air");
        }

        public void Weapon1shotType_Fire()
        {
            _weapon_1shotType.StateMachine.SendEvent("fire");
        }

        /// <summary>
        /// Registered for both Character4 and Character5 in the first segment's map.
        /// </summary>
        public void Weapon1shotType_Water()
        {
            _weapon_1shotType.StateMachine.SendEvent("water");
        }

        #endregion
        #region Weapon4shotType

        /// <summary>
        /// Sends the same four events as weapon 1, but to the shotType node found under weapon_4,
        /// which feeds the fourth segment.
        /// </summary>
        public void Weapon4shotType_Earth()
        {
            _weapon_4shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon4shotType_Air()
        {
            _weapon_4shotType.StateMachine.SendEvent("air");
        }

        public void Weapon4shotType_Fire()
        {
            _weapon_4shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon4shotType_Water()
        {
            _weapon_4shotType.StateMachine.SendEvent("water");
        }

        #endregion
        #region Weapon2shotType

        /// <summary>
        /// Sends only to the shotType node under weapon_2; these four methods make up the second
        /// segment's map.
        /// </summary>
        public void Weapon2shotType_Earth()
        {
            _weapon_2shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon2shotType_Air()
        {
            _weapon_2shotType.StateMachine.SendEvent("air");
        }

        public void Weapon2shotType_Fire()
        {
            _weapon_2shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon2shotType_Water()
        {
            _weapon_2shotType.StateMachine.SendEvent("water");
        }

        #endregion
        #region Weapon5shotType

        /// <summary>
        /// Weapon 5's methods feed the fifth segment and target the shotType node under weapon_5.
        /// </summary>
        public void Weapon5shotType_Earth()
        {
            _weapon_5shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon5shotType_Air()
        {
            _weapon_5shotType.StateMachine.SendEvent("air");
        }

        public void Weapon5shotType_Fire()
        {
            _weapon_5shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon5shotType_Water()
        {
            _weapon_5shotType.StateMachine.SendEvent("water");
        }

        #endregion
        #region Weapon3shotType

        /// <summary>
        /// Weapon 3's methods feed the third segment and target the shotType node under weapon_3.
        /// </summary>
        public void Weapon3shotType_Earth()
        {
            _weapon_3shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon3shotType_Air()
        {
            _weapon_3shotType.StateMachine.SendEvent("air");
        }

        public void Weapon3shotType_Fire()
        {
            _weapon_3shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon3shotType_Water()
        {
            _weapon_3shotType.StateMachine.SendEvent("water");
        }

        #endregion
        #region Weapon6shotType

        /// <summary>
        /// Weapon 6's methods feed the last segment and target the shotType node under weapon_6.
        /// </summary>
        public void Weapon6shotType_Earth()
        {
            _weapon_6shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon6shotType_Air()
        {
            _weapon_6shotType.StateMachine.SendEvent("air");
        }

        public void Weapon6shotType_Fire()
        {
            _weapon_6shotType.StateMachine.SendEvent("fire");
        }

        /// <summary>
        /// Mapped for both Character4 and Character5 in the sixth segment.
        /// </summary>
        public void Weapon6shotType_Water()
        {
            _weapon_6shotType.StateMachine.SendEvent("water");
        }

        #endregion
        #region WinSectorAnim

        /// <summary>
        /// Sends default to the win sector node, the counterpart of the show event that
        /// ShowSpotedAnimation posts.
        /// </summary>
        public void WinSectorAnim_Default()
        {
            _winSectorAnim.StateMachine.SendEvent("default");
        }

        public void WinSectorAnim_Show()
        {
            _winSectorAnim.StateMachine.SendEvent("show");
        }

        #endregion
        #endregion

        /// <summary>
        /// Names every event string sent in this class; the methods above use matching literals
        /// rather than these constants.
        /// </summary>
        public static class States
        {
            public const string Off = "off";
            public const string On = "on";
            public const string Earth = "earth";
            public const string Air = "air";
            public const string Fire = "fire";
            public const string Water = "water";
            public const string Default = "default";
            public const string Show = "show";
        }

        #region AutoGenerated

        /// <summary>
        /// Filled only by InitializeComponents. The three wheel-level nodes and the sound node are
        /// found directly under the scene object, and the rest beneath them.
        /// </summary>
        protected ControlNode _prizeWheel;
        protected ControlNode _weaponWheel;
        protected ControlNode _winSectorAnim;
        protected ControlNode _wheelSound;
        protected ControlNode _prize_1;
        protected ControlNode _prize_4;
        protected ControlNode _prize_2;
        protected ControlNode _prize_5;
        protected ControlNode _prize_3;
        protected ControlNode _prize_6;
        protected ControlNode _weapon_1;
        protected ControlNode _weapon_4;
        protected ControlNode _weapon_2;
        protected ControlNode _weapon_5;
        protected ControlNode _weapon_3;
        protected ControlNode _weapon_6;
        /// <summary>
        /// A ContainerNode rather than a ControlNode, found under the win sector node.
        /// </summary>
        protected ContainerNode _chargeFx;
        /// <summary>
        /// The prize and weapon wheels each contain a child with the same wedge id, so the two
        /// fields of each pair differ only in the parent searched.
        /// </summary>
        protected ControlNode _prizeWheelwedge_1;
        protected ControlNode _weaponWheelwedge_1;
        protected ControlNode _prizeWheelwedge_4;
        protected ControlNode _weaponWheelwedge_4;
        protected ControlNode _prizeWheelwedge_2;
        protected ControlNode _weaponWheelwedge_2;
        protected ControlNode _prizeWheelwedge_5;
        protected ControlNode _weaponWheelwedge_5;
        protected ControlNode _prizeWheelwedge_3;
        protected ControlNode _weaponWheelwedge_3;
        protected ControlNode _prizeWheelwedge_6;
        protected ControlNode _weaponWheelwedge_6;
        /// <summary>
        /// One shotType child per weapon node; these are the targets of the matching
        /// WeaponNshotType methods.
        /// </summary>
        protected ControlNode _weapon_1shotType;
        protected ControlNode _weapon_4shotType;
        protected ControlNode _weapon_2shotType;
        protected ControlNode _weapon_5shotType;
        protected ControlNode _weapon_3shotType;
        protected ControlNode _weapon_6shotType;
        /// <summary>
        /// Found under each weapon node by the same id and handed to the matching segment as
        /// ShotCounTextNode.
        /// </summary>
        protected MultilineBitmapTextNode _weapon_1multiplierTxt;
        protected MultilineBitmapTextNode _weapon_4multiplierTxt;
        protected MultilineBitmapTextNode _weapon_2multiplierTxt;
        protected MultilineBitmapTextNode _weapon_5multiplierTxt;
        protected MultilineBitmapTextNode _weapon_3multiplierTxt;
        protected MultilineBitmapTextNode _weapon_6multiplierTxt;

        /// <summary>
        /// Parents are looked up before children because the later searches start from _prizeWheel,
        /// _weaponWheel, _winSectorAnim and the _weapon_N fields; moving a child lookup above its
        /// parent's would search from an unassigned field.
        /// </summary>
        protected override void InitializeComponents()
        {
            _prizeWheel = _sceneObject.FindById<ControlNode>("prizeWheel");
            _weaponWheel = _sceneObject.FindById<ControlNode>("weaponWheel");
            _winSectorAnim = _sceneObject.FindById<ControlNode>("winSectorAnim");
            _wheelSound = _sceneObject.FindById<ControlNode>("wheelSound");
            // Searched from the prize wheel rather than the scene root.
            _prize_1 = _prizeWheel.FindById<ControlNode>("prize_1");
            _prize_4 = _prizeWheel.FindById<ControlNode>("prize_4");
            _prize_2 = _prizeWheel.FindById<ControlNode>("prize_2");
            _prize_5 = _prizeWheel.FindById<ControlNode>("prize_5");
            _prize_3 = _prizeWheel.FindById<ControlNode>("prize_3");
            _prize_6 = _prizeWheel.FindById<ControlNode>("prize_6");
            // Searched from the weapon wheel; each of these is the parent for a shotType and a
            // multiplierTxt lookup below.
            _weapon_1 = _weaponWheel.FindById<ControlNode>("weapon_1");
            _weapon_4 = _weaponWheel.FindById<ControlNode>("weapon_4");
            _weapon_2 = _weaponWheel.FindById<ControlNode>("weapon_2");
            _weapon_5 = _weaponWheel.FindById<ControlNode>("weapon_5");
            _weapon_3 = _weaponWheel.FindById<ControlNode>("weapon_3");
            _weapon_6 = _weaponWheel.FindById<ControlNode>("weapon_6");
            _chargeFx = _winSectorAnim.FindById<ContainerNode>("chargeFx");
            // Each wedge id is searched once under each wheel, giving the prize and weapon wedges
            // of the same slot.
            _prizeWheelwedge_1 = _prizeWheel.FindById<ControlNode>("wedge_1");
            _weaponWheelwedge_1 = _weaponWheel.FindById<ControlNode>("wedge_1");
            _prizeWheelwedge_4 = _prizeWheel.FindById<ControlNode>("wedge_4");
            _weaponWheelwedge_4 = _weaponWheel.FindById<ControlNode>("wedge_4");
            _prizeWheelwedge_2 = _prizeWheel.FindById<ControlNode>("wedge_2");
            _weaponWheelwedge_2 = _weaponWheel.FindById<ControlNode>("wedge_2");
            _prizeWheelwedge_5 = _prizeWheel.FindById<ControlNode>("wedge_5");
            _weaponWheelwedge_5 = _weaponWheel.FindById<ControlNode>("wedge_5");
            _prizeWheelwedge_3 = _prizeWheel.FindById<ControlNode>("wedge_3");
            _weaponWheelwedge_3 = _weaponWheel.FindById<ControlNode>("wedge_3");
            _prizeWheelwedge_6 = _prizeWheel.FindById<ControlNode>("wedge_6");
            _weaponWheelwedge_6 = _weaponWheel.FindById<ControlNode>("wedge_6");
            // Runs after all weapon nodes are set, since each search starts from one of them.
            _weapon_1shotType = _weapon_1.FindById<ControlNode>("shotType");
            _weapon_4shotType = _weapon_4.FindById<ControlNode>("shotType");
            _weapon_2shotType = _weapon_2.FindById<ControlNode>("shotType");
            _weapon_5shotType = _weapon_5.FindById<ControlNode>("shotType");
            _weapon_3shotType = _weapon_3.FindById<ControlNode>("shotType");
            _weapon_6shotType = _weapon_6.FindById<ControlNode>("shotType");
            // Each multiplierTxt search starts from the matching weapon node, so the same id
            // yields six different text nodes.
            _weapon_1multiplierTxt = _weapon_1.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_4multiplierTxt = _weapon_4.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_2multiplierTxt = _weapon_2.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_5multiplierTxt = _weapon_5.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_3multiplierTxt = _weapon_3.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_6multiplierTxt = _weapon_6.FindById<MultilineBitmapTextNode>("multiplierTxt");
            // Runs after every field here is set.
            base.InitializeComponents();
        }

        #endregion
    }
}
