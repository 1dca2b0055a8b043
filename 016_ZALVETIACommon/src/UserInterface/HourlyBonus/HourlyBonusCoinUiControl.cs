/*
 * Binds a scene object loaded for the wide aspect to a control that plays a coin animation by
 * posting named events to one node's state machine. InitializeComponents finds the Coins node, the
 * CoinsAnimation node inside it, and the coin1 color-correction nodes under that. Every public
 * method then sends one fixed event to CoinsAnimation: coins0 through coins18, or skip.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Collections.Generic;

namespace ZALVETIA.Common.UserInterface.HourlyBonus
{
	/// <summary>
	/// The attribute ties this control to its scene file under the WIDE aspect.
	/// </summary>
	[SceneResource(@"UserCenter/FlyingCoin/sceneCoins@.object", SceneAspect.WIDE)]
	public class HourlyBonusCoinUiControl : UiControl
	{
		/// <summary>
		/// Container found directly in the scene object, used here only as the search root for the
		/// animation node.
		/// </summary>
		protected ControlNode _coins;

		/// <summary>
		/// Receives every event this class sends; it stays null until InitializeComponents runs, so
		/// an earlier event call throws NullReferenceException.
		/// </summary>
		protected ControlNode _coinsAnimation;

		protected IReadOnlyCollection<ColorCorrectionNode> _coinsAnimationcoin1;

		public ControlNode CoinsAnimation { get { return _coinsAnimation; } }

		public HourlyBonusCoinUiControl(AbstractNode root) : base(root){ }

		/// <summary>
		/// Each event method sends its name without checking the current state, and its literal
		/// must stay equal to the matching States constant because the two are written separately.
		/// </summary>
		public void CoinsAnimation_Coins18()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins18");
		}

		public void CoinsAnimation_Coins17()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins17");
		}

		public void CoinsAnimation_Coins16()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins16");
		}

		public void CoinsAnimation_Coins15()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins15");
		}

		public void CoinsAnimation_Coins0()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins0");
		}

		public void CoinsAnimation_Coins1()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins1");
		}

		public void CoinsAnimation_Coins2()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins2");
		}

		public void CoinsAnimation_Coins3()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins3");
		}

		public void CoinsAnimation_Coins4()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins4");
		}

		public void CoinsAnimation_Coins5()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins5");
		}

		public void CoinsAnimation_Coins6()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins6");
		}

		public void CoinsAnimation_Coins7()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins7");
		}

		public void CoinsAnimation_Coins8()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins8");
		}

		public void CoinsAnimation_Coins9()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins9");
		}

		public void CoinsAnimation_Coins10()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins10");
		}

		public void CoinsAnimation_Coins11()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins11");
		}

		public void CoinsAnimation_Coins12()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins12");
		}

		public void CoinsAnimation_Coins13()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins13");
		}

		public void CoinsAnimation_Coins14()
		{
			(_coinsAnimation.StateMachine).SendEvent("coins14");
		}

		public void CoinsAnimation_Skip()
		{
			(_coinsAnimation.StateMachine).SendEvent("skip");
		}

		protected override void InitializeComponents()
		{
			// Lookups go parent first: CoinsAnimation is searched inside Coins, and coin1 inside
			// CoinsAnimation, so reordering these lines would search from a null node.
			_coins = _sceneObject.FindById<ControlNode>("Coins");
			_coinsAnimation = _coins.FindById<ControlNode>("CoinsAnimation");
			_coinsAnimationcoin1 = _coinsAnimation.FindAllById<ColorCorrectionNode>("coin1");
			// The base step runs only after all three fields are assigned.
			base.InitializeComponents();
		}

		/// <summary>
		/// Event names as constants, identical to the literals the methods above send.
		/// </summary>
		public static class States
		{
			public const string Coins18 = "coins18";
			public const string Coins17 = "coins17";
			public const string Coins16 = "coins16";
			public const string Coins15 = "coins15";
			public const string Coins0 = "coins0";
			public const string Coins1 = "coins1";
			public const string Coins2 = "coins2";
			public const string Coins3 = "coins3";
			public const string Coins4 = "coins4";
			public const string Coins5 = "coins5";
			public const string Coins6 = "coins6";
			public const string Coins7 = "coins7";
			public const string Coins8 = "coins8";
			public const string Coins9 = "coins9";
			public const string Coins10 = "coins10";
			public const string Coins11 = "coins11";
			public const string Coins12 = "coins12";
			public const string Coins13 = "coins13";
			public const string Coins14 = "coins14";
			public const string Skip = "skip";
		}
	}
}
