using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature.Panel
{
    /// <summary>
    /// The random feature panel: a row of cells, each with a holder showing a feature. Each spin the holders of
    /// the first cells leave to the end point, the others close up towards the first cell and the incoming
    /// features enter the last cells from the start point. Holders come from a pool of the scene's items.
    /// </summary>
    public abstract class RandomFeaturePanel<TFeatureItem> : IRandomFeaturePanel<TFeatureItem>
        where TFeatureItem : IRandomFeatureItem
    {
        protected readonly ReelEngine _reelEngine;
        protected readonly GameComponent _scene;
        protected readonly ActionLauncher _actionLauncher;
        protected readonly RandomFeatureConfig<TFeatureItem> _featureConfig;
        protected readonly IRandomFeatureHolderFactory<TFeatureItem> _holderFactory;

        private readonly Stack<IRandomFeatureHolder<TFeatureItem>> _freeHolders = new Stack<IRandomFeatureHolder<TFeatureItem>>();
        private IRandomFeaturePanelNameConvention _names;
        private GameComponent _panel;
        private List<GameComponent> _cells;

        protected RandomFeaturePanel(ReelEngine reelEngine, GameComponent scene, ActionLauncher actionLauncher,
            RandomFeatureConfig<TFeatureItem> featureConfig, IRandomFeatureHolderFactory<TFeatureItem> holderFactory)
        {
            _reelEngine = reelEngine;
            _scene = scene;
            _actionLauncher = actionLauncher;
            _featureConfig = featureConfig;
            _holderFactory = holderFactory;
        }

        public RandomFeatureQueue<TFeatureItem> FeatureQueue { get; private set; }

        protected abstract IRandomFeaturePanelNameConvention CreateNameConvention();

        /// <summary>The move of a holder from one object to another, passing turnoverCount cells.</summary>
        protected abstract AbstractIntervalAction GetMovingAction(GameComponent source, GameComponent target,
            int turnoverCount, IRandomFeatureHolder<TFeatureItem> holder);

        public virtual void Initialize(IList<TFeatureItem> features)
        {
            if (FeatureQueue == null)
            {
                _names = CreateNameConvention();
                _panel = _scene.FindById(_names.FeaturePanelName);
                _cells = _panel.FindAllByPattern(_names.CellNamePattern);
                InitializeFeatureHolderPool();
            }

            for (var cell = 0; cell < FeatureQueue.Items.Count; cell++)
            {
                FeatureQueue.Items[cell].ChangeFeature(cell < features.Count ? features[cell] : default(TFeatureItem));
            }
        }

        /// <summary>Makes a holder of each item of the scene and puts one in each cell.</summary>
        protected virtual void InitializeFeatureHolderPool()
        {
            foreach (var item in _panel.FindAllByPattern(_names.ItemNamePattern).AsEnumerable().Reverse())
            {
                _freeHolders.Push(_holderFactory.Create(item, default(TFeatureItem)));
            }

            FeatureQueue = new RandomFeatureQueue<TFeatureItem>();
            for (var cell = 0; cell < _cells.Count; cell++)
            {
                EnqueueHolder(GetHolder(cell), cell);
            }
        }

        /// <summary>Takes a free holder for the cell.</summary>
        protected virtual IRandomFeatureHolder<TFeatureItem> GetHolder(int cellIndex)
        {
            return _freeHolders.Pop();
        }

        /// <summary>Puts the holder in the cell (the queue's item at that index) and on the cell's place.</summary>
        protected virtual void EnqueueHolder(IRandomFeatureHolder<TFeatureItem> holder, int index)
        {
            while (FeatureQueue.Items.Count <= index)
            {
                FeatureQueue.Items.Add(null);
            }

            FeatureQueue.Items[index] = holder;
            holder.SceneObject.GetTransformModel().Position = _cells[index].GetTransformModel().Position;
        }

        /// <summary>An incoming holder's way from the start point into its cell.</summary>
        protected virtual AbstractIntervalAction GetElementStartAction(int position, IRandomFeatureHolder<TFeatureItem> holder)
        {
            var startPoint = _panel.FindById(_names.StartPointName);
            holder.SceneObject.GetTransformModel().Position = startPoint.GetTransformModel().Position;
            return GetMovingAction(startPoint, _cells[position], 1, holder);
        }

        /// <summary>A holder's way from its cell to the one it closes up to.</summary>
        protected virtual AbstractIntervalAction GetElementCompressAction(QueuePositionMove move)
        {
            return GetMovingAction(_cells[move.Source], _cells[move.Target], move.Source - move.Target,
                FeatureQueue.Items[move.Source]);
        }

        public virtual async Task ShiftAsync(IList<TFeatureItem> incomingFeatures)
        {
            var count = incomingFeatures.Count;
            if (count == 0)
            {
                return;
            }

            PlaySound(_names.MovingSoundName);

            var leaving = FeatureQueue.Items.Take(count).ToList();
            var endPoint = _panel.FindById(_names.EndPointName);
            await _actionLauncher.StartActionAsync(new ParallelInterval(leaving.Select((holder, cell) =>
                GetMovingAction(_cells[cell], endPoint, 1, holder)).ToArray()));
            foreach (var holder in leaving)
            {
                _freeHolders.Push(holder);
            }

            var actions = new List<AbstractIntervalAction>();
            for (var cell = count; cell < FeatureQueue.Items.Count; cell++)
            {
                actions.Add(GetElementCompressAction(new QueuePositionMove(cell, cell - count)));
            }

            var cellCount = FeatureQueue.Items.Count;
            var incoming = new List<IRandomFeatureHolder<TFeatureItem>>();
            for (var i = 0; i < count; i++)
            {
                var cell = cellCount - count + i;
                var holder = GetHolder(cell);
                incoming.Add(holder);
                actions.Add(new SequenceInterval(holder.ChangeFeatureAndWait(incomingFeatures[i]), GetElementStartAction(cell, holder)));
            }

            await _actionLauncher.StartActionAsync(new ParallelInterval(actions));

            var staying = FeatureQueue.Items.Skip(count).ToList();
            FeatureQueue.Items.Clear();
            for (var cell = 0; cell < staying.Count; cell++)
            {
                EnqueueHolder(staying[cell], cell);
            }

            for (var i = 0; i < incoming.Count; i++)
            {
                EnqueueHolder(incoming[i], staying.Count + i);
            }
        }

        /// <summary>Plays the trigger on the holder in the triggering reel's cell.</summary>
        public virtual Task<IRandomFeatureHolder<TFeatureItem>> TriggerAsync(RandomFeatureTriggerInfo<TFeatureItem> info)
        {
            PlaySound(_names.TriggeringSoundName);
            return Task.FromResult(FeatureQueue.Items[FeatureQueue.ItemsStartIndex + info.Reel]);
        }

        /// <summary>Gives the cells that released holders left empty new holders with the features, in order.</summary>
        public virtual Task RefillAsync(IList<TFeatureItem> features)
        {
            for (var cell = 0; cell < FeatureQueue.Items.Count; cell++)
            {
                if (FeatureQueue.Items[cell] == null)
                {
                    var holder = GetHolder(cell);
                    EnqueueHolder(holder, cell);
                    holder.ChangeFeature(cell < features.Count ? features[cell] : default(TFeatureItem));
                }
            }

            return Task.CompletedTask;
        }

        public virtual void Release(IRandomFeatureHolder<TFeatureItem> holder)
        {
            var cell = FeatureQueue.Items.IndexOf(holder);
            if (cell >= 0)
            {
                FeatureQueue.Items[cell] = null;
            }

            holder.ChangeFeature(default(TFeatureItem));
            _freeHolders.Push(holder);
        }

        private void PlaySound(string soundName)
        {
            _panel.FindById(soundName).PostStateMachineEvent("play");
        }
    }
}
