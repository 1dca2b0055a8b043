/*
 * Binds a twelve-slot, two-ring mini-game wheel to a landscape scene object and exposes its parts
 * to WheelBase. InitializeComponents first resolves each control node by id. It searches inside
 * the prize ring, the weapon ring or a single weapon node, so repeated ids such as wedge_1 or
 * shotType reach the right child. OnInitialize then packs those fields into a PrizeWheel and a
 * WeaponWheel model before calling the base class. Slot n lines up across every list: prize wedge
 * n, prize node n and PrizeN_On on one ring, and weapon wedge n, weapon n's shot-type actions and
 * weapon n's multiplier text on the other. The many one-line methods each post one named event to
 * one node's state machine, so the models can switch visuals by calling delegates instead of
 * holding event strings.
 */
using System.Collections.Generic;

using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;

using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.Model.MonsterMiniGame;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame.Wheels
{

	/// <summary>
	/// Ties the class to its scene object resource, loaded for the landscape aspect; every id
	/// looked up in InitializeComponents is searched for in that scene.
	/// </summary>
	[DynamicSceneResourceAttribute("{FourKingdoms}/MiniGame/sceneWheel12.object", SceneAspect.Landscape)]
	public class Wheel12 : WheelBase
	{

		/// <summary>
		/// Returns this instance, so the wheel itself is the node WheelBase works with, not a child
		/// such as the prize or weapon ring. This compiles only because the class is an
		/// AbstractNode through its base.
		/// </summary>
		public override AbstractNode WheelNode 
		{
			get 
			{
				return this;
			}
		}

		/// <summary>
		/// Passes the root node straight to WheelBase and does no lookups itself, so every node
		/// field below stays null until InitializeComponents assigns it.
		/// </summary>
		public Wheel12(AbstractNode rootNode): base(rootNode)
		{
		}

		/// <summary>
		/// Builds the two wheel models from the fields set in InitializeComponents; if those fields
		/// were still null, the lists below would be filled with null entries. Both models are
		/// assigned before base.OnInitialize is called.
		/// </summary>
		protected override void OnInitialize()
		{
	    	// Wedges, PrizeNodes and PrizeStates use collection initializers, which call Add on
	    	// lists already held by the new PrizeWheel rather than replacing them, so this works
	    	// only if those properties are non-null after construction. The three lists are
	    	// parallel by index: entry 0 is wedge_1, prize_1 and Prize1_On, and entry 11 is
	    	// wedge_12, prize_12 and Prize12_On. Reordering one list without the others would pair
	    	// a wedge with the wrong prize.
	    	PrizeWheel = new PrizeWheel () {
				Wedges = 
				{
					_prizeWheelwedge_1, 
					_prizeWheelwedge_2, 
					_prizeWheelwedge_3, 
					_prizeWheelwedge_4, 
					_prizeWheelwedge_5, 
					_prizeWheelwedge_6, 
					_prizeWheelwedge_7, 
					_prizeWheelwedge_8, 
					_prizeWheelwedge_9, 
					_prizeWheelwedge_10, 
					_prizeWheelwedge_11, 
					_prizeWheelwedge_12
				},
				PrizeNodes = 
				{
					_prize_1, 
					_prize_2, 
					_prize_3, 
					_prize_4, 
					_prize_5, 
					_prize_6, 
					_prize_7, 
					_prize_8, 
					_prize_9, 
					_prize_10, 
					_prize_11, 
					_prize_12
				},
				PrizeStates = 
				{
					Prize1_On, 
					Prize2_On, 
					Prize3_On, 
					Prize4_On, 
					Prize5_On, 
					Prize6_On, 
					Prize7_On, 
					Prize8_On, 
					Prize9_On, 
					Prize10_On, 
					Prize11_On, 
					Prize12_On
				},
				Node = _prizeWheel
			};
			// Unlike the prize lists, SegmentNodes is assigned a freshly built list, replacing
			// whatever WeaponWheel held before. Segment at index n-1 pairs weapon-ring wedge n
			// with the shotType actions and multiplier text of weapon node n, in the same 1 to 12
			// order as the prize ring. For example, index 2 holds _weaponWheelwedge_3, the Weapon3
			// methods and _weapon_3multiplierTxt.
			WeaponWheel = new WeaponWheel () {
				Node = _weaponWheel,
				SegmentNodes = new List<WeaponWheelSegmentNode> ()
				{
					new WeaponWheelSegmentNode ()
					{
						// Maps each monster kind to the method that switches this weapon's
						// shotType node; the method groups become System.Action delegates bound to
						// this instance. Character4 and Character5 both map to the water method,
						// because only four shot-type methods exist per weapon. A repeated key
						// would make the dictionary initializer throw ArgumentException during
						// OnInitialize.
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon1shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon1shotType_Air }, 
							{ MonsterNameType.Character3, Weapon1shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon1shotType_Water }, 
							{ MonsterNameType.Character5, Weapon1shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_1,
						ShotCounTextNode = _weapon_1multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon2shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon2shotType_Air }, 
							{ MonsterNameType.Character3, Weapon2shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon2shotType_Water }, 
							{ MonsterNameType.Character5, Weapon2shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_2,
						ShotCounTextNode = _weapon_2multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon3shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon3shotType_Air }, 
							{ MonsterNameType.Character3, Weapon3shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon3shotType_Water }, 
							{ MonsterNameType.Character5, Weapon3shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_3,
						ShotCounTextNode = _weapon_3multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon4shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon4shotType_Air }, 
							{ MonsterNameType.Character3, Weapon4shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon4shotType_Water }, 
							{ MonsterNameType.Character5, Weapon4shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_4,
						ShotCounTextNode = _weapon_4multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon5shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon5shotType_Air }, 
							{ MonsterNameType.Character3, Weapon5shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon5shotType_Water }, 
							{ MonsterNameType.Character5, Weapon5shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_5,
						ShotCounTextNode = _weapon_5multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon6shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon6shotType_Air }, 
							{ MonsterNameType.Character3, Weapon6shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon6shotType_Water }, 
							{ MonsterNameType.Character5, Weapon6shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_6,
						ShotCounTextNode = _weapon_6multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon7shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon7shotType_Air }, 
							{ MonsterNameType.Character3, Weapon7shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon7shotType_Water }, 
							{ MonsterNameType.Character5, Weapon7shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_7,
						ShotCounTextNode = _weapon_7multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon8shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon8shotType_Air }, 
							{ MonsterNameType.Character3, Weapon8shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon8shotType_Water }, 
							{ MonsterNameType.Character5, Weapon8shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_8,
						ShotCounTextNode = _weapon_8multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon9shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon9shotType_Air }, 
							{ MonsterNameType.Character3, Weapon9shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon9shotType_Water }, 
							{ MonsterNameType.Character5, Weapon9shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_9,
						ShotCounTextNode = _weapon_9multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon10shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon10shotType_Air }, 
							{ MonsterNameType.Character3, Weapon10shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon10shotType_Water }, 
							{ MonsterNameType.Character5, Weapon10shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_10,
						ShotCounTextNode = _weapon_10multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon11shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon11shotType_Air }, 
							{ MonsterNameType.Character3, Weapon11shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon11shotType_Water }, 
							{ MonsterNameType.Character5, Weapon11shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_11,
						ShotCounTextNode = _weapon_11multiplierTxt
					},
					new WeaponWheelSegmentNode ()
					{
						ShotTypeStates = new Dictionary<MonsterNameType, System.Action> ()
						{ 
							{ MonsterNameType.Character1, Weapon12shotType_Earth }, 
							{ MonsterNameType.Character2, Weapon12shotType_Air }, 
							{ MonsterNameType.Character3, Weapon12shotType_Fire }, 
							{ MonsterNameType.Character4, Weapon12shotType_Water }, 
							{ MonsterNameType.Character5, Weapon12shotType_Water }
						},
						WedgeNode = _weaponWheelwedge_12,
						ShotCounTextNode = _weapon_12multiplierTxt
					}
				}
			};
			// Runs last, so base code reached from here sees PrizeWheel and WeaponWheel already
			// assigned; moving it above the two assignments would let that code see them before
			// they are built.
			base.OnInitialize();
		}

		/// <summary>
		/// Posts the show event to the win-sector node and returns the task from
		/// PostStateMachineEventAsync, so a caller can await the animation. WinSectorAnim_Show
		/// sends the same event through SendEvent without returning a task.
		/// </summary>
		protected override System.Threading.Tasks.Task ShowSpotedAnimation()
		{
			return _winSectorAnim.PostStateMachineEventAsync("show");
		}

		/// <summary>
		/// Each Prize method sends on or off to one prize node's state machine, and the On variants
		/// are the delegates placed in PrizeStates. Declarations interleave slots 1 and 7, 2 and 8
		/// and so on; this has no effect on behaviour, since each method names its node directly.
		/// </summary>
		public void Prize1_Off() { _prize_1.StateMachine.SendEvent("off"); }
		public void Prize1_On() { _prize_1.StateMachine.SendEvent("on"); }
		public void Prize7_Off() { _prize_7.StateMachine.SendEvent("off"); }
		public void Prize7_On() { _prize_7.StateMachine.SendEvent("on"); }
		public void Prize2_Off() { _prize_2.StateMachine.SendEvent("off"); }
		public void Prize2_On() { _prize_2.StateMachine.SendEvent("on"); }
		public void Prize8_Off() { _prize_8.StateMachine.SendEvent("off"); }
		public void Prize8_On() { _prize_8.StateMachine.SendEvent("on"); }
		public void Prize3_Off() { _prize_3.StateMachine.SendEvent("off"); }
		public void Prize3_On() { _prize_3.StateMachine.SendEvent("on"); }
		public void Prize9_Off() { _prize_9.StateMachine.SendEvent("off"); }
		public void Prize9_On() { _prize_9.StateMachine.SendEvent("on"); }
		public void Prize4_Off() { _prize_4.StateMachine.SendEvent("off"); }
		public void Prize4_On() { _prize_4.StateMachine.SendEvent("on"); }
		public void Prize10_Off() { _prize_10.StateMachine.SendEvent("off"); }
		public void Prize10_On() { _prize_10.StateMachine.SendEvent("on"); }
		public void Prize5_Off() { _prize_5.StateMachine.SendEvent("off"); }
		public void Prize5_On() { _prize_5.StateMachine.SendEvent("on"); }
		public void Prize11_Off() { _prize_11.StateMachine.SendEvent("off"); }
		public void Prize11_On() { _prize_11.StateMachine.SendEvent("on"); }
		public void Prize6_Off() { _prize_6.StateMachine.SendEvent("off"); }
		public void Prize6_On() { _prize_6.StateMachine.SendEvent("on"); }
		public void Prize12_Off() { _prize_12.StateMachine.SendEvent("off"); }
		public void Prize12_On() { _prize_12.StateMachine.SendEvent("on"); }
		/// <summary>
		/// Each weapon slot has four methods, one per shot event, and each sends to that slot's
		/// shotType child found inside the weapon node. These methods are the values of the
		/// ShotTypeStates maps, and each segment's map calls only its own slot's methods. For
		/// example, the Character2 entry in the third segment runs Weapon3shotType_Air, which sends
		/// air to _weapon_3shotType.
		/// </summary>
		public void Weapon1shotType_Earth() { _weapon_1shotType.StateMachine.SendEvent("earth"); }
		public void Weapon1shotType_Air() { _weapon_1shotType.StateMachine.SendEvent("air"); }
		public void Weapon1shotType_Fire() { _weapon_1shotType.StateMachine.SendEvent("fire"); }
		public void Weapon1shotType_Water() { _weapon_1shotType.StateMachine.SendEvent("water"); }
		public void Weapon7shotType_Earth() { _weapon_7shotType.StateMachine.SendEvent("earth"); }
		public void Weapon7shotType_Air() { _weapon_7shotType.StateMachine.SendEvent("air"); }
		public void Weapon7shotType_Fire() { _weapon_7shotType.StateMachine.SendEvent("fire"); }
		public void Weapon7shotType_Water() { _weapon_7shotType.StateMachine.SendEvent("water"); }
		public void Weapon2shotType_Earth() { _weapon_2shotType.StateMachine.SendEvent("earth"); }
		public void Weapon2shotType_Air() { _weapon_2shotType.StateMachine.SendEvent("air"); }
		public void Weapon2shotType_Fire() { _weapon_2shotType.StateMachine.SendEvent("fire"); }
		public void Weapon2shotType_Water() { _weapon_2shotType.StateMachine.SendEvent("water"); }
		public void Weapon8shotType_Earth() { _weapon_8shotType.StateMachine.SendEvent("earth"); }
		public void Weapon8shotType_Air() { _weapon_8shotType.StateMachine.SendEvent("air"); }
		public void Weapon8shotType_Fire() { _weapon_8shotType.StateMachine.SendEvent("fire"); }
		public void Weapon8shotType_Water() { _weapon_8shotType.StateMachine.SendEvent("water"); }
		public void Weapon3shotType_Earth() { _weapon_3shotType.StateMachine.SendEvent("earth"); }
		public void Weapon3shotType_Air() { _weapon_3shotType.StateMachine.SendEvent("air"); }
		public void Weapon3shotType_Fire() { _weapon_3shotType.StateMachine.SendEvent("fire"); }
		public void Weapon3shotType_Water() { _weapon_3shotType.StateMachine.SendEvent("water"); }
		public void Weapon9shotType_Earth() { _weapon_9shotType.StateMachine.SendEvent("earth"); }
		public void Weapon9shotType_Air() { _weapon_9shotType.StateMachine.SendEvent("air"); }
		public void Weapon9shotType_Fire() { _weapon_9shotType.StateMachine.SendEvent("fire"); }
		public void Weapon9shotType_Water() { _weapon_9shotType.StateMachine.SendEvent("water"); }
		public void Weapon4shotType_Earth() { _weapon_4shotType.StateMachine.SendEvent("earth"); }
		public void Weapon4shotType_Air() { _weapon_4shotType.StateMachine.SendEvent("air"); }
		public void Weapon4shotType_Fire() { _weapon_4shotType.StateMachine.SendEvent("fire"); }
		public void Weapon4shotType_Water() { _weapon_4shotType.StateMachine.SendEvent("water"); }
		public void Weapon10shotType_Earth() { _weapon_10shotType.StateMachine.SendEvent("earth"); }
		public void Weapon10shotType_Air() { _weapon_10shotType.StateMachine.SendEvent("air"); }
		public void Weapon10shotType_Fire() { _weapon_10shotType.StateMachine.SendEvent("fire"); }
		public void Weapon10shotType_Water() { _weapon_10shotType.StateMachine.SendEvent("water"); }
		public void Weapon5shotType_Earth() { _weapon_5shotType.StateMachine.SendEvent("earth"); }
		public void Weapon5shotType_Air() { _weapon_5shotType.StateMachine.SendEvent("air"); }
		public void Weapon5shotType_Fire() { _weapon_5shotType.StateMachine.SendEvent("fire"); }
		public void Weapon5shotType_Water() { _weapon_5shotType.StateMachine.SendEvent("water"); }
		public void Weapon11shotType_Earth() { _weapon_11shotType.StateMachine.SendEvent("earth"); }
		public void Weapon11shotType_Air() { _weapon_11shotType.StateMachine.SendEvent("air"); }
		public void Weapon11shotType_Fire() { _weapon_11shotType.StateMachine.SendEvent("fire"); }
		public void Weapon11shotType_Water() { _weapon_11shotType.StateMachine.SendEvent("water"); }
		public void Weapon6shotType_Earth() { _weapon_6shotType.StateMachine.SendEvent("earth"); }
		public void Weapon6shotType_Air() { _weapon_6shotType.StateMachine.SendEvent("air"); }
		public void Weapon6shotType_Fire() { _weapon_6shotType.StateMachine.SendEvent("fire"); }
		public void Weapon6shotType_Water() { _weapon_6shotType.StateMachine.SendEvent("water"); }
		public void Weapon12shotType_Earth() { _weapon_12shotType.StateMachine.SendEvent("earth"); }
		public void Weapon12shotType_Air() { _weapon_12shotType.StateMachine.SendEvent("air"); }
		public void Weapon12shotType_Fire() { _weapon_12shotType.StateMachine.SendEvent("fire"); }
		public void Weapon12shotType_Water() { _weapon_12shotType.StateMachine.SendEvent("water"); }
		/// <summary>
		/// Sends default or show to the win-sector node synchronously; ShowSpotedAnimation is the
		/// awaitable way to send show.
		/// </summary>
		public void WinSectorAnim_Default() { _winSectorAnim.StateMachine.SendEvent("default"); }
		public void WinSectorAnim_Show() { _winSectorAnim.StateMachine.SendEvent("show"); }

		/// <summary>
		/// Resolves nodes from the top down. The two rings and the win-sector node come from the
		/// scene object, and each child is then searched for inside its parent. A parent must be
		/// assigned before its children are looked up, so the order of these groups matters. Base
		/// InitializeComponents runs only after every field here is set.
		/// </summary>
		protected override void InitializeComponents()
		{
			// Top-level nodes found in the whole scene object. Every prize, weapon, wedge and
			// effect lookup below starts from one of these four fields.
			this._prizeWheel = _sceneObject.FindById<ControlNode>("prizeWheel");
			this._weaponWheel = _sceneObject.FindById<ControlNode>("weaponWheel");
			this._winSectorAnim = _sceneObject.FindById<ControlNode>("winSectorAnim");
			this._wheelSound = _sceneObject.FindById<ControlNode>("wheelSound");
			// Prize slots are searched for inside the prize ring and weapon slots inside the
			// weapon ring; each weapon node later becomes the search root for its own children.
			this._prize_1 = this._prizeWheel.FindById<ControlNode>("prize_1");
			this._prize_7 = this._prizeWheel.FindById<ControlNode>("prize_7");
			this._prize_2 = this._prizeWheel.FindById<ControlNode>("prize_2");
			this._prize_8 = this._prizeWheel.FindById<ControlNode>("prize_8");
			this._prize_3 = this._prizeWheel.FindById<ControlNode>("prize_3");
			this._prize_9 = this._prizeWheel.FindById<ControlNode>("prize_9");
			this._prize_4 = this._prizeWheel.FindById<ControlNode>("prize_4");
			this._prize_10 = this._prizeWheel.FindById<ControlNode>("prize_10");
			this._prize_5 = this._prizeWheel.FindById<ControlNode>("prize_5");
			this._prize_11 = this._prizeWheel.FindById<ControlNode>("prize_11");
			this._prize_6 = this._prizeWheel.FindById<ControlNode>("prize_6");
			this._prize_12 = this._prizeWheel.FindById<ControlNode>("prize_12");
			this._weapon_1 = this._weaponWheel.FindById<ControlNode>("weapon_1");
			this._weapon_7 = this._weaponWheel.FindById<ControlNode>("weapon_7");
			this._weapon_2 = this._weaponWheel.FindById<ControlNode>("weapon_2");
			this._weapon_8 = this._weaponWheel.FindById<ControlNode>("weapon_8");
			this._weapon_3 = this._weaponWheel.FindById<ControlNode>("weapon_3");
			this._weapon_9 = this._weaponWheel.FindById<ControlNode>("weapon_9");
			this._weapon_4 = this._weaponWheel.FindById<ControlNode>("weapon_4");
			this._weapon_10 = this._weaponWheel.FindById<ControlNode>("weapon_10");
			this._weapon_5 = this._weaponWheel.FindById<ControlNode>("weapon_5");
			this._weapon_11 = this._weaponWheel.FindById<ControlNode>("weapon_11");
			this._weapon_6 = this._weaponWheel.FindById<ControlNode>("weapon_6");
			this._weapon_12 = this._weaponWheel.FindById<ControlNode>("weapon_12");
			// chargeFx is a ContainerNode searched for under the win-sector node, not the scene
			// root.
			this._chargeFx = this._winSectorAnim.FindById<ContainerNode>("chargeFx");
			// Both rings contain children with the same ids, wedge_1 to wedge_12. Searching each
			// ring separately is what keeps _prizeWheelwedge_n and _weaponWheelwedge_n on
			// different nodes. A search from the scene root for wedge_1 could not tell which ring
			// the result belongs to.
			this._prizeWheelwedge_1 = this._prizeWheel.FindById<ControlNode>("wedge_1");
			this._weaponWheelwedge_1 = this._weaponWheel.FindById<ControlNode>("wedge_1");
			this._prizeWheelwedge_7 = this._prizeWheel.FindById<ControlNode>("wedge_7");
			this._weaponWheelwedge_7 = this._weaponWheel.FindById<ControlNode>("wedge_7");
			this._prizeWheelwedge_2 = this._prizeWheel.FindById<ControlNode>("wedge_2");
			this._weaponWheelwedge_2 = this._weaponWheel.FindById<ControlNode>("wedge_2");
			this._prizeWheelwedge_8 = this._prizeWheel.FindById<ControlNode>("wedge_8");
			this._weaponWheelwedge_8 = this._weaponWheel.FindById<ControlNode>("wedge_8");
			this._prizeWheelwedge_3 = this._prizeWheel.FindById<ControlNode>("wedge_3");
			this._weaponWheelwedge_3 = this._weaponWheel.FindById<ControlNode>("wedge_3");
			this._prizeWheelwedge_9 = this._prizeWheel.FindById<ControlNode>("wedge_9");
			this._weaponWheelwedge_9 = this._weaponWheel.FindById<ControlNode>("wedge_9");
			this._prizeWheelwedge_4 = this._prizeWheel.FindById<ControlNode>("wedge_4");
			this._weaponWheelwedge_4 = this._weaponWheel.FindById<ControlNode>("wedge_4");
			this._prizeWheelwedge_10 = this._prizeWheel.FindById<ControlNode>("wedge_10");
			this._weaponWheelwedge_10 = this._weaponWheel.FindById<ControlNode>("wedge_10");
			this._prizeWheelwedge_5 = this._prizeWheel.FindById<ControlNode>("wedge_5");
			this._weaponWheelwedge_5 = this._weaponWheel.FindById<ControlNode>("wedge_5");
			this._prizeWheelwedge_11 = this._prizeWheel.FindById<ControlNode>("wedge_11");
			this._weaponWheelwedge_11 = this._weaponWheel.FindById<ControlNode>("wedge_11");
			this._prizeWheelwedge_6 = this._prizeWheel.FindById<ControlNode>("wedge_6");
			this._weaponWheelwedge_6 = this._weaponWheel.FindById<ControlNode>("wedge_6");
			this._prizeWheelwedge_12 = this._prizeWheel.FindById<ControlNode>("wedge_12");
			this._weaponWheelwedge_12 = this._weaponWheel.FindById<ControlNode>("wedge_12");
			// Every weapon node has a child named shotType, so the search has to start at the
			// specific weapon node; this is why the twelve weapon nodes are resolved earlier in
			// this method.
			this._weapon_1shotType = this._weapon_1.FindById<ControlNode>("shotType");
			this._weapon_7shotType = this._weapon_7.FindById<ControlNode>("shotType");
			this._weapon_2shotType = this._weapon_2.FindById<ControlNode>("shotType");
			this._weapon_8shotType = this._weapon_8.FindById<ControlNode>("shotType");
			this._weapon_3shotType = this._weapon_3.FindById<ControlNode>("shotType");
			this._weapon_9shotType = this._weapon_9.FindById<ControlNode>("shotType");
			this._weapon_4shotType = this._weapon_4.FindById<ControlNode>("shotType");
			this._weapon_10shotType = this._weapon_10.FindById<ControlNode>("shotType");
			this._weapon_5shotType = this._weapon_5.FindById<ControlNode>("shotType");
			this._weapon_11shotType = this._weapon_11.FindById<ControlNode>("shotType");
			this._weapon_6shotType = this._weapon_6.FindById<ControlNode>("shotType");
			this._weapon_12shotType = this._weapon_12.FindById<ControlNode>("shotType");
			// The multiplier text also uses a single id, multiplierTxt, under all twelve weapon
			// nodes, so it is resolved per weapon as a MultilineBitmapTextNode. Each one is later
			// handed to its segment as ShotCounTextNode.
			this._weapon_1multiplierTxt = this._weapon_1.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_7multiplierTxt = this._weapon_7.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_2multiplierTxt = this._weapon_2.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_8multiplierTxt = this._weapon_8.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_3multiplierTxt = this._weapon_3.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_9multiplierTxt = this._weapon_9.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_4multiplierTxt = this._weapon_4.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_10multiplierTxt = this._weapon_10.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_5multiplierTxt = this._weapon_5.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_11multiplierTxt = this._weapon_11.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_6multiplierTxt = this._weapon_6.FindById<MultilineBitmapTextNode>("multiplierTxt");
			this._weapon_12multiplierTxt = this._weapon_12.FindById<MultilineBitmapTextNode>("multiplierTxt");
			// Called after every field of this class is assigned, so any base setup that follows
			// finds these nodes in place.
			base.InitializeComponents();
		}

		/// <summary>
		/// Nodes found directly in the scene object; all other node fields are looked up beneath
		/// these.
		/// </summary>
		protected ControlNode _prizeWheel;
		protected ControlNode _weaponWheel;
		protected ControlNode _winSectorAnim;
		protected ControlNode _wheelSound;
		/// <summary>
		/// Prize slot nodes inside the prize ring; their state machines receive on and off, and
		/// they fill PrizeWheel.PrizeNodes.
		/// </summary>
		protected ControlNode _prize_1;
		protected ControlNode _prize_7;
		protected ControlNode _prize_2;
		protected ControlNode _prize_8;
		protected ControlNode _prize_3;
		protected ControlNode _prize_9;
		protected ControlNode _prize_4;
		protected ControlNode _prize_10;
		protected ControlNode _prize_5;
		protected ControlNode _prize_11;
		protected ControlNode _prize_6;
		protected ControlNode _prize_12;
		/// <summary>
		/// Weapon slot nodes inside the weapon ring. In this class they serve only as search roots
		/// for each slot's shotType and multiplierTxt children.
		/// </summary>
		protected ControlNode _weapon_1;
		protected ControlNode _weapon_7;
		protected ControlNode _weapon_2;
		protected ControlNode _weapon_8;
		protected ControlNode _weapon_3;
		protected ControlNode _weapon_9;
		protected ControlNode _weapon_4;
		protected ControlNode _weapon_10;
		protected ControlNode _weapon_5;
		protected ControlNode _weapon_11;
		protected ControlNode _weapon_6;
		protected ControlNode _weapon_12;
		protected ContainerNode _chargeFx;
		/// <summary>
		/// Wedge nodes, paired by slot number across the two rings. The prize-ring ones fill
		/// PrizeWheel.Wedges, and the weapon-ring ones become each segment's WedgeNode.
		/// </summary>
		protected ControlNode _prizeWheelwedge_1;
		protected ControlNode _weaponWheelwedge_1;
		protected ControlNode _prizeWheelwedge_7;
		protected ControlNode _weaponWheelwedge_7;
		protected ControlNode _prizeWheelwedge_2;
		protected ControlNode _weaponWheelwedge_2;
		protected ControlNode _prizeWheelwedge_8;
		protected ControlNode _weaponWheelwedge_8;
		protected ControlNode _prizeWheelwedge_3;
		protected ControlNode _weaponWheelwedge_3;
		protected ControlNode _prizeWheelwedge_9;
		protected ControlNode _weaponWheelwedge_9;
		protected ControlNode _prizeWheelwedge_4;
		protected ControlNode _weaponWheelwedge_4;
		protected ControlNode _prizeWheelwedge_10;
		protected ControlNode _weaponWheelwedge_10;
		protected ControlNode _prizeWheelwedge_5;
		protected ControlNode _weaponWheelwedge_5;
		protected ControlNode _prizeWheelwedge_11;
		protected ControlNode _weaponWheelwedge_11;
		protected ControlNode _prizeWheelwedge_6;
		protected ControlNode _weaponWheelwedge_6;
		protected ControlNode _prizeWheelwedge_12;
		protected ControlNode _weaponWheelwedge_12;
		/// <summary>
		/// Per-weapon shot-type nodes that receive earth, air, fire or water through the Weapon
		/// methods above.
		/// </summary>
		protected ControlNode _weapon_1shotType;
		protected ControlNode _weapon_7shotType;
		protected ControlNode _weapon_2shotType;
		protected ControlNode _weapon_8shotType;
		protected ControlNode _weapon_3shotType;
		protected ControlNode _weapon_9shotType;
		protected ControlNode _weapon_4shotType;
		protected ControlNode _weapon_10shotType;
		protected ControlNode _weapon_5shotType;
		protected ControlNode _weapon_11shotType;
		protected ControlNode _weapon_6shotType;
		protected ControlNode _weapon_12shotType;
		/// <summary>
		/// Per-weapon multiplier text nodes, passed to the matching weapon segment as
		/// ShotCounTextNode.
		/// </summary>
		protected MultilineBitmapTextNode _weapon_1multiplierTxt;
		protected MultilineBitmapTextNode _weapon_7multiplierTxt;
		protected MultilineBitmapTextNode _weapon_2multiplierTxt;
		protected MultilineBitmapTextNode _weapon_8multiplierTxt;
		protected MultilineBitmapTextNode _weapon_3multiplierTxt;
		protected MultilineBitmapTextNode _weapon_9multiplierTxt;
		protected MultilineBitmapTextNode _weapon_4multiplierTxt;
		protected MultilineBitmapTextNode _weapon_10multiplierTxt;
		protected MultilineBitmapTextNode _weapon_5multiplierTxt;
		protected MultilineBitmapTextNode _weapon_11multiplierTxt;
		protected MultilineBitmapTextNode _weapon_6multiplierTxt;
		protected MultilineBitmapTextNode _weapon_12multiplierTxt;

		/// <summary>
		/// Names the event strings this wheel sends to its nodes. The methods above pass literal
		/// strings rather than these constants, so changing a value here does not change what they
		/// send.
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
	}
}
