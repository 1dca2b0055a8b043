/*
 * Seven chest controls follow one pattern: each class is bound by its SceneResource attribute to
 * its own chest scene object in the UiHd aspect. Each looks up a single animated node by id while
 * its components initialize, then drives that node's state machine by sending event strings.
 * AnimateChest, the IStarConverterAnimateChest entry point, sends "anim", while the matching
 * *_Default method sends "default". The classes differ only in resource path, node id and member
 * names. Every handler dereferences the node field, so it must be called only after
 * InitializeComponents has assigned it.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter.Chest;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.StarConverter.Chests {
    #region Class StarConverterEmeraldChest
	/// <summary>
	/// Binds this control to the emerald chest scene object; the id "emeraldAnim" used in
	/// InitializeComponents is searched for inside it.
	/// </summary>
	[SceneResource("LantavexShow/StarConverter/emeraldChest.object", SceneAspect.UiHd)]
	public class StarConverterEmeraldChest: UiControl, IStarConverterAnimateChest {
		public StarConverterEmeraldChest(AbstractNode rootNode) : base(rootNode) { }
		
		#region StateNames Consts
		public static class States {
			public const string Default = "default";
			public const string Anim = "anim";
		}
		#endregion StateNames Consts

		/// <summary>
		/// Assigned only in InitializeComponents and null before then; both animation handlers go
		/// through it.
		/// </summary>
		protected ControlNode _emeraldAnim;

		
		
		#region Animations Handlers
        /// <summary>
        /// Interface entry point that starts the same animation as EmeraldAnim_Anim, so a caller
        /// holding only an IStarConverterAnimateChest reference can animate any of the seven chests
        /// alike.
        /// </summary>
        public void AnimateChest() {
            EmeraldAnim_Anim();
        }

		/// <summary>
		/// Sends "default" to the node's state machine; what that transition shows is defined in
		/// the scene object's state machine.
		/// </summary>
		public void EmeraldAnim_Default() {
			_emeraldAnim.StateMachine.SendEvent("default");
		}
		
		public void EmeraldAnim_Anim() {
			_emeraldAnim.StateMachine.SendEvent("anim");
		}
		#endregion Animation Statemachine Handlers

		#region Initialization
		/// <summary>
		/// The node is resolved before the base initialization is called, so the field is already
		/// set once the base step runs.
		/// </summary>
		protected override void InitializeComponents() {
			_emeraldAnim = _sceneObject.FindById<ControlNode>("emeraldAnim");

			base.InitializeComponents();
		}
		#endregion Initialization
	}
    #endregion Class StarConverterEmeraldChest

    #region Class StarConverterGoldChest
	/// <summary>
	/// Same pattern as the emerald chest, bound to goldChest.object with the node id "goldAnim".
	/// </summary>
	[SceneResource("LantavexShow/StarConverter/goldChest.object", SceneAspect.UiHd)]
	public class StarConverterGoldChest: UiControl, IStarConverterAnimateChest {
		public StarConverterGoldChest(AbstractNode rootNode) : base(rootNode) { }
		
		#region StateNames Consts
		public static class States {
			public const string Default = "default";
			public const string Anim = "anim";
		}
		#endregion StateNames Consts

		protected ControlNode _goldAnim;

		
		
		#region Animations Handlers
        /// <summary>
        /// Starts the gold animation through GoldAnim_Anim, the only path from the interface call
        /// to the node.
        /// </summary>
        public void AnimateChest() {
            GoldAnim_Anim();
        }

		public void GoldAnim_Default() {
			_goldAnim.StateMachine.SendEvent("default");
		}
		
		public void GoldAnim_Anim() {
			_goldAnim.StateMachine.SendEvent("anim");
		}
		#endregion Animation Statemachine Handlers

		#region Initialization
		/// <summary>
		/// Looks up "goldAnim" under the scene object; the handlers above need this field set
		/// first.
		/// </summary>
		protected override void InitializeComponents() {
			_goldAnim = _sceneObject.FindById<ControlNode>("goldAnim");

			base.InitializeComponents();
		}
		#endregion Initialization
	}
    #endregion Class StarConverterGoldChest

    #region Class StarConverterGrandChest
	/// <summary>
	/// Same pattern, bound to grandChest.object with the node id "grandAnim".
	/// </summary>
	[SceneResource("LantavexShow/StarConverter/grandChest.object", SceneAspect.UiHd)]
	public class StarConverterGrandChest: UiControl, IStarConverterAnimateChest {
		public StarConverterGrandChest(AbstractNode rootNode) : base(rootNode) { }
		
		#region StateNames Consts
		public static class States {
			public const string Default = "default";
			public const string Anim = "anim";
		}
		#endregion StateNames Consts

		protected ControlNode _grandAnim;

		
		
		#region Animations Handlers
        /// <summary>
        /// Interface entry point; sends "anim" through GrandAnim_Anim.
        /// </summary>
        public void AnimateChest() {
            GrandAnim_Anim();
        }

        public void GrandAnim_Default() {
			_grandAnim.StateMachine.SendEvent("default");
		}
		
		public void GrandAnim_Anim() {
			_grandAnim.StateMachine.SendEvent("anim");
		}
		#endregion Animation Statemachine Handlers

		#region Initialization
		protected override void InitializeComponents() {
			_grandAnim = _sceneObject.FindById<ControlNode>("grandAnim");

			base.InitializeComponents();
		}
		#endregion Initialization
	}
    #endregion Class StarConverterGrandChest

    #region Class StarConverterMagicalChest
	/// <summary>
	/// Same pattern, bound to magicalChest.object with the node id "magicalAnim".
	/// </summary>
	[SceneResource("LantavexShow/StarConverter/magicalChest.object", SceneAspect.UiHd)]
	public class StarConverterMagicalChest: UiControl, IStarConverterAnimateChest {
		public StarConverterMagicalChest(AbstractNode rootNode) : base(rootNode) { }
		
		#region StateNames Consts
		public static class States {
			public const string Default = "default";
			public const string Anim = "anim";
		}
		#endregion StateNames Consts

		protected ControlNode _magicalAnim;

		
		
		#region Animations Handlers
        /// <summary>
        /// Interface entry point; sends "anim" through MagicalAnim_Anim.
        /// </summary>
        public void AnimateChest() {
            MagicalAnim_Anim();
        }

		public void MagicalAnim_Default() {
			_magicalAnim.StateMachine.SendEvent("default");
		}
		
		public void MagicalAnim_Anim() {
			_magicalAnim.StateMachine.SendEvent("anim");
		}
		#endregion Animation Statemachine Handlers

		#region Initialization
		protected override void InitializeComponents() {
			_magicalAnim = _sceneObject.FindById<ControlNode>("magicalAnim");

			base.InitializeComponents();
		}
		#endregion Initialization
	}
    #endregion Class StarConverterMagicalChest

    #region Class StarConverterNickelChest
	/// <summary>
	/// Same pattern, bound to nickelChest.object with the node id "nickelAnim".
	/// </summary>
	[SceneResource("LantavexShow/StarConverter/nickelChest.object", SceneAspect.UiHd)]
    public class StarConverterNickelChest : UiControl, IStarConverterAnimateChest {
		public StarConverterNickelChest(AbstractNode rootNode) : base(rootNode) { }
		
		#region StateNames Consts
		public static class States {
			public const string Default = "default";
			public const string Anim = "anim";
		}
		#endregion StateNames Consts

		protected ControlNode _nickelAnim;

		
		
		#region Animations Handlers
        /// <summary>
        /// Interface entry point; sends "anim" through NickelAnim_Anim.
        /// </summary>
        public void AnimateChest() {
            NickelAnim_Anim();
        }

		public void NickelAnim_Default() {
			_nickelAnim.StateMachine.SendEvent("default");
		}
		
		public void NickelAnim_Anim() {
			_nickelAnim.StateMachine.SendEvent("anim");
		}
		#endregion Animation Statemachine Handlers

		#region Initialization
		protected override void InitializeComponents() {
			_nickelAnim = _sceneObject.FindById<ControlNode>("nickelAnim");

			base.InitializeComponents();
		}
		#endregion Initialization
	}
    #endregion Class StarConverterNickelChest

    #region Class StarConverterPhoenixChest
	/// <summary>
	/// Same pattern, bound to phoenixChest.object with the node id "phoenixAnim".
	/// </summary>
	[SceneResource("LantavexShow/StarConverter/phoenixChest.object", SceneAspect.UiHd)]
	public class StarConverterPhoenixChest : UiControl, IStarConverterAnimateChest {
		public StarConverterPhoenixChest(AbstractNode rootNode) : base(rootNode) { }
		
		#region StateNames Consts
		public static class States {
			public const string Default = "default";
			public const string Anim = "anim";
		}
		#endregion StateNames Consts

		protected ControlNode _phoenixAnim;

		
		
		#region Animations Handlers
        /// <summary>
        /// Interface entry point; sends "anim" through PhoenixAnim_Anim.
        /// </summary>
        public void AnimateChest() {
            PhoenixAnim_Anim();
        }

		public void PhoenixAnim_Default() {
			_phoenixAnim.StateMachine.SendEvent("default");
		}
		
		public void PhoenixAnim_Anim() {
			_phoenixAnim.StateMachine.SendEvent("anim");
		}
		#endregion Animation Statemachine Handlers

		#region Initialization
		protected override void InitializeComponents() {
			_phoenixAnim = _sceneObject.FindById<ControlNode>("phoenixAnim");

			base.InitializeComponents();
		}
		#endregion Initialization
	}
    #endregion Class StarConverterPhoenixChest
    
    #region Class StarConverterRubyChest
	/// <summary>
	/// Same pattern, bound to rubyChest.object with the node id "rubyAnim".
	/// </summary>
	[SceneResource("LantavexShow/StarConverter/rubyChest.object", SceneAspect.UiHd)]
	public class StarConverterRubyChest: UiControl, IStarConverterAnimateChest {
		public StarConverterRubyChest(AbstractNode rootNode) : base(rootNode) { }
		
		#region StateNames Consts
		public static class States {
			public const string Default = "default";
			public const string Anim = "anim";
		}
		#endregion StateNames Consts

		protected ControlNode _rubyAnim;

		
		
		#region Animations Handlers
        /// <summary>
        /// Interface entry point; sends "anim" through RubyAnim_Anim.
        /// </summary>
        public void AnimateChest() {
            RubyAnim_Anim();
        }

		public void RubyAnim_Default() {
			_rubyAnim.StateMachine.SendEvent("default");
		}
		
		public void RubyAnim_Anim() {
			_rubyAnim.StateMachine.SendEvent("anim");
		}
		#endregion Animation Statemachine Handlers

		#region Initialization
		protected override void InitializeComponents() {
			// The field stays null if this lookup has not run, and both handlers above would then
			// dereference null.
			_rubyAnim = _sceneObject.FindById<ControlNode>("rubyAnim");

			base.InitializeComponents();
		}
		#endregion Initialization
	}
    #endregion Class StarConverterRubyChest
}
