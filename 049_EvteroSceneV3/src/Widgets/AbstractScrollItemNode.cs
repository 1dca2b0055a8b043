/*
 * Keeps views only for the items the subclass reports as visible, so a long data model needs just
 * a screenful of nodes. UpdateContent walks VisibleIndexes and reuses the matching contexts from
 * _currentList. It asks the binding for any missing ones and gives leftover contexts back to the
 * binding's cache. Two linked lists serve as a double buffer that is swapped after each pass.
 * Subclasses supply the geometry through abstract methods, and BeginUpdateContent/EndUpdateContent
 * bracket every content or size change. Scrolling, viewport resizing, size-mode, binding and model
 * changes all trigger a pass, and a whole-model change flushes every context first, while a ranged
 * data change refreshes or drops only the affected ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.MVC;
using Index = Evtero.MVC.Index;

namespace Evtero.Scene.V3.Widgets
{
    /// <summary>
    ///  A node that can support a scroll field
    /// </summary>
    public abstract class AbstractScrollItemNode : ScrollAreaNode
    {
        /// <summary>
        /// Raised when an index is touched
        /// </summary>
        public event Action<Index> IndexTouch;

        /// <summary>
        /// Raised when an index is released (touch up)
        /// </summary>
        public event Action<Index> IndexTouchUp;

        /// <summary>
        /// Binding is assigned through its property so ItemSizeChanged is hooked, and no flush or
        /// refresh happens because no old binding exists and the node is not yet initialized.
        /// </summary>
        protected AbstractScrollItemNode(Game game, IDataViewBinding binding, int capacity = 0)
            : base(game, Size.Empty, capacity)
        {
            Binding = binding;
            _currentList = new LinkedList<ScrollItemContext>();
            _tempList = new LinkedList<ScrollItemContext>();
            // Every scroll reruns the visible-item pass with repositioning, since offsets change
            // the visual rects.
            Scroll += (offset) => { UpdateContent(true); };
        }

        #region Properties

        /// <summary>
        /// Returns the live list object; after the next UpdateContent swap a held reference points
        /// at the scratch list instead.
        /// </summary>
        public IReadOnlyCollection<ScrollItemContext> CurrentVisibleItems
        {
            get { return _currentList; }
        }

        protected IDataModel Model;

        #endregion Properties

        #region Other Public Methods

        /// <summary>
        /// UpdateContent places each item's views at the X and Y of the VisualRect returned here.
        /// </summary>
        public abstract IReadOnlyList<VisualIndex> VisibleIndexes();

        /// <summary>
        /// returns the rectangle covered by index
        /// </summary>
        /// <param name="index">an index in the current searchable area</param>
        /// <returns>the visual rectangle covered by the index</returns>
        public abstract RectangleF VisualRect(Index index);

        #endregion Other Public Methods

        #region Overriden Methods

        /// <summary>
        /// Geometry must be computed before content, because VisibleIndexes depends on it.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            Binding?.Initialize();
            UpdateGeometry();
            UpdateContent(true);
        }

        /// <summary>
        /// Unlike OnInitialize, the binding, geometry and content are set up before the base
        /// initializes.
        /// </summary>
        protected override Task OnInitializeAsync()
        {
            Binding?.Initialize();
            UpdateGeometry();
            UpdateContent(true);
            return base.OnInitializeAsync();
        }

        /// <summary>
        /// Contexts are flushed back to the cache while the binding is still initialized.
        /// </summary>
        protected override void OnDeinitialize()
        {
            FlushCache();
            Binding?.Deinitialize();
            base.OnDeinitialize();
        }

        /// <summary>
        /// A new viewport size changes which indexes are visible, so content is recomputed with new
        /// positions.
        /// </summary>
        protected override void ViewPortChanging(in Size size)
        {
            base.ViewPortChanging(in size);
            UpdateContent(true);
        }

        #endregion Overriden Methods

        #region Content Updates

        private LinkedList<ScrollItemContext> _currentList;
        private LinkedList<ScrollItemContext> _tempList;

        /// <summary>
        /// Null items are ignored, and each view is hard-cast to AbstractNode, so a view of another
        /// type throws.
        /// </summary>
        public void AddContent(IScrollItem itemView)
        {
            if (itemView != null)
            {
                for (int i = 0; i < itemView.Views.Count; i++)
                {
                    ContentView.AddChild((AbstractNode)itemView.Views[i]);
                }
            }
        }

        public void RemoveContent(IScrollItem itemView, ComponentRemoveMode mode)
        {
            if (itemView != null)
            {
                for (int i = 0; i < itemView.Views.Count; i++)
                {
                    ContentView.RemoveChild((AbstractNode)itemView.Views[i], mode);
                }
            }
        }

        /// <summary>
        /// Assigning this field directly skips the refresh that the property setter performs.
        /// </summary>
        protected SizeMode sizeMode;
        public SizeMode SizeMode
        {
            get { return sizeMode; }
            // Refreshes only on an actual change and only after initialization.
            set
            {
                if (sizeMode != value)
                {
                    sizeMode = value;
                    if (IsInitialized)
                    {
                        UpdateGeometry();
                        UpdateContent(true);
                    }
                }
            }
        }

        /// <summary>
        /// The setter moves the DataChanged subscription and always calls OnModelChanged, so even
        /// reassigning the same model forces a full rebuild once initialized.
        /// </summary>
        public virtual IDataModel DataModel
        {
            get
            {
                return Model;
            }
            set
            {
                if (Model != null)
                {
                    Model.DataChanged -= OnModelChanged;
                }
                Model = value;
                if (Model != null)
                {
                    Model.DataChanged += OnModelChanged;
                }
                OnModelChanged();
            }
        }

        private IDataViewBinding _binding;

        /// <summary>
        /// The flush runs before _binding is replaced, so current contexts go back to the old
        /// binding's cache.
        /// </summary>
        public IDataViewBinding Binding
        {
            get
            {
                return _binding;
            }
            set
            {
                if (_binding != null)
                {
                    FlushCache();
                    _binding.ItemSizeChanged -= OnObjectSizeChanged;
                }
                _binding = value;
                if (_binding != null)
                {
                    _binding.ItemSizeChanged += OnObjectSizeChanged;
                }
                OnBindingChanged();
            }
        }

        /// <summary>
        /// Example: with current items 3, 4, 5 and visible 4, 5, 6, items 4 and 5 move to the temp
        /// list and 6 is created. Item 3 stays behind and is flushed to the cache, and the swap
        /// leaves 4, 5, 6 as current. Each index is found by a linear search of the current list.
        /// </summary>
        protected void UpdateContent(bool setNewPositions)
        {
            if (DataModel != null && Binding != null)
            {
                BeginUpdateContent();
                var visibleItems = VisibleIndexes();
                for (int i = 0, count = visibleItems.Count; i < count; ++i)
                {
                    var index = visibleItems[i];
                    LinkedListNode<ScrollItemContext> contextNode = null;
                    // try to find the in the current list
                    for (contextNode = _currentList.First; contextNode != null; contextNode = contextNode.Next)
                    {
                        if (contextNode.Value.Index == index.Index)
                        {

                            break;
                        }
                    }

                    ScrollItemContext context;
                    // does it exist??? if not try to find a view
                    if (contextNode == null)
                    {
                        var modelIndex = index.Index;

                        // A context whose ScrollItem is null is still tracked in the list but adds
                        // no views.
                        context = Binding.CreateItemContext(modelIndex, DataModel.Data(modelIndex));
                        if (context.ScrollItem != null)
                        {
                            context.SetOrder(Model.OrderRole(modelIndex));

                            for (int k = 0, kCount = context.ScrollItem.Views.Count; k < kCount; ++k)
                            {
                                ((AbstractNode)context.ScrollItem.Views[k]).TransformModel.Position = new Vector2D(index.VisualRect.X, index.VisualRect.Y);
                            }

                            // In Auto mode the item's own size is reported to the subclass before
                            // its views are added.
                            if (sizeMode == SizeMode.Auto)
                            {
                                var auto = context.ScrollItem.ItemSize;
                                SetContentSize(auto, modelIndex);
                            }
                            AddContent(context.ScrollItem);
                        }
                    }
                    else
                    {
                        context = contextNode.Value;
                        // update position
                        if (context.ScrollItem != null && setNewPositions)
                        {
                            for (int k = 0, kCount = context.ScrollItem.Views.Count; k < kCount; ++k)
                            {
                                ((AbstractNode)context.ScrollItem.Views[k]).TransformModel.Position = new Vector2D(index.VisualRect.X, index.VisualRect.Y);
                            }
                        }
                        // Taking matched nodes out leaves exactly the no-longer-visible contexts
                        // behind for FlushCache.
                        _currentList.Remove(contextNode);
                    }
                    _tempList.AddLast(context);
                }

                // Releases the views of items that scrolled out and caches their contexts.
                FlushCache();

                // swap  the two lists
                LinkedList<ScrollItemContext> tempList = _tempList;
                // The emptied old list becomes the next scratch list, so no list is allocated per
                // pass.
                _tempList = _currentList;
                _currentList = tempList;

                EndUpdateContent();
            }
        }

        protected abstract void BeginUpdateContent();

        protected abstract void EndUpdateContent();

        protected abstract void UpdateGeometry();

        protected abstract void SetContentSize(Size size, Index index);

        /// <summary>
        /// Only items currently on screen are resized; a size change for an item not in the list is
        /// ignored. Contexts without a scroll item are skipped.
        /// </summary>
        protected void OnObjectSizeChanged(IScrollItem so, Size size)
        {
            LinkedListNode<ScrollItemContext> contextNode = null;
            for (contextNode = _currentList.First; contextNode != null; contextNode = contextNode.Next)
            {
                if (contextNode.Value.ScrollItem != null && contextNode.Value.ScrollItem.Equals(so))
                {
                    BeginUpdateContent();
                    SetContentSize(size, contextNode.Value.Index);
                    EndUpdateContent();
                    break;
                }
            }
        }

        /// <summary>
        /// Runs only when initialized and both corners are valid indexes of this DataModel. A
        /// context is affected when its row and column fall inside the inclusive rectangle. For
        /// example, with corners (row 2, col 0) and (row 4, col 1), row 3 col 1 is affected and row
        /// 5 is not. Affected items are updated in place through Binding.SetData; if that fails or
        /// there is no view, the context is cached and its views are released. The pass then
        /// recreates whatever is still visible.
        /// </summary>
        protected virtual void OnModelChanged(Index leftTop, Index rightBottom, int role)
        {
            if (IsInitialized && leftTop.IsValid && rightBottom.IsValid && leftTop.Model == rightBottom.Model && leftTop.Model == DataModel)
            {
                // only the data was updated
                // we could update the data but for now we remove the contexts

                // update the data

                LinkedListNode<ScrollItemContext> contextNode = null;

                // Removals are collected and done after the walk, because a node removed from a
                // LinkedList no longer links to its Next and would end the loop.
                var list = new List<LinkedListNode<ScrollItemContext>>();

                for (contextNode = _currentList.First; contextNode != null; contextNode = contextNode.Next)
                {
                    var ind = contextNode.Value.Index;
                    var context = contextNode.Value;
                    var view = context.ScrollItem;

                    if (ind.Column >= leftTop.Column && ind.Column <= rightBottom.Column && ind.Row >= leftTop.Row && ind.Row <= rightBottom.Row)
                    {
                        if (view == null || !Binding.SetData(ind, view, DataModel.Data(ind), role))
                        {
                            Binding.CacheItemContext(context);
                            RemoveContent(view, ComponentRemoveMode.Release);
                            list.Add(contextNode);
                        }
                        else if (sizeMode == SizeMode.Auto)
                        {
                            var auto = view.ItemSize;
                            SetContentSize(auto, ind);
                        }
                    }
                }

                for (int i = 0, count = list.Count; i < count; ++i)
                {
                    _currentList.Remove(list[i]);
                }

                UpdateContent(false);
            }
        }

        #endregion Content Updates

        #region Events

        /// <summary>
        /// Subclasses call these to raise the touch events; nothing is raised without subscribers.
        /// </summary>
        protected virtual void DoIndexTouch(Index index)
        {
            if (IndexTouch != null)
            {
                IndexTouch(index);
            }
        }

        protected virtual void DoIndexTouchUp(Index index)
        {
            if (IndexTouchUp != null)
            {
                IndexTouchUp(index);
            }
        }

        protected virtual void OnBindingChanged()
        {
            if (IsInitialized)
            {
                UpdateGeometry();
                UpdateContent(true);
            }
        }

        /// <summary>
        /// All contexts are flushed first, because they were built from the previous model's data.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            if (IsInitialized)
            {
                FlushCache();
                UpdateGeometry();
                UpdateContent(true);
            }
        }

        /// <summary>
        /// Calls Binding unconditionally, so it relies on contexts only being added while a binding
        /// is set; with an empty list a null binding is never touched.
        /// </summary>
        private void FlushCache()
        {
            LinkedListNode<ScrollItemContext> contextNode = null;
            for (contextNode = _currentList.First; contextNode != null; contextNode = contextNode.Next)
            {
                var context = contextNode.Value;
                RemoveContent(context.ScrollItem, ComponentRemoveMode.Release);
                Binding.CacheItemContext(context);
            }
            _currentList.Clear();
        }

        #endregion Events

        #region IDisposable Members

        /// <summary>
        /// Disposing also disposes the binding, so the node owns the binding it was given.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Model != null)
                {
                    Model.DataChanged -= OnModelChanged;
                }
                _binding?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable Members
    }
}
