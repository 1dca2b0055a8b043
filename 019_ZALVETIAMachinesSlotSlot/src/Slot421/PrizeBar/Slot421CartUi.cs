/*
 * Wraps one cart scene object and drives it only by posting events to named state machines found
 * under its root node. The constructor picks a random skin from 0 to 3 and looks up every child
 * node, including those whose ids contain the skin number. Most methods return interval actions
 * that post an event and wait, so callers can chain or run them in parallel. ToIdleState and
 * GetFallAction post an event and return nothing. SetCoinsValue writes the coin text directly.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    [NotUniquePerMoment(10)]
    [SlotResource("slot/features/cart.object")]
    public class Slot421CartUi : UiControl
    {
        private readonly AbstractNode _rootNode;
        private const string CartStatesContainerId = "cart_0_states";
        private const string ValueStatesContainerId = "value_0_states";
        private const string CartSkinId = "cart_{0}";
        private const string CartSkinStates = "cart_{0}_states";
        private const string ShowStates = "show_{0}";
        private const string FallActionId = "move_out";
        private const string IdleId = "idle_00";
        private const string CoinTextId = "Coin_text";
        private const string ValuesContainerId = "value";
        private const string HideCoinStateId = "hide_coin";
        private const string ItemId = "item";
        private const string MoveStateId = "move";
        private const string MoveInStateId = "move_in";
        /// <summary>
        /// Exclusive upper bound for Random.Next, so skins 0 to 3 are possible and ids run from
        /// "cart_0" to "cart_3".
        /// </summary>
        private const int MaxSkinCount = 4;

        private readonly System.Random _random;

        private readonly ControlNode _states;
        private readonly ControlNode _itemShow;
        private readonly ControlNode _valueStatesContainer;
        private readonly ControlNode _valueContainer;
        private readonly ControlNode _cartSkin;
        private readonly TextRendererNode _coinText;

        /// <summary>
        /// Chosen once per cart and reused by the skin states node, the skin node and the state
        /// name that Show posts.
        /// </summary>
        private int _skinId;

        public int PositionIndex { get; set; }

        public Slot421CartUi(AbstractNode rootNode)
            : base(rootNode)
        {
            _rootNode = rootNode;
            _random = new System.Random();

            // The skin must be chosen before the lookups below, because their ids are formatted
            // with it: skin 2 gives "cart_2_states" and "cart_2", and later "show_2".
            _skinId = GetSkinId();

            _states = _rootNode.FindById<ControlNode>(string.Format(CartSkinStates, _skinId));
            _itemShow = _rootNode.FindById<ControlNode>(ItemId);

            _valueStatesContainer = _rootNode.FindById<ControlNode>(ValueStatesContainerId);
            _valueContainer = _rootNode.FindById<ControlNode>(ValuesContainerId);
            _cartSkin = _rootNode.FindById<ControlNode>(string.Format(CartSkinId, _skinId));
            _coinText = _rootNode.FindById<TextRendererNode>(CoinTextId);
        }

        public void ToIdleState()
        {
            // Fire-and-forget; if no states node was found for this skin, nothing happens.
            _states?.PostStateMachineEvent(IdleId);
        }

        public AbstractIntervalAction SetValueStateAction(string prizeType)
        {
            // The steps run in order: the prize type state on the value states container, then
            // "show" on the value container, then the skin-specific item show.
            return new SeriesAction(
                _valueStatesContainer?.PostStateMachineEventAndWait(prizeType),
                _valueContainer.PostStateMachineEventAndWait("show"),
                Show());
        }

        public AbstractIntervalAction Show()
        {
            // For example, skin 1 posts "show_1".
            return _itemShow?.PostStateMachineEventAndWait(string.Format(ShowStates, _skinId));
        }

        public void GetFallAction()
        {
            // Posts "move_out" without waiting and returns nothing.
            _states.PostStateMachineEvent(FallActionId);
        }

        public AbstractIntervalAction GetShortMoveAction()
        {
            // The short move posts "move" and the long move posts "move_in", both on the same skin
            // states node.
            return _states.PostStateMachineEventAndWait(MoveStateId);
        }

        public AbstractIntervalAction GetLongMoveAction()
        {
            return _states.PostStateMachineEventAndWait(MoveInStateId);
        }

        public AbstractIntervalAction SetCartSkinAction()
        {
            return _cartSkin?.PostStateMachineEventAndWait("show");
        }

        public void SetCoinsValue(double betValue)
        {
            // Takes the raw bet-scaled amount and formats it with the library's shortened number
            // format, passing 3.
            _coinText.TextLineRenderer.Text = betValue.ToShortenedString(3);
        }

        public AbstractIntervalAction HideCoinText()
        {
            return _valueContainer?.PostStateMachineEventAndWait(HideCoinStateId);
        }

        public AbstractIntervalAction UpdatePrizeTypeAction(string statePrizeId)
        {
            // Wraps the value state sequence in a one-step series.
            return new SeriesAction(
                SetValueStateAction(statePrizeId));
        }

        public AbstractIntervalAction AwardAnimation()
        {
            // Posts "win" on the skin states node and waits, so callers can chain the award into
            // longer sequences.
            return _states?.PostStateMachineEventAndWait("win");
        }

        private int GetSkinId()
        {
            return _random.Next(0, MaxSkinCount);
        }
    }
}
