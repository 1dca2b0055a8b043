/*
 * Drives the prize header shown in the collectable free-spin mode, on top of the sticky-wild
 * component it extends. On game init it reads the prizes of one paytable entry into a list that
 * maps a held-symbol count to a scene slot, with one slot per distinct prize in ascending order.
 * The header is filled with prize-times-bet texts and shown when a Start event arrives in that
 * mode or a session is recovered. Each free spin then lights the slot for the number of sticky
 * indexes. The end of free spins dims that slot and hides the header. The scatter-to-free-spin
 * step waits for the sticky icon's animation only when sticking is active.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot129;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    internal class Slot134CollectableComponent : Slot129StickyWildComponent,
        IListener<Start>
    {
        private const string CollectableHolder = "collectable";
        private Evtero.Scene.V2.SceneObject _collectableHolder;
        private IList<CollectableItem> _collectableItems;
        /// <summary>
        /// Scene slot that is currently lit; DimItem sets it to -1, meaning none is lit.
        /// </summary>
        private int _currentHiglightedIndex;
        private readonly Slot134CollectableHelper _collectableHelper;
        /// <summary>
        /// Length of the sticky icon's action in whole milliseconds, used as the
        /// scatter-to-free-spin delay.
        /// </summary>
        private int _animDuration;
        
        public Slot134CollectableComponent(Slot134CollectableHelper helper) : base(helper)
        {
            _collectableHelper = helper;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            // Registers for Start events through the aggregator; Unload removes the listener
            // before the base unload runs.
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void OnGameSceneLoaded(Evtero.Components.GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);

            // Container whose children are looked up as collectable_0, collectable_1 and so on,
            // one per scene slot.
            _collectableHolder = scene.FindById<Evtero.Scene.V2.SceneObject>(CollectableHolder);
        }

        public override void Subscribe()
        {
           GameStateMachine.InitGame.ParamedEntered += InitGameParamedEntered;
           GameStateMachine.FreeSpin.ParamedEntering += FreeSpinParamedEntering;
           
           // The delay action is built for each transition from the responses, so it is either
           // zero or the icon duration.
           GameStateMachine.ScatterToFreeSpin.SetLazyAnimation(GetScatterDelayAction);

           GameStateMachine.FreeSpinRecovery.ParamedEntered += FreeSpinRecoveryParamedEntered;

           GameStateMachine.EndOfFreeSpins.ParamedEntering += EndFreeSpin;

        }

        public override void Initialize()
        {
            base.Initialize();

            _animDuration = (int)MachineEnvironment
                .IconModel
                .Icon(_helper.StickyIconIndex, true)
                .GetActions()[string.Empty]
                .DurationInMilliseconds;
        }

        public override void Unload(LoadContext context)
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unload(context);
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= InitGameParamedEntered;
                GameStateMachine.FreeSpin.ParamedEntering -= FreeSpinParamedEntering;
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= FreeSpinRecoveryParamedEntered;
                GameStateMachine.EndOfFreeSpins.ParamedEntering -= EndFreeSpin;
            }
        }

        private void InitGameParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // The list is rebuilt on every init. If the paytable entry at index 21 has no prizes,
            // it stays empty and later lookups by Index find nothing.
            var paytableItem = MachineEnvironment.ResponseWrapper.GameResponse.payTable[21];
            _collectableItems = new List<CollectableItem>();
            if (paytableItem.prizes == null || paytableItem.prizes.Count == 0)
            {
                return;
            }
            
            InitCollectableItems(paytableItem.prizes);
        }

        private void FreeSpinParamedEntering(SpinResponse current, SpinResponse previous)
        {
            if (!IsStickingActive(current, previous))
            {
                return;
            }
            
            // The base request runs before the highlight, and the slot lit matches the count of
            // sticky indexes in the current response.
            MakeRequestOnParamedEntering(current, previous);
            
            HighlightItem(current.StickyIndexes);
        }

        private AbstractIntervalAction GetScatterDelayAction(SpinResponse current, SpinResponse previous)
        { 
            if (!IsStickingActive(current, previous))
            {
                return new EmptyIntervalAction(0);
            }
            
            return new EmptyIntervalAction(_animDuration);
        }
        
        public void Handle(Start e)
        {
            // The mode is checked against the response held by the Stop state at the moment the
            // event arrives.
            var currentResponse = GameStateMachine.Stop.CurrentResponse;

            if (!_collectableHelper.IsCollectableMode(currentResponse))
            {
                return;
            }
            
            InitCollectableHeader();
        }

        protected override void FreeSpinRecoveryParamedEntered(SpinResponse current, SpinResponse previous)
        {
            if (!_collectableHelper.IsCollectableMode(current))
            {
                return;
            }
            
            // Header setup lights the zero-count slot first. The restored sticky count then moves
            // the highlight, and only after that does the base recovery run.
            InitCollectableHeader();
            HighlightItem(current.StickyIndexes);
            
            base.FreeSpinRecoveryParamedEntered(current, previous);
        }

        protected override void EndFreeSpin(SpinResponse current, SpinResponse previous)
        {
            // Outside an active collectable mode, neither the base end logic nor the header hide
            // runs.
            if (!_helper.IsActive(current))
            {
                return;
            }
            base.EndFreeSpin(current, previous);
            // Dimming after the base end also leaves the highlight index at -1.
            DimItem(_currentHiglightedIndex);
            
            _collectableHolder.PostStateMachineEvent("hide");
        }
        
        /// <summary>
        /// Each prize gets Index equal to its 1-based position, and equal prizes share one
        /// SceneIndex, which is the rank of their value. For example, prizes [50, 20, 50, 100] give
        /// Index 1→slot 1, 2→slot 0, 3→slot 1 and 4→slot 2.
        /// </summary>
        private void InitCollectableItems(IEnumerable<int> prizes)
        {
            var groupedItems = prizes.Select((item, index) => new {Index = index+1, Prize = item})
                .GroupBy(item => item.Prize)
                .OrderBy(item => item.Key);
   
            var sceneIndex = 0;
            foreach (var prizeGroup in groupedItems)
            {
                foreach (var item in prizeGroup)
                {
                    _collectableItems.Add(new CollectableItem {
                        Index = item.Index,
                        SceneIndex = sceneIndex,
                        Prize = item.Prize
                    });
                }
                
                sceneIndex++;
            }

            // An extra Index 0 entry copies the slot of the first prize so that a count of zero
            // still maps to a slot (slot 1 in the example). First cannot fail here, because the
            // caller returns early when the prize list is empty.
            var firstItem = _collectableItems.First(item => item.Index == 1);
            _collectableItems.Add(new CollectableItem
            {
                Index = 0,
                SceneIndex = firstItem.SceneIndex,
                Prize = firstItem.Prize
            });
        }

        private void InitCollectableHeader()
        {
            SetCollectablePrizes();
            // Light the slot that zero held symbols maps to, the tier of count one.
            var zeroItem = _collectableItems.FirstOrDefault(i => i.Index == 0);
            HighlightItem(zeroItem?.SceneIndex ?? 0);
            _collectableHolder.PostStateMachineEvent("show");
        }
        
        private void SetCollectablePrizes()
        {
            // Distinct prizes sorted ascending get the same ranks as SceneIndex, so text k lands
            // in child collectable_k.
            var distinctItems = _collectableItems
                .Select(item=>item.Prize)
                .Distinct()
                .OrderBy(item=>item)
                .Select((item, index) => new {Index = index, Prize = item});
            
            var bet = MachineEnvironment.BetManager.FeatureValue;
           
            foreach (var distinctItem in distinctItems)
            {
                // The prize is widened to long before it is multiplied by the bet; for example,
                // prize 50 with bet 200 displays 10000 through ToCommaSeparatedString.
                _collectableHolder.FindById<Evtero.Scene.V2.SceneObject>(CollectableHolder + "_" + distinctItem.Index)
                    .FindById<Evtero.Scene.V2.BitmapTextSceneObject>("text").TextRenderer.Text = ((long)distinctItem.Prize * bet).ToCommaSeparatedString();
            }
        }
        
        private void HighlightItem(IEnumerable<int> restoredIconsIndexes)
        {
            // A null list counts as zero held symbols. A count with no matching Index, or one
            // whose slot is already lit, leaves the header unchanged.
            var index = restoredIconsIndexes?.Count() ?? 0;
            var item = _collectableItems.FirstOrDefault(i => i.Index == index);
            
            if (item == null || _currentHiglightedIndex == item.SceneIndex)
            {
                return;
            }
            
            HighlightItem(item.SceneIndex);
        }

        private void HighlightItem(int index)
        {
            // DimItem resets the index to -1, so the new index has to be assigned after it.
            DimItem(_currentHiglightedIndex);
            _currentHiglightedIndex = index;
            var item = _collectableHolder.FindById<Evtero.Scene.V2.SceneObject>(CollectableHolder + "_" + index);
            // The index is recorded even when no child with that number exists.
            if (item==null)
            {
                return;
            }
            
            item.PostStateMachineEvent("anim");
        }
        
        private void DimItem(int index)
        {
            var item = _collectableHolder.FindById<Evtero.Scene.V2.SceneObject>(CollectableHolder + "_" + index);
          
            item?.PostStateMachineEvent("default");
             _currentHiglightedIndex = -1;
        }
    }
}
