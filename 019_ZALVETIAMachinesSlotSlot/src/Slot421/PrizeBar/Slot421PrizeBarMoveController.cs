/*
 * Animates the prize bar's row of carts. An advance brings in a new cart, slides the others
 * IndexOffset slots toward slot 0 along the positions from Slot421PrizeBarPositionProvider, and
 * drops the exiting cart past slot 0. Other calls stack the carts at the tunnel and bring them out
 * to their slots. Each move pairs the cart's own move animation with an eased position tween, and
 * every action runs on the frame pulse under the caller's token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Ext.Actions.Move;
using Evtero.Utils;
using static Evtero.Utils.Tweeners;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421PrizeBarMoveController
    {
        private readonly Slot421CartsFactory _cartsFactory;
        private readonly IFramePulse _framePulse;
        private readonly Slot421PrizeBarPositionProvider _positionProvider;
        private readonly Slot421PrizeBarCacheIdsProvider _prizeBarCacheIdsProvider;
        private readonly Slot421PrizeBarDataStateController _prizeBarDataStateController;
        private readonly Slot421CartsConfig _cartsConfig;
        private readonly Slot421CartSoundController _cartSoundController;

        public Slot421PrizeBarMoveController(Slot421PrizeBarCacheIdsProvider prizeBarCacheIdsProvider,
            Slot421PrizeBarPositionProvider positionProvider, Slot421CartsFactory cartsFactory, IFramePulse framePulse,
            Slot421PrizeBarDataStateController prizeBarDataStateController, Slot421CartsConfig cartsConfig,
            Slot421CartSoundController cartSoundController)
        {
            _prizeBarCacheIdsProvider = prizeBarCacheIdsProvider;
            _positionProvider = positionProvider;
            _cartsFactory = cartsFactory;
            _framePulse = framePulse;
            _prizeBarDataStateController = prizeBarDataStateController;
            _cartsConfig = cartsConfig;
            _cartSoundController = cartSoundController;
        }

        /// <summary>
        /// Steps in order: fetch the new cart and its position index, build the moves from the list
        /// as it stands, take the exiting cart from the factory, and place the new cart at slot
        /// carts.Count - IndexOffset at once, without animation. The new cart's data-state update
        /// runs before the parallel moves, the fall and the MoveOut sound.
        /// </summary>
        public async Task MovePrizeBarAsync(List<Slot421CartUi> carts, CancellationToken token)
        {
            var newCart = await AddNewCartAsync(token);
            var moveActions = AddMoveCartActions(carts);
            var cartToRemove = _cartsFactory.AddExitingCartToQueue();
            newCart.TransformModel.Position = _positionProvider.GetPositionAtIndex(carts.Count - _cartsConfig.IndexOffset);
            moveActions.Add(FallingCartAction(cartToRemove));
            moveActions.Add(new FuncIntervalAction(_cartSoundController.MoveOut));
            var prizeModel = _prizeBarDataStateController.GetPrizeModel(newCart);
            var moveAction = new SeriesAction(_prizeBarDataStateController.UpdateCartDataStateAction(newCart, prizeModel),
                new ParallelInterval(moveActions));

            await _framePulse.StartActionAsync(moveAction, token).WithCancellation(token);
        }

        public void HideCarts(List<Slot421CartUi> carts)
        {
            // All carts are lined up to the right of the tunnel cart, Spacing apart and at its Y.
            // The base is read once before the loop, so moving that cart does not shift the
            // others. With a tunnel X of 100 and Spacing 50, the carts land at 100, 150, 200 and
            // so on.
            var cartInTunnelPosition = carts[_cartsConfig.CartInTunnelIndex].TransformModel.Position;
            for (var i = 0; i < carts.Count; i++)
            {
                carts[i].TransformModel.Position = new Vector2D(cartInTunnelPosition.X + i * _positionProvider.Spacing, cartInTunnelPosition.Y);
            }
        }

        public Task MoveFromTunnelAsync(List<Slot421CartUi> carts, CancellationToken token)
        {
            // Cart i goes to slot i over LongTravelDuration, in parallel with the MoveIn sound,
            // and the task completes only after the extra Delay.
            var moveActions = new List<AbstractIntervalAction>();
            for (var i = 0; i < carts.Count; i++)
            {
                moveActions.Add(LongMoveCartAction(carts[i], _positionProvider.GetPositionAtIndex(i),
                    _cartsConfig.LongTravelDuration));
            }
	        
            moveActions.Add(new FuncIntervalAction(_cartSoundController.MoveIn));
            return _framePulse.StartActionAsync(new SeriesAction(
                new ParallelInterval(moveActions), 
                new DelayAction(_cartsConfig.Delay)), token).WithCancellation(token);
        }

        /// <summary>
        /// Moves cart i to slot i - IndexOffset, starting at cart 1 and stopping before the last
        /// IndexOffset carts. With IndexOffset 1 and six carts, carts 1 to 4 go to slots 0 to 3,
        /// and cart 0 is not moved here.
        /// </summary>
        private List<AbstractIntervalAction> AddMoveCartActions(List<Slot421CartUi> carts)
        {
            var moveActions = new List<AbstractIntervalAction>();
            for (var i = 1; i < carts.Count - _cartsConfig.IndexOffset; i++)
            {
                moveActions.Add(MoveCartAction(carts[i], _positionProvider.GetPositionAtIndex(i - _cartsConfig.IndexOffset),
                    _cartsConfig.TravelDuration));
            }

            return moveActions;
        }

        private AbstractIntervalAction MoveCartAction(Slot421CartUi cart, Vector2D position, int duration) =>
            new ParallelInterval(cart.GetShortMoveAction(), MoveToPositionAction(cart, position, duration));

        private AbstractIntervalAction LongMoveCartAction(Slot421CartUi cart, Vector2D position, int duration)
            => new ParallelInterval(cart.GetLongMoveAction(), MoveToPositionAction(cart, position, duration));

        /// <summary>
        /// Position is interpolated linearly, with quad ease-in timing over the duration.
        /// </summary>
        private AbstractIntervalAction MoveToPositionAction(Slot421CartUi cart, Vector2D position, int duration) =>
            new MoveToPosition(cart, position, duration)
                .WithInterpolateFunction(Vector2D.LinearInterpolation)
                .WithTimeFunction(Quad.EaseInOnUnitIntervalDelegate);

        private async Task<Slot421CartUi> AddNewCartAsync(CancellationToken token)
        {
            var cart = await _cartsFactory.GetNewCartAsync(token);
            // The index is read from the cache id table at CartsCount - IndexOffset after the
            // factory has produced the new cart.
            cart.PositionIndex = _prizeBarCacheIdsProvider.PozitionIndexes[_cartsFactory.CartsCount - _cartsConfig.IndexOffset];
            return cart;
        }

        /// <summary>
        /// Hides the coin text, slides the cart to the falling start and triggers its fall action,
        /// all in parallel.
        /// </summary>
        private AbstractIntervalAction FallingCartAction(Slot421CartUi cart) => new SeriesAction(
            new ParallelInterval(
                cart.HideCoinText(),
                MoveToPositionAction(cart, GetStartFallingPosition(), _cartsConfig.TravelDuration),
                new FuncIntervalAction(cart.GetFallAction)
            ));

        /// <summary>
        /// Slot 0 is shifted left by one Spacing plus FallingPositionOffset: slot 0 at X 200 with
        /// Spacing 150 and an offset of 30 gives X 20.
        /// </summary>
        private Vector2D GetStartFallingPosition()
        {
            var startFallingPosition = _positionProvider.GetPositionAtIndex(0);
            startFallingPosition.X -= _positionProvider.Spacing + _cartsConfig.FallingPositionOffset;
            return startFallingPosition;
        }
    }
}
