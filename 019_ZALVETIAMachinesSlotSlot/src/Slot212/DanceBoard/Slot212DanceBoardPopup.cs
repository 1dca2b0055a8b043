/*
 * One dance board popup acts as dice, dice button, dice area and win indicator, so turn logic gets
 * a single object behind several interfaces. InitializeComponents looks up the scene nodes by id
 * and builds a prize index to text lookup. Most methods then post named state machine events to
 * those nodes, some awaited as tasks and some as interval actions. Back navigation cancels the
 * exposed token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Evtero.Ext;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources.Slot;
using static Evtero.Ext.NodeExtensions;
using static Evtero.Utils.TypeExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard
{
	[SlotResource("slot/popups/danceboard/scene.object")]
	public class Slot212DanceBoardPopup
		: PopupV3Layout<Unit>
		, ISlot212Dice
		, ISlot212DiceButton
		, IDanceBoardDiceArea<ISlot212Dice>
		, IDanceBoardWinIndicationProvider
	{
		/// <summary>
		/// Subscriptions are forwarded to the dice button node, so they work only after
		/// InitializeComponents has set _diceButton.
		/// </summary>
		public event Action ButtonClicked
		{
			add => _diceButton.Clicked += value;
			remove => _diceButton.Clicked -= value;
		}

		/// <summary>
		/// Each view returns this, so all three interfaces refer to the same popup.
		/// </summary>
		public ISlot212Dice Dice => this;
		public ISlot212DiceButton DiceButton => this;
		public IDanceBoardDiceArea<ISlot212Dice> DiceArea => this;

		public ControlNode Board { get; private set; }
		public IReadOnlyList<AbstractNode> Characters { get; private set; }

		/// <summary>
		/// This token is cancelled by OnNavigateBack, which lets listeners abort work when the user
		/// goes back.
		/// </summary>
		public CancellationToken CancellationToken => _cts.Token;
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();

		/// <summary>
		/// Remembers the state given to ShowButtonAsync so that HideButtonAsync posts the matching
		/// event, for example show_2 followed by hide_2.
		/// </summary>
		private int _diceButtonStateId;

		private AbstractNode _diceArea;
		private AbstractNode _dice;
		private ButtonNode _diceButton;
		private AbstractNode _diceButtonState;
		private AbstractTextRendererNode _diceAreaDynamicText;
		private ControlNode _diceAreaNextFeatureId;
		private ControlNode _light;

		/// <summary>
		/// Keys are indexes into _prizeItems. A prize with no prize_txt child gets no entry.
		/// </summary>
		private readonly IDictionary<int, AbstractTextRendererNode> _prizeItemsTexts
			= new Dictionary<int, AbstractTextRendererNode>();
		private IList<ControlNode> _prizeItems;

		public Slot212DanceBoardPopup(ContainerNode node) : base(node)
		{
		}

		protected override void InitializeComponents()
		{
			_diceArea = _sceneObject.FindById("dice_area");
			Board = _sceneObject.FindById<ControlNode>("board");
			_dice = _sceneObject.FindById("dice");
			_diceButton = _diceArea.FindById<ButtonNode>("dice_btn");
			_diceButtonState = _diceArea.FindById("dice_btn_state");
			_diceAreaDynamicText = _sceneObject.FindById<AbstractTextRendererNode>("points_left_txt");
			_diceAreaNextFeatureId = _sceneObject.FindById<ControlNode>("jackpot_preview");
			_light = _sceneObject.FindById<ControlNode>("lighting");
			Characters = (IReadOnlyList<AbstractNode>)Board.GetAllChildByPattern<AbstractNode>("char_{0}");
			_prizeItems = _sceneObject.GetAllChildByPattern<ControlNode>("prize_{0}");
			{ // Initialize the dictionary of the prize items text fields.
				for (var i = 0; i < _prizeItems.Count; i++)
				{
					var prizeItemTextField = _prizeItems[i].FindById<AbstractTextRendererNode>("prize_txt");
					// Skipped prizes leave gaps in the keys, and SetPrizeWinAmount then ignores
					// those ids.
					if (prizeItemTextField != null) _prizeItemsTexts.Add(i, prizeItemTextField);
				}
			}
			// Every click resets the dice node to its default state. The handler is removed again
			// in OnDeinitialize.
			_diceButton.Clicked += HideDice;
		}

		public override bool OnNavigateBack()
		{
			_cts.Cancel();
			return true;
		}

		protected override void OnDeinitialize()
		{
			_diceButton.Clicked -= HideDice;
			base.OnDeinitialize();
		}

		public void SetNextFeatureId(int featureId)
		{
			// Posting default first resets the preview before the new id is shown, for example
			// default and then show_3.
			_diceAreaNextFeatureId.PostStateMachineEvent("default");
			_diceAreaNextFeatureId.PostStateMachineEvent($"show_{featureId}");
		}

		public Task ShowDiceAreaAsync()
		{
			return _diceArea.PostStateMachineEventAsync("show_area", default(CancellationToken));
		}

		public void HideDiceArea()
		{
			_diceArea.PostStateMachineEvent("default");
		}

		public void SetDiceAreaPointsLeft(int pointsLeft)
		{
			_diceAreaDynamicText.TextRenderer.Text = pointsLeft.ToString();
		}

		public Task ShowButtonAsync(int state)
		{
			_diceButtonStateId = state;
			// The button is enabled before its show animation starts, so it can be clicked during
			// that animation.
			_diceButton.Disabled = false;
			return _diceButtonState.PostStateMachineEventAsync($"show_{_diceButtonStateId}", default(CancellationToken));
		}

		public Task HideButtonAsync()
		{
			// The button is disabled at once, so it cannot be clicked again while the hide
			// animation plays.
			_diceButton.Disabled = true;
			return _diceButtonState.PostStateMachineEventAsync($"hide_{_diceButtonStateId}", default(CancellationToken));
		}

		public Task DropDiceAsync(int colorId, int value)
		{
			// The event name encodes the colour and value, for example colorId 1 and value 4 give
			// finish_1_4.
			return _dice.PostStateMachineEventAsync($"finish_{colorId}_{value}", default(CancellationToken));
		}

		public void HideDice()
		{
			_dice.PostStateMachineEvent("default");
		}

		public Task ShowAsync()
		{
			return _sceneObject.PostStateMachineEventAsync("show", default(CancellationToken));
		}

		public AbstractIntervalAction GetWinAction(DanceBoardFeatureType type, bool isUpgraded)
		{
			// The upgraded id is chosen when isUpgraded is true. The same id names the light event
			// and indexes _prizeItems, so it must be below the prize count.
			var reward = isUpgraded ? type.UpgradedFeatureId : type.FeatureId;
			var boardAction = _light.PostStateMachineEventAndWait($"win_{reward}");
			var prizeAction = _prizeItems[reward].PostStateMachineEventAndWait("win");
			// The lighting and prize animations are combined into one ParallelInterval.
			return new ParallelInterval(boardAction, prizeAction);
		}

		public void SetPrizeWinAmount(int prizeId, long winAmount)
		{
			// An unknown prize id leaves every text unchanged.
			if (_prizeItemsTexts.TryGetValue(prizeId, out var prizeItemTextField))
				prizeItemTextField.TextRenderer.Text = winAmount.ToCommaSeparatedString();
		}
	}
}
