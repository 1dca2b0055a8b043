/*
 * Binds a ten-segment wheel scene to two wheel models used by the mini game, a prize wheel and a
 * weapon wheel. InitializeComponents looks up each scene node by id, first the top-level nodes on
 * the scene object and then the children inside them. OnInitialize then packs those nodes into a
 * PrizeWheel and a WeaponWheel, in segment order 1 to 10. Each visual change is made by sending a
 * string event to a node's state machine, either through the small public methods here or through
 * the Action delegates handed to the wheel models. ShowSpotedAnimation supplies the awaitable
 * win-sector animation that the base class declares.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using ZALVETIA.Common.UI.UserInterface;
using ZALVETIA.Common.UI.Model.MonsterMiniGame;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame.Wheels
{
    /// <summary>
    /// Ties the class to its scene file. Every id looked up in InitializeComponents must exist in
    /// that scene, because each result is used directly, either as the parent for further lookups
    /// or inside the wheel models built in OnInitialize.
    /// </summary>
    [Slots.Common.Scene.Resources.DynamicSceneResource("{FourKingdoms}/MiniGame/sceneWheel10.object")]
    public class Wheel10 : WheelBase
    {
        /// <summary>
        /// _prizeWheel, _weaponWheel and _winSectorAnim are parent nodes. Every node declared below
        /// is searched for inside one of them (or inside a weapon container found under
        /// _weaponWheel), so these have to be assigned before any child lookup runs.
        /// </summary>
        protected ControlNode _prizeWheel;
        protected ControlNode _weaponWheel;
        protected ControlNode _winSectorAnim;
        protected ControlNode _wheelSound;
        /// <summary>
        /// One prize node per prize-wheel segment. The fields are declared interleaved (1, 6, 2, 7,
        /// …), but OnInitialize lists them strictly from 1 to 10, and that list position is what
        /// ties a node to its segment.
        /// </summary>
        protected ControlNode _prize_1;
        protected ControlNode _prize_6;
        protected ControlNode _prize_2;
        protected ControlNode _prize_7;
        protected ControlNode _prize_3;
        protected ControlNode _prize_8;
        protected ControlNode _prize_4;
        protected ControlNode _prize_9;
        protected ControlNode _prize_5;
        protected ControlNode _prize_10;
        /// <summary>
        /// Weapon segment containers. Within this class they serve as parents for the shotType and
        /// multiplierTxt lookups, whose ids are the same in every segment, so each lookup must be
        /// scoped to the right container.
        /// </summary>
        protected ControlNode _weapon_1;
        protected ControlNode _weapon_6;
        protected ControlNode _weapon_2;
        protected ControlNode _weapon_7;
        protected ControlNode _weapon_3;
        protected ControlNode _weapon_8;
        protected ControlNode _weapon_4;
        protected ControlNode _weapon_9;
        protected ControlNode _weapon_5;
        protected ControlNode _weapon_10;
        /// <summary>
        /// Looked up inside _winSectorAnim, not on the scene root, and typed as a ContainerNode
        /// rather than a ControlNode.
        /// </summary>
        protected ContainerNode _chargeFx;
        /// <summary>
        /// Wedges come in pairs. Both wheels contain children named wedge_1 to wedge_10, so the
        /// prize and weapon fields for the same number are told apart only by which wheel the
        /// lookup was scoped to.
        /// </summary>
        protected ControlNode _prizeWheelwedge_1;
        protected ControlNode _weaponWheelwedge_1;
        protected ControlNode _prizeWheelwedge_6;
        protected ControlNode _weaponWheelwedge_6;
        protected ControlNode _prizeWheelwedge_2;
        protected ControlNode _weaponWheelwedge_2;
        protected ControlNode _prizeWheelwedge_7;
        protected ControlNode _weaponWheelwedge_7;
        protected ControlNode _prizeWheelwedge_3;
        protected ControlNode _weaponWheelwedge_3;
        protected ControlNode _prizeWheelwedge_8;
        protected ControlNode _weaponWheelwedge_8;
        protected ControlNode _prizeWheelwedge_4;
        protected ControlNode _weaponWheelwedge_4;
        protected ControlNode _prizeWheelwedge_9;
        protected ControlNode _weaponWheelwedge_9;
        protected ControlNode _prizeWheelwedge_5;
        protected ControlNode _weaponWheelwedge_5;
        protected ControlNode _prizeWheelwedge_10;
        protected ControlNode _weaponWheelwedge_10;
        /// <summary>
        /// Shot type nodes, one per weapon segment. Their state machines receive the earth, air,
        /// fire and water events sent by the Weapon*shotType_* methods.
        /// </summary>
        protected ControlNode _weapon_1shotType;
        protected ControlNode _weapon_6shotType;
        protected ControlNode _weapon_2shotType;
        protected ControlNode _weapon_7shotType;
        protected ControlNode _weapon_3shotType;
        protected ControlNode _weapon_8shotType;
        protected ControlNode _weapon_4shotType;
        protected ControlNode _weapon_9shotType;
        protected ControlNode _weapon_5shotType;
        protected ControlNode _weapon_10shotType;
        /// <summary>
        /// Text nodes on each weapon segment. OnInitialize hands each one to the matching segment
        /// model as ShotCounTextNode.
        /// </summary>
        protected MultilineBitmapTextNode _weapon_1multiplierTxt;
        protected MultilineBitmapTextNode _weapon_6multiplierTxt;
        protected MultilineBitmapTextNode _weapon_2multiplierTxt;
        protected MultilineBitmapTextNode _weapon_7multiplierTxt;
        protected MultilineBitmapTextNode _weapon_3multiplierTxt;
        protected MultilineBitmapTextNode _weapon_8multiplierTxt;
        protected MultilineBitmapTextNode _weapon_4multiplierTxt;
        protected MultilineBitmapTextNode _weapon_9multiplierTxt;
        protected MultilineBitmapTextNode _weapon_5multiplierTxt;
        protected MultilineBitmapTextNode _weapon_10multiplierTxt;

        /// <summary>
        /// Returns this instance, so anything the base class does through WheelNode acts on this
        /// whole object rather than on either wheel child.
        /// </summary>
        public override AbstractNode WheelNode => this;

        /// <summary>
        /// Event names for the scene's state machines. The methods below send the same strings as
        /// literals rather than through these constants, so editing a constant here does not change
        /// what those methods send.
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

        /// <summary>
        /// This constructor adds no work of its own. Node lookups happen in InitializeComponents.
        /// </summary>
        public Wheel10(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Reads the node fields, so InitializeComponents must have assigned them first. Both wheel
        /// models are built before the base call, so any base initialization that reads PrizeWheel
        /// or WeaponWheel finds them set.
        /// </summary>
        protected override void OnInitialize()
        {
            // The three prize lists are parallel: index i in Wedges, PrizeNodes and PrizeStates
            // all belong to segment i+1. For example, index 0 holds _prizeWheelwedge_1, _prize_1
            // and Prize1_On. Reordering one list without the others would pair a wedge with the
            // wrong prize. The `Wedges = { … }` form calls Add on collections that the new
            // PrizeWheel already holds, so it relies on PrizeWheel creating them; a null
            // collection would throw here.
            PrizeWheel = new PrizeWheel
            {
                Wedges = { _prizeWheelwedge_1, _prizeWheelwedge_2, _prizeWheelwedge_3, _prizeWheelwedge_4, _prizeWheelwedge_5, _prizeWheelwedge_6, _prizeWheelwedge_7, _prizeWheelwedge_8, _prizeWheelwedge_9, _prizeWheelwedge_10 },
                PrizeNodes = { _prize_1, _prize_2, _prize_3, _prize_4, _prize_5, _prize_6, _prize_7, _prize_8, _prize_9, _prize_10 },
                PrizeStates = { Prize1_On, Prize2_On, Prize3_On, Prize4_On, Prize5_On, Prize6_On, Prize7_On, Prize8_On, Prize9_On, Prize10_On },
                Node = _prizeWheel,
            };

            // SegmentNodes, unlike the prize lists, is assigned a new List, so it does not depend
            // on WeaponWheel creating one. Its ten entries run from segment 1 to segment 10,
            // matching the prize wheel's order, and each entry pairs that segment's wedge with its
            // text node.
            WeaponWheel = new WeaponWheel
            {
                Node = _weaponWheel,
                SegmentNodes = new List<WeaponWheelSegmentNode>
                {
                    new WeaponWheelSegmentNode {
                        // Maps each character to the delegate that sets this segment's shot type.
                        // Character1, Character2 and Character3 get earth, air and fire, while
                        // Character4 and Character5 both get water. For example, invoking the
                        // Character5 entry of this first segment sends "water" to
                        // _weapon_1shotType. The shared value is allowed because only the keys of
                        // a Dictionary must be unique.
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
                    new WeaponWheelSegmentNode {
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
                    new WeaponWheelSegmentNode {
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
                    new WeaponWheelSegmentNode {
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
                    new WeaponWheelSegmentNode {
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
                    new WeaponWheelSegmentNode {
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
                    },
                    new WeaponWheelSegmentNode {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon7shotType_Earth },
                            { MonsterNameType.Character2, Weapon7shotType_Air },
                            { MonsterNameType.Character3, Weapon7shotType_Fire },
                            { MonsterNameType.Character4, Weapon7shotType_Water },
                            { MonsterNameType.Character5, Weapon7shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_7,
                        ShotCounTextNode = _weapon_7multiplierTxt,
                    },
                    new WeaponWheelSegmentNode {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon8shotType_Earth },
                            { MonsterNameType.Character2, Weapon8shotType_Air },
                            { MonsterNameType.Character3, Weapon8shotType_Fire },
                            { MonsterNameType.Character4, Weapon8shotType_Water },
                            { MonsterNameType.Character5, Weapon8shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_8,
                        ShotCounTextNode = _weapon_8multiplierTxt,
                    },
                    new WeaponWheelSegmentNode {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon9shotType_Earth },
                            { MonsterNameType.Character2, Weapon9shotType_Air },
                            { MonsterNameType.Character3, Weapon9shotType_Fire },
                            { MonsterNameType.Character4, Weapon9shotType_Water },
                            { MonsterNameType.Character5, Weapon9shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_9,
                        ShotCounTextNode = _weapon_9multiplierTxt,
                    },
                    new WeaponWheelSegmentNode {
                        ShotTypeStates = new Dictionary<MonsterNameType, Action>
                        {
                            { MonsterNameType.Character1, Weapon10shotType_Earth },
                            { MonsterNameType.Character2, Weapon10shotType_Air },
                            { MonsterNameType.Character3, Weapon10shotType_Fire },
                            { MonsterNameType.Character4, Weapon10shotType_Water },
                            { MonsterNameType.Character5, Weapon10shotType_Water },
                        },
                        WedgeNode = _weaponWheelwedge_10,
                        ShotCounTextNode = _weapon_10multiplierTxt,
                    },
                },
            };

            base.OnInitialize();
        }

        /// <summary>
        /// Posts the event through the async call and returns its task, so the caller can await
        /// whatever completion that call reports. WinSectorAnim_Show sends the same "show" event
        /// but returns nothing.
        /// </summary>
        protected override Task ShowSpotedAnimation()
        {
            return _winSectorAnim.PostStateMachineEventAsync("show");
        }

        /// <summary>
        /// Each prize method sends one event to one prize node, with no check of that node's
        /// current state. The methods appear interleaved (1, 6, 2, 7, …) like the fields. Only the
        /// On methods are placed in PrizeWheel.PrizeStates, as delegates invoked later rather than
        /// here.
        /// </summary>
        public void Prize1_Off()
        {
            _prize_1.StateMachine.SendEvent("off");
        }

        public void Prize1_On()
        {
            _prize_1.StateMachine.SendEvent("on");
        }

        public void Prize6_Off()
        {
            _prize_6.StateMachine.SendEvent("off");
        }

        public void Prize6_On()
        {
            _prize_6.StateMachine.SendEvent("on");
        }

        public void Prize2_Off()
        {
            _prize_2.StateMachine.SendEvent("off");
        }

        public void Prize2_On()
        {
            _prize_2.StateMachine.SendEvent("on");
        }

        public void Prize7_Off()
        {
            _prize_7.StateMachine.SendEvent("off");
        }

        public void Prize7_On()
        {
            _prize_7.StateMachine.SendEvent("on");
        }

        public void Prize3_Off()
        {
            _prize_3.StateMachine.SendEvent("off");
        }

        public void Prize3_On()
        {
            _prize_3.StateMachine.SendEvent("on");
        }

        public void Prize8_Off()
        {
            _prize_8.StateMachine.SendEvent("off");
        }

        public void Prize8_On()
        {
            _prize_8.StateMachine.SendEvent("on");
        }

        public void Prize4_Off()
        {
            _prize_4.StateMachine.SendEvent("off");
        }

        public void Prize4_On()
        {
            _prize_4.StateMachine.SendEvent("on");
        }

        public void Prize9_Off()
        {
            _prize_9.StateMachine.SendEvent("off");
        }

        public void Prize9_On()
        {
            _prize_9.StateMachine.SendEvent("on");
        }

        public void Prize5_Off()
        {
            _prize_5.StateMachine.SendEvent("off");
        }

        public void Prize5_On()
        {
            _prize_5.StateMachine.SendEvent("on");
        }

        /// <summary>
        /// Prize10_On is the last entry, index 9, of PrizeStates, so it must stay aligned with
        /// _prizeWheelwedge_10 and _prize_10 in the other two lists.
        /// </summary>
        public void Prize10_Off()
        {
            _prize_10.StateMachine.SendEvent("off");
        }

        public void Prize10_On()
        {
            _prize_10.StateMachine.SendEvent("on");
        }

        /// <summary>
        /// Shot type setters. Each sends one element event to one segment's shotType node, and
        /// there are four per segment, one each for earth, air, fire and water. The five
        /// ShotTypeStates entries per segment reuse the Water method for two characters.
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

        public void Weapon1shotType_Water()
        {
            _weapon_1shotType.StateMachine.SendEvent("water");
        }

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

        public void Weapon6shotType_Water()
        {
            _weapon_6shotType.StateMachine.SendEvent("water");
        }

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

        public void Weapon7shotType_Earth()
        {
            _weapon_7shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon7shotType_Air()
        {
            _weapon_7shotType.StateMachine.SendEvent("air");
        }

        public void Weapon7shotType_Fire()
        {
            _weapon_7shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon7shotType_Water()
        {
            _weapon_7shotType.StateMachine.SendEvent("water");
        }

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

        public void Weapon8shotType_Earth()
        {
            _weapon_8shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon8shotType_Air()
        {
            _weapon_8shotType.StateMachine.SendEvent("air");
        }

        public void Weapon8shotType_Fire()
        {
            _weapon_8shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon8shotType_Water()
        {
            _weapon_8shotType.StateMachine.SendEvent("water");
        }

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

        public void Weapon9shotType_Earth()
        {
            _weapon_9shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon9shotType_Air()
        {
            _weapon_9shotType.StateMachine.SendEvent("air");
        }

        public void Weapon9shotType_Fire()
        {
            _weapon_9shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon9shotType_Water()
        {
            _weapon_9shotType.StateMachine.SendEvent("water");
        }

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

        /// <summary>
        /// The Weapon10 methods feed the last SegmentNodes entry, whose wedge is
        /// _weaponWheelwedge_10.
        /// </summary>
        public void Weapon10shotType_Earth()
        {
            _weapon_10shotType.StateMachine.SendEvent("earth");
        }

        public void Weapon10shotType_Air()
        {
            _weapon_10shotType.StateMachine.SendEvent("air");
        }

        public void Weapon10shotType_Fire()
        {
            _weapon_10shotType.StateMachine.SendEvent("fire");
        }

        public void Weapon10shotType_Water()
        {
            _weapon_10shotType.StateMachine.SendEvent("water");
        }

        /// <summary>
        /// Synchronous counterparts of ShowSpotedAnimation: these send an event to the win sector
        /// node and return at once, with no task to wait on.
        /// </summary>
        public void WinSectorAnim_Default()
        {
            _winSectorAnim.StateMachine.SendEvent("default");
        }

        public void WinSectorAnim_Show()
        {
            _winSectorAnim.StateMachine.SendEvent("show");
        }

        /// <summary>
        /// Looks up each node by id, and the order matters. The four top-level nodes are found on
        /// _sceneObject first, because every later lookup searches inside one of them. The shotType
        /// and multiplierTxt lookups come after the weapon containers they search. Ids such as
        /// wedge_1, shotType and multiplierTxt repeat across parents, so the scope of each lookup
        /// is what makes it pick the right node.
        /// </summary>
        protected override void InitializeComponents()
        {
            // Only these four lookups search from the scene object itself.
            _prizeWheel = _sceneObject.FindById<ControlNode>("prizeWheel");
            _weaponWheel = _sceneObject.FindById<ControlNode>("weaponWheel");
            _winSectorAnim = _sceneObject.FindById<ControlNode>("winSectorAnim");
            _wheelSound = _sceneObject.FindById<ControlNode>("wheelSound");
            // Prize ids are searched only inside _prizeWheel, so these must follow the _prizeWheel
            // assignment.
            _prize_1 = _prizeWheel.FindById<ControlNode>("prize_1");
            _prize_6 = _prizeWheel.FindById<ControlNode>("prize_6");
            _prize_2 = _prizeWheel.FindById<ControlNode>("prize_2");
            _prize_7 = _prizeWheel.FindById<ControlNode>("prize_7");
            _prize_3 = _prizeWheel.FindById<ControlNode>("prize_3");
            _prize_8 = _prizeWheel.FindById<ControlNode>("prize_8");
            _prize_4 = _prizeWheel.FindById<ControlNode>("prize_4");
            _prize_9 = _prizeWheel.FindById<ControlNode>("prize_9");
            _prize_5 = _prizeWheel.FindById<ControlNode>("prize_5");
            _prize_10 = _prizeWheel.FindById<ControlNode>("prize_10");
            // Weapon containers are searched inside _weaponWheel. They must be assigned before the
            // shotType and multiplierTxt lookups below use them as parents.
            _weapon_1 = _weaponWheel.FindById<ControlNode>("weapon_1");
            _weapon_6 = _weaponWheel.FindById<ControlNode>("weapon_6");
            _weapon_2 = _weaponWheel.FindById<ControlNode>("weapon_2");
            _weapon_7 = _weaponWheel.FindById<ControlNode>("weapon_7");
            _weapon_3 = _weaponWheel.FindById<ControlNode>("weapon_3");
            _weapon_8 = _weaponWheel.FindById<ControlNode>("weapon_8");
            _weapon_4 = _weaponWheel.FindById<ControlNode>("weapon_4");
            _weapon_9 = _weaponWheel.FindById<ControlNode>("weapon_9");
            _weapon_5 = _weaponWheel.FindById<ControlNode>("weapon_5");
            _weapon_10 = _weaponWheel.FindById<ControlNode>("weapon_10");
            // Depends on _winSectorAnim, which was found on the scene object a few lines above.
            _chargeFx = _winSectorAnim.FindById<ContainerNode>("chargeFx");
            // The same wedge id is searched in both wheels, one line after the other. Swapping the
            // parent on one of these lines would give both fields a node from the same wheel.
            _prizeWheelwedge_1 = _prizeWheel.FindById<ControlNode>("wedge_1");
            _weaponWheelwedge_1 = _weaponWheel.FindById<ControlNode>("wedge_1");
            _prizeWheelwedge_6 = _prizeWheel.FindById<ControlNode>("wedge_6");
            _weaponWheelwedge_6 = _weaponWheel.FindById<ControlNode>("wedge_6");
            _prizeWheelwedge_2 = _prizeWheel.FindById<ControlNode>("wedge_2");
            _weaponWheelwedge_2 = _weaponWheel.FindById<ControlNode>("wedge_2");
            _prizeWheelwedge_7 = _prizeWheel.FindById<ControlNode>("wedge_7");
            _weaponWheelwedge_7 = _weaponWheel.FindById<ControlNode>("wedge_7");
            _prizeWheelwedge_3 = _prizeWheel.FindById<ControlNode>("wedge_3");
            _weaponWheelwedge_3 = _weaponWheel.FindById<ControlNode>("wedge_3");
            _prizeWheelwedge_8 = _prizeWheel.FindById<ControlNode>("wedge_8");
            _weaponWheelwedge_8 = _weaponWheel.FindById<ControlNode>("wedge_8");
            _prizeWheelwedge_4 = _prizeWheel.FindById<ControlNode>("wedge_4");
            _weaponWheelwedge_4 = _weaponWheel.FindById<ControlNode>("wedge_4");
            _prizeWheelwedge_9 = _prizeWheel.FindById<ControlNode>("wedge_9");
            _weaponWheelwedge_9 = _weaponWheel.FindById<ControlNode>("wedge_9");
            _prizeWheelwedge_5 = _prizeWheel.FindById<ControlNode>("wedge_5");
            _weaponWheelwedge_5 = _weaponWheel.FindById<ControlNode>("wedge_5");
            _prizeWheelwedge_10 = _prizeWheel.FindById<ControlNode>("wedge_10");
            _weaponWheelwedge_10 = _weaponWheel.FindById<ControlNode>("wedge_10");
            // shotType is the same id in every weapon segment; the parent container decides which
            // node each field receives.
            _weapon_1shotType = _weapon_1.FindById<ControlNode>("shotType");
            _weapon_6shotType = _weapon_6.FindById<ControlNode>("shotType");
            _weapon_2shotType = _weapon_2.FindById<ControlNode>("shotType");
            _weapon_7shotType = _weapon_7.FindById<ControlNode>("shotType");
            _weapon_3shotType = _weapon_3.FindById<ControlNode>("shotType");
            _weapon_8shotType = _weapon_8.FindById<ControlNode>("shotType");
            _weapon_4shotType = _weapon_4.FindById<ControlNode>("shotType");
            _weapon_9shotType = _weapon_9.FindById<ControlNode>("shotType");
            _weapon_5shotType = _weapon_5.FindById<ControlNode>("shotType");
            _weapon_10shotType = _weapon_10.FindById<ControlNode>("shotType");
            // As with shotType, the parent container picks the node. Each result becomes
            // ShotCounTextNode of the segment with the same number in OnInitialize.
            _weapon_1multiplierTxt = _weapon_1.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_6multiplierTxt = _weapon_6.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_2multiplierTxt = _weapon_2.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_7multiplierTxt = _weapon_7.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_3multiplierTxt = _weapon_3.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_8multiplierTxt = _weapon_8.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_4multiplierTxt = _weapon_4.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_9multiplierTxt = _weapon_9.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_5multiplierTxt = _weapon_5.FindById<MultilineBitmapTextNode>("multiplierTxt");
            _weapon_10multiplierTxt = _weapon_10.FindById<MultilineBitmapTextNode>("multiplierTxt");
            // The base lookups run only after all of this class's nodes are assigned.
            base.InitializeComponents();
        }
    }
}
