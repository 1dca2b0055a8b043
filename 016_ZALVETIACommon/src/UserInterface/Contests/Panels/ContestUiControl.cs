/*
 * Exposes the nodes of the in-game contest panel and drives their animation states.
 * InitializeComponents resolves every node by id, starting from sceneRoot and then searching
 * inside nodes already resolved, so it must run before the other members touch any node. The
 * methods named after a node and an event each send one event string to that node's state machine,
 * and the scene's state machines decide what each event does. The setters write text or numbers
 * into bitmap text nodes, and the getter properties return resolved nodes for callers to use
 * directly.
 */
#pragma warning disable 108

namespace ZALVETIA.Common.UserInterface.Contests.Panels {
using Evtero;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Xml;
using Evtero.Content;
using Evtero.Ext;
using Slots.Common.Utils;
using Slots.Common.Scene.Resources;

[SceneResourceAttribute("Panels/ContestInGame/scene@.object", SceneAspect.Default)]
public class ContestUiControl : Slots.Common.Screen.UiControl
{
	#region Fields
	protected ControlNode _sceneRoot;
	protected BitmapTextNode _playersCountText;
	protected ButtonNode _optionsBtn;
	protected RenderStatesNode _progressBar;
	protected ContainerNode _itemsPlace;
	protected BitmapTextNode _timeText;
	protected ContainerNode _counter;
	protected BitmapTextNode _prizePoolText;
	protected ControlNode _rewards;
	protected ButtonNode _fbButton;
	protected BitmapTextNode _line0;
	protected BitmapTextNode _line1;
	protected BitmapTextNode _line2;
	protected BitmapTextNode _line3;
	protected BitmapTextNode _line4;
	protected ButtonNode _playNewContestBtn;
	protected ControlNode _preloader;
	protected BitmapTextNode _counterText;
	protected ControlNode _chestStates;
	protected ControlNode _specialChestStates;
	protected ControlNode _extraPicks;
	protected ContainerNode _contestChestHolder;
	protected ControlNode _chestTooltipStates;
	protected ButtonNode _chestsBtn;
	protected ContainerNode _contestSpecialChestHolder;
	protected ControlNode _specialChestTooltipStates;
	protected ButtonNode _specialChestsBtn;
	protected ContainerNode _extraPicksHolder;
	protected ControlNode _extraPicksTooltipStates;
	protected ButtonNode _extraPicksBtn;
	protected BitmapTextNode _tooltipChestName;
	protected BitmapTextNode _chestTooltipStatesrank;
	protected BitmapTextNode _specialChestTooltipStatesrank;
	protected BitmapTextNode _extraPicksTooltipStatesrank;
	#endregion

	#region State consts
	/// <summary>
	/// These constants hold the same strings that the methods below pass as literals; the methods
	/// do not read them, so changing a constant leaves the sent events unchanged. Several strings,
	/// such as "hide", "up" and "init", go to more than one node.
	/// </summary>
	public static class States
	{
		public const string Default = "default";

		public const string ConnectToFacebook = "connectToFacebook";

		public const string ComingSoon = "comingSoon";

		public const string Ended = "ended";

		public const string NoSoundHover = "noSoundHover";

		public const string YesSoundHover = "yesSoundHover";

		public const string Up = "up";

		public const string Up2 = "up2";

		public const string Up3 = "up3";

		public const string Hide = "hide";

		public const string Init = "init";

		public const string Chest = "chest";

		public const string SpecialChest = "specialChest";

		public const string ExtraPicks = "extraPicks";

		public const string Show = "show";

		public const string Static = "static";

		public const string Appear = "appear";

		public const string Disappear = "disappear";

		public const string Up4 = "up4";

		public const string Stop = "stop";
	}
	#endregion

	#region Properties
	/// <summary>
	/// The node properties return the fields resolved in InitializeComponents and are null before
	/// that call.
	/// </summary>
	public ButtonNode OptionsButton
	{
		get
		{
			return this._optionsBtn;
		}
	}

	public ContainerNode Counter
	{
		get
		{
			return this._counter;
		}
	}

	public RenderStatesNode ProgressBar
	{
		get
		{
			return this._progressBar;
		}
	}

	public ContainerNode ItemsPlace
	{
		get
		{
			return this._itemsPlace;
		}
	}

	public ControlNode SceneRoot
	{
		get
		{
			return this._sceneRoot;
		}
	}

	/// <summary>
	/// The three holder properties return containers that sit inside chestStates,
	/// specialChestStates and extraPicks respectively.
	/// </summary>
	public ContainerNode ChestIconHolder
	{
		get
		{
			return this._contestChestHolder;
		}
	}

	public ContainerNode SpecialChestIconHolder
	{
		get
		{
			return this._contestSpecialChestHolder;
		}
	}

	public ContainerNode ExtraPicksIconHolder
	{
		get
		{
			return this._extraPicksHolder;
		}
	}

	public ButtonNode PlayButton
	{
		get
		{
			return this._playNewContestBtn;
		}
	}

	public ButtonNode LoginButton
	{
		get
		{
			return this._fbButton;
		}
	}

	public ButtonNode ChestButton
	{
		get
		{
			return this._chestsBtn;
		}
	}

	public ButtonNode SpecialChestButton
	{
		get
		{
			return this._specialChestsBtn;
		}
	}

	public ButtonNode ExtraPickButton
	{
		get
		{
			return this._extraPicksBtn;
		}
	}

	/// <summary>
	/// Writes the rank as a number through TextRenderer.Number, unlike the string setters, which
	/// use Text.
	/// </summary>
	public int ChestTooltipRank
	{
		set
		{
			this._chestTooltipStatesrank.TextRenderer.Number = (int)value;
		}
	}

	/// <summary>
	/// Each of the three rank setters targets a node with id "rank"; they are told apart only by
	/// the tooltip node each was searched under.
	/// </summary>
	public int SpecialTooltipRank
	{
		set
		{
			this._specialChestTooltipStatesrank.TextRenderer.Number = (int)value;
		}
	}

	public int ExtraPicksTooltipRank
	{
		set
		{
			this._extraPicksTooltipStatesrank.TextRenderer.Number = (int)value;
		}
	}
	#endregion

	#region Methods
	public ContestUiControl(AbstractNode root)
	: base(root)
	{
	}

	/// <summary>
	/// Valid indices are 0 to 4, one per Line node; any other index, such as 5 or -1, matches no
	/// case, and the text is dropped without an error.
	/// </summary>
	public void SetLineText(string text, int lineIndex)
	{
		switch(lineIndex)
		{
		case 0:
			this._line0.TextRenderer.Text = text;
			break;
		case 1:
			this._line1.TextRenderer.Text = text;
			break;
		case 2:
			this._line2.TextRenderer.Text = text;
			break;
		case 3:
			this._line3.TextRenderer.Text = text;
			break;
		case 4:
			this._line4.TextRenderer.Text = text;
			break;
		}
	}

	/// <summary>
	/// Sends "default" to the scene root's state machine; the next three SceneRoot methods send
	/// their own events to the same node in the same way.
	/// </summary>
	public void SceneRoot_Default()
	{
		this._sceneRoot.StateMachine.SendEvent("default");
	}

	public void SceneRoot_ConnectToFacebook()
	{
		this._sceneRoot.StateMachine.SendEvent("connectToFacebook");
	}

	public void SceneRoot_ComingSoon()
	{
		this._sceneRoot.StateMachine.SendEvent("comingSoon");
	}

	public void SceneRoot_Ended()
	{
		this._sceneRoot.StateMachine.SendEvent("ended");
	}

	/// <summary>
	/// The OptionsBtn methods send hover, up and hide events to the options button; the button's
	/// state machine in the scene decides which visual state results.
	/// </summary>
	public void OptionsBtn_NoSoundHover()
	{
		this._optionsBtn.StateMachine.SendEvent("noSoundHover");
	}

	public void OptionsBtn_YesSoundHover()
	{
		this._optionsBtn.StateMachine.SendEvent("yesSoundHover");
	}

	public void OptionsBtn_Up()
	{
		this._optionsBtn.StateMachine.SendEvent("up");
	}

	public void OptionsBtn_Up2()
	{
		this._optionsBtn.StateMachine.SendEvent("up2");
	}

	public void OptionsBtn_Up3()
	{
		this._optionsBtn.StateMachine.SendEvent("up3");
	}

	public void OptionsBtn_Hide()
	{
		this._optionsBtn.StateMachine.SendEvent("hide");
	}

	/// <summary>
	/// The string setters write straight to TextRenderer.Text, so callers must pass text that is
	/// already formatted.
	/// </summary>
	public string Time
	{
		set
		{
			this._timeText.TextRenderer.Text = value;
		}
	}

	public string PlayersCount
	{
		set
		{
			this._playersCountText.TextRenderer.Text = value;
		}
	}

	/// <summary>
	/// Writes into CounterText, which sits inside the Counter container, not into the PrizePoolText
	/// node.
	/// </summary>
	public string PrizePool
	{
		set
		{
			this._counterText.TextRenderer.Text = value;
		}
	}

	/// <summary>
	/// The Rewards methods send events to the rewards node, which is the parent of the chest,
	/// special chest and extra picks state nodes.
	/// </summary>
	public void Rewards_Init()
	{
		this._rewards.StateMachine.SendEvent("init");
	}

	public void Rewards_Chest()
	{
		this._rewards.StateMachine.SendEvent("chest");
	}

	public void Rewards_SpecialChest()
	{
		this._rewards.StateMachine.SendEvent("specialChest");
	}

	public void Rewards_ExtraPicks()
	{
		this._rewards.StateMachine.SendEvent("extraPicks");
	}

	/// <summary>
	/// Show, Hide and Static go to the chest state node; the special chest and extra picks groups
	/// below repeat this pattern with their own nodes.
	/// </summary>
	public void ChestStates_Show()
	{
		this._chestStates.StateMachine.SendEvent("show");
	}

	public void ChestStates_Hide()
	{
		this._chestStates.StateMachine.SendEvent("hide");
	}

	public void ChestStates_Static()
	{
		this._chestStates.StateMachine.SendEvent("static");
	}

	/// <summary>
	/// Init, Appear and Disappear drive the chest tooltip node; its rank text is set through
	/// ChestTooltipRank.
	/// </summary>
	public void ChestTooltipStates_Init()
	{
		this._chestTooltipStates.StateMachine.SendEvent("init");
	}

	public void ChestTooltipStates_Appear()
	{
		this._chestTooltipStates.StateMachine.SendEvent("appear");
	}

	/// <summary>
	/// Although it sits among the chest tooltip members, this text node is found under
	/// specialChestTooltipStates, so it writes into the special chest tooltip's subtree.
	/// </summary>
	public string TooltipChestName
	{
		set
		{
			this._tooltipChestName.TextRenderer.Text = value;
		}
	}

	public void ChestTooltipStates_Disappear()
	{
		this._chestTooltipStates.StateMachine.SendEvent("disappear");
	}

	/// <summary>
	/// Sends "up" to the chest button itself, separately from the events sent to its enclosing
	/// chestStates node.
	/// </summary>
	public void ChestsBtn_Up()
	{
		this._chestsBtn.StateMachine.SendEvent("up");
	}

	public void SpecialChestStates_Show()
	{
		this._specialChestStates.StateMachine.SendEvent("show");
	}

	public void SpecialChestStates_Hide()
	{
		this._specialChestStates.StateMachine.SendEvent("hide");
	}

	public void SpecialChestStates_Static()
	{
		this._specialChestStates.StateMachine.SendEvent("static");
	}

	public void SpecialChestTooltipStates_Init()
	{
		this._specialChestTooltipStates.StateMachine.SendEvent("init");
	}

	public void SpecialChestTooltipStates_Appear()
	{
		this._specialChestTooltipStates.StateMachine.SendEvent("appear");
	}

	public void SpecialChestTooltipStates_Disappear()
	{
		this._specialChestTooltipStates.StateMachine.SendEvent("disappear");
	}

	public void SpecialChestsBtn_Up()
	{
		this._specialChestsBtn.StateMachine.SendEvent("up");
	}

	/// <summary>
	/// The extra picks node is found under rewards with id "extraPicks", the same string as the
	/// event sent by Rewards_ExtraPicks, but the two go to different state machines.
	/// </summary>
	public void ExtraPicks_Show()
	{
		this._extraPicks.StateMachine.SendEvent("show");
	}

	public void ExtraPicks_Hide()
	{
		this._extraPicks.StateMachine.SendEvent("hide");
	}

	public void ExtraPicks_Static()
	{
		this._extraPicks.StateMachine.SendEvent("static");
	}

	public void ExtraPicksTooltipStates_Init()
	{
		this._extraPicksTooltipStates.StateMachine.SendEvent("init");
	}

	public void ExtraPicksTooltipStates_Appear()
	{
		this._extraPicksTooltipStates.StateMachine.SendEvent("appear");
	}

	public void ExtraPicksTooltipStates_Disappear()
	{
		this._extraPicksTooltipStates.StateMachine.SendEvent("disappear");
	}

	public void ExtraPicksBtn_Up()
	{
		this._extraPicksBtn.StateMachine.SendEvent("up");
	}

	/// <summary>
	/// The FbButton methods include up4, which no other node in this class receives.
	/// </summary>
	public void FbButton_NoSoundHover()
	{
		this._fbButton.StateMachine.SendEvent("noSoundHover");
	}

	public void FbButton_YesSoundHover()
	{
		this._fbButton.StateMachine.SendEvent("yesSoundHover");
	}

	public void FbButton_Up3()
	{
		this._fbButton.StateMachine.SendEvent("up3");
	}

	public void FbButton_Up()
	{
		this._fbButton.StateMachine.SendEvent("up");
	}

	public void FbButton_Up4()
	{
		this._fbButton.StateMachine.SendEvent("up4");
	}

	/// <summary>
	/// The play button gets only hover and up events.
	/// </summary>
	public void PlayNewContestBtn_NoSoundHover()
	{
		this._playNewContestBtn.StateMachine.SendEvent("noSoundHover");
	}

	public void PlayNewContestBtn_YesSoundHover()
	{
		this._playNewContestBtn.StateMachine.SendEvent("yesSoundHover");
	}

	public void PlayNewContestBtn_Up()
	{
		this._playNewContestBtn.StateMachine.SendEvent("up");
	}

	/// <summary>
	/// The preloader takes show, stop and hide; no other node in this class is sent stop.
	/// </summary>
	public void Preloader_Show()
	{
		this._preloader.StateMachine.SendEvent("show");
	}

	public void Preloader_Stop()
	{
		this._preloader.StateMachine.SendEvent("stop");
	}

	public void Preloader_Hide()
	{
		this._preloader.StateMachine.SendEvent("hide");
	}

	/// <summary>
	/// Lookups follow the node tree: sceneRoot comes from the scene object, panel nodes from
	/// sceneRoot, CounterText from Counter, and the three reward groups from rewards. Holders,
	/// tooltips, buttons and texts come from their group or tooltip nodes. Each lookup must stay
	/// after the one that assigns its parent field; for example, moving the chestStates lookup
	/// below contestChestHolder would call FindById on a null field.
	/// </summary>
	protected override void InitializeComponents()
	{
		this._sceneRoot = this._sceneObject.FindById<ControlNode>("sceneRoot");
		this._playersCountText = this._sceneRoot.FindById<BitmapTextNode>("PlayersCountText");
		this._optionsBtn = this._sceneRoot.FindById<ButtonNode>("OptionsBtn");
		this._progressBar = this._sceneRoot.FindById<RenderStatesNode>("ProgressBar");
		this._itemsPlace = this._sceneRoot.FindById<ContainerNode>("ItemsPlace");
		this._timeText = this._sceneRoot.FindById<BitmapTextNode>("TimeText");
		this._counter = this._sceneRoot.FindById<ContainerNode>("Counter");
		this._prizePoolText = this._sceneRoot.FindById<BitmapTextNode>("PrizePoolText");
		this._rewards = this._sceneRoot.FindById<ControlNode>("rewards");
		this._fbButton = this._sceneRoot.FindById<ButtonNode>("FbButton");
		this._line0 = this._sceneRoot.FindById<BitmapTextNode>("Line0");
		this._line1 = this._sceneRoot.FindById<BitmapTextNode>("Line1");
		this._line2 = this._sceneRoot.FindById<BitmapTextNode>("Line2");
		this._line3 = this._sceneRoot.FindById<BitmapTextNode>("Line3");
		this._line4 = this._sceneRoot.FindById<BitmapTextNode>("Line4");
		this._playNewContestBtn = this._sceneRoot.FindById<ButtonNode>("PlayNewContestBtn");
		this._preloader = this._sceneRoot.FindById<ControlNode>("Preloader");
		this._counterText = this._counter.FindById<BitmapTextNode>("CounterText");
		this._chestStates = this._rewards.FindById<ControlNode>("chestStates");
		this._specialChestStates = this._rewards.FindById<ControlNode>("specialChestStates");
		this._extraPicks = this._rewards.FindById<ControlNode>("extraPicks");
		this._contestChestHolder = this._chestStates.FindById<ContainerNode>("contestChestHolder");
		this._chestTooltipStates = this._chestStates.FindById<ControlNode>("chestTooltipStates");
		this._chestsBtn = this._chestStates.FindById<ButtonNode>("chestsBtn");
		this._contestSpecialChestHolder = this._specialChestStates.FindById<ContainerNode>("contestSpecialChestHolder");
		this._specialChestTooltipStates = this._specialChestStates.FindById<ControlNode>("specialChestTooltipStates");
		this._specialChestsBtn = this._specialChestStates.FindById<ButtonNode>("specialChestsBtn");
		this._extraPicksHolder = this._extraPicks.FindById<ContainerNode>("extraPicksHolder");
		this._extraPicksTooltipStates = this._extraPicks.FindById<ControlNode>("extraPicksTooltipStates");
		this._extraPicksBtn = this._extraPicks.FindById<ButtonNode>("extraPicksBtn");
		this._tooltipChestName = this._specialChestTooltipStates.FindById<BitmapTextNode>("tooltipChestName");
		this._chestTooltipStatesrank = this._chestTooltipStates.FindById<BitmapTextNode>("rank");
		this._specialChestTooltipStatesrank = this._specialChestTooltipStates.FindById<BitmapTextNode>("rank");
		this._extraPicksTooltipStatesrank = this._extraPicksTooltipStates.FindById<BitmapTextNode>("rank");
		// Base initialization runs only after every field has been assigned.
		base.InitializeComponents();
	}
	#endregion
}

} // namespace CS.Common.UserInterface.Contests.Panels

#pragma warning restore 108
