/*
 * Creates and recycles the cart UI controls shown on the prize belt. CreateCartsAsync must run
 * first: it creates the initial carts in parallel, tags each with a belt position from the start
 * response, fills a reserve queue and places the carts at positions from the position provider.
 * After that, AddExitingCartToQueue moves the front cart into the reserve queue, and
 * GetNewCartAsync takes a cart from that queue and appends it at the back. A new control is
 * created only when the queue is empty. Every created control is added to the belt prize container
 * once, at creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421CartsFactory
    {
        private readonly Lazy<ContainerNode> _beltPrizeContainer;
        private readonly Slot421PrizeBarPositionProvider _positionProvider;
        private readonly Slot421CartsConfig _cartsConfig;
        private readonly ISlotUiControlFactory _controlFactory;
        
        /// <summary>
        /// Ordered front to back along the belt, so index 0 is the next cart to exit. It stays null
        /// until CreateCartsAsync completes, so CartsCount throws a NullReferenceException before
        /// then.
        /// </summary>
        private List<Slot421CartUi> _carts;
        /// <summary>
        /// Reserve of carts that are already children of the container and are reused instead of
        /// creating new controls.
        /// </summary>
        private Queue<Slot421CartUi> _reUsedCartsQueue;
        
        public int CartsCount => _carts.Count;

        public Slot421CartsFactory(ISlotSceneProvider sceneProvider, ISlotUiControlFactory controlFactory, Slot421PrizeBarPositionProvider positionProvider,
            Slot421CartsConfig cartsConfig)
        {
            _controlFactory = controlFactory;
            _positionProvider = positionProvider;
            _cartsConfig = cartsConfig;
            _beltPrizeContainer = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(_cartsConfig.BeltPrizesContainerId));
        }
        //Called once at BE start response
        public async Task<List<Slot421CartUi>> CreateCartsAsync(List<Slot421PrizeModel> bgBelt, CancellationToken token)
        {
            var createCartTasks = new List<Task<Slot421CartUi>>();
            
            for (int i = 0; i < _cartsConfig.InitialCartsCount; i++)
            {
                createCartTasks.Add(CreateCartAsync(token));
            }
            
            // Task.WhenAll keeps the order of the task list, so carts[i] matches the i-th request.
            var carts = await Task.WhenAll(createCartTasks);
            _carts = new List<Slot421CartUi>();
            
            for (int i = 0; i < carts.Length; i++)
            {
                // Carts are matched to belt entries by order. bgBelt must have at least
                // InitialCartsCount entries, or indexing throws ArgumentOutOfRangeException.
                carts[i].PositionIndex = bgBelt[i].Position;
                _carts.Add(carts[i]);
            }
            
            // Reserve carts are created and parented here but get no position or position index.
            await CreateCartsReserveAsync(_cartsConfig.QueueSize, token);
            SetInitialPositions();
            return _carts;
        }

        private void SetInitialPositions()
        {
            // Positions are initialized for the visible cart count only, so cart i is placed at
            // slot i.
            _positionProvider.InitializePositions(_carts.Count);
            
            for (int i = 0; i < _carts.Count; i++)
            {
                _carts[i].TransformModel.Position = _positionProvider.GetPositionAtIndex(i);
            }
        }
        
        //Called after each spin response to correct position indexes with the new belt configuration
        public void UpdateCartsPositionIds(List<int> positionIndexes)
        {
            // A null or empty list leaves every index unchanged.
            if (positionIndexes.IsNullOrEmpty())
            {
                return;
            }
            for (int i = 0; i < positionIndexes.Count; i++)
            {
                // Indexes beyond the cart count are ignored. If fewer indexes are given than there
                // are carts, the trailing carts keep their old index.
                if (i < _carts.Count)
                {
                    _carts[i].PositionIndex = positionIndexes[i];
                }
            }
        }
        
        //Called when a cart exits the panel and a new one needs to be added with the appropiate position
        public async Task<Slot421CartUi> GetNewCartAsync(CancellationToken token)
        {
            Slot421CartUi cart;
            
            // Also covers a null queue. A fresh queue holding one newly created cart guarantees
            // that the Dequeue below succeeds.
            if (_reUsedCartsQueue.IsNullOrEmpty())
            {
                _reUsedCartsQueue = new Queue<Slot421CartUi>();
                _reUsedCartsQueue.Enqueue(await CreateCartAsync(token));
            }
            cart = _reUsedCartsQueue.Dequeue();
            _carts.Add(cart);
            return cart;
        }
        
        //Called by the prize bar when a cart exits the panel, we recycle it for the reserve queue
        public Slot421CartUi AddExitingCartToQueue()
        {
            // Needs at least one cart and an existing queue, so it throws if called before
            // CreateCartsAsync or with no carts. The cart is recycled rather than removed from the
            // container.
            var cart = _carts[0];
            _reUsedCartsQueue.Enqueue(cart);
            _carts.RemoveAt(0);
            return cart;
        }
        
        private async Task CreateCartsReserveAsync(int size, CancellationToken token)
        {
            var createCartTasks = new List<Task<Slot421CartUi>>();
            
            for (int i = 0; i < size; i++)
            {
                createCartTasks.Add(CreateCartAsync(token));
            }
            
            var carts = await Task.WhenAll(createCartTasks);
            
            // Replaces any existing queue instead of appending to it.
            _reUsedCartsQueue = new Queue<Slot421CartUi>();
            carts.ForEach(c => _reUsedCartsQueue.Enqueue(c));
        }
        
        private async Task<Slot421CartUi> CreateCartAsync(CancellationToken token)
        {
            var cart = await _controlFactory.CreateAndInitializeAsync<Slot421CartUi>(token);
            // The first creation triggers the lazy container lookup by the configured id.
            _beltPrizeContainer.Value.AddChild(cart);
            return cart;
        }
    }
}
