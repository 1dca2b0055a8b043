/*
 * Shows a data model's items inside a scroll area, creating item views only for the indexes the
 * subclass reports as visible. UpdateContent is the core pass: it reuses contexts already tracked,
 * asks Binding for new ones, positions their views and adds them to ContentView, then returns
 * every context that is no longer visible to the binding's cache. It runs on initialization, on
 * every Scroll, and when the size mode, binding or model changes; those change paths call
 * UpdateGeometry before it. Subclasses supply layout through VisibleIndexes, VisualRect and
 * SetContentSize, and bracket batches with BeginUpdateContent and EndUpdateContent.
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.MVC;
using Index = Evtero.MVC.Index;

namespace Evtero.Scene.V2.Widgets
{
    public abstract class AbstractScrollView : ScrollArea
    {
        #region DataView

        public event Action<Index> IndexTouch;

        public event Action<Index> IndexTouchUp;

        /// <summary>
        ///   <para>IDataModel is part of the MVC framework, it pushes data to the view.</para>
        /// </summary>
        protected IDataModel AbstractModel;

        #endregion

        #region AbstractScrollView

        /// <summary>
        /// The size mode of actual cells in the view.
        /// </summary>
        private SizeMode _sizeMode;

        /// <summary>
        /// List of the current position children indexes.
        /// </summary>
        private LinkedList<ScrollItemContext> _currentList;

        /// <summary>
        /// Temporary list for references swap.
        /// </summary>
        private LinkedList<ScrollItemContext> _tempList;
        /// <summary>
        /// Backing field for Binding; Dispose reads it directly to dispose the binding.
        /// </summary>
        private IDataViewBinding _binding;

        /// <summary>
        /// Calculates the list of visible children's indexes.
        /// </summary>
        public abstract List<VisualIndex> VisibleIndexes();

        /// <summary>
        /// Calculates children visual rectangle based on index.
        /// </summary>
        public abstract RectangleF VisualRect(Index index);

        /// <summary>
        /// Begin and End bracket every UpdateContent pass and the single SetContentSize call in
        /// OnObjectSizeChanged.
        /// </summary>
        protected abstract void BeginUpdateContent();

        protected abstract void EndUpdateContent();

        protected abstract void UpdateGeometry();

        /// <summary>
        /// Receives an item's measured size under SizeMode.AutoFitContent, and from
        /// OnObjectSizeChanged whenever the binding reports a resize, whatever the size mode.
        /// </summary>
        protected abstract void SetContentSize(Size size, Index index);

        protected AbstractScrollView(Game game, IDataViewBinding binding) : base(game, Size.Empty)
        {
            // Binding is assigned before the lists exist; its setter's flush step only runs when a
            // previous binding is set.
            Binding = binding;
            // _currentList holds the contexts whose views are in ContentView; _tempList stays
            // empty between passes and only collects the next pass before the two are swapped.
            _currentList = new LinkedList<ScrollItemContext>();
            _tempList = new LinkedList<ScrollItemContext>();
            // Every scroll rebuilds the visible set and repositions reused views, so any scroll
            // offset costs one full UpdateContent pass.
            Scroll += offset => UpdateContent(true);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The binding is initialized before the first content pass asks it for item contexts.
            if (Binding != null)
                Binding.Initialize();
            UpdateGeometry();
            UpdateContent(true);
        }

        protected override void OnDeinitialize()
        {
            // Returns every tracked context to the binding's cache before the binding is
            // deinitialized.
            FlushCache();
            if (Binding != null)
                Binding.Deinitialize();
            base.OnDeinitialize();
        }


        /// <summary>
        /// Registers the specified itemView as the content of this ScrollView.
        /// The itemView will be added to ContentView for rendering and composing.
        /// </summary>
        public void AddContent(IScrollItem itemView)
        {
            // A null item adds nothing; each view is cast to SceneObject, so every view an item
            // exposes must be one.
            if (itemView != null)
            {
                for (int i = 0; i < itemView.Views.Count; i++)
                {
                    ContentView.AddChild((SceneObject)itemView.Views[i]);
                }
            }
        }

        /// <summary>
        /// Unregisters the specified itemView from the content of this ScrollView.
        /// The itemView will be removed from ContentView.
        /// </summary>
        public void RemoveContent(IScrollItem itemView, ComponentRemoveMode mode)
        {
            if (itemView != null)
            {
                for (int i = 0; i < itemView.Views.Count; i++)
                {
                    ContentView.RemoveChild((SceneObject)itemView.Views[i], mode);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size mode of actual cells in the view.
        /// </summary>
        /// <remarks>
        /// The size mode of cells affects the scroll view, so change this property only when necessary.
        /// </remarks>
        public SizeMode SizeMode
        {
            get { return _sizeMode; }
            set
            {
                // Setting the same mode does nothing; a new mode rebuilds geometry and content,
                // but only once initialized, because OnInitialize does both anyway.
                if (_sizeMode != value)
                {
                    _sizeMode = value;
                    if (IsInitialized)
                    {
                        UpdateGeometry();
                        UpdateContent(true);
                    }
                }
            }
        }

        /// <summary>
        ///   <para>DataModel is one part of MVC framework.</para>
        ///   <para>This is the binding data source you can dynamically change it.</para>
        /// </summary>
        public virtual IDataModel DataModel
        {
            get { return AbstractModel; }
            set
            {
                // Unsubscribing first stops the old model from driving this view; assigning the
                // same model leaves exactly one subscription.
                if (AbstractModel != null)
                    AbstractModel.DataChanged -= OnModelChanged;
                AbstractModel = value;
                if (AbstractModel != null)
                    AbstractModel.DataChanged += OnModelChanged;
                // Runs even for a null model: once initialized it flushes every item, and
                // UpdateContent then does nothing because DataModel is null.
                OnModelChanged();
            }
        }

        /// <summary>
        ///   <para>ViewBinding is one part of MVC framework.</para>
        ///   <para>It creates and updates the item views from the data model.</para>
        /// </summary>
        public IDataViewBinding Binding
        {
            get { return _binding; }
            set
            {
                if (_binding != null)
                {
                    // Flushing before _binding is replaced hands the old contexts back to the
                    // binding that created them, since FlushCache caches through Binding.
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

        protected void UpdateContent(bool setNewPositions)
        {
            if (DataModel != null && Binding != null)
            {
                BeginUpdateContent();
                List<VisualIndex> indexes = VisibleIndexes();
                for (int i = 0, n = indexes.Count; i < n; i++)
                {
                    VisualIndex visualIndex = indexes[i];
                    LinkedListNode<ScrollItemContext> listNode = null;
                    // Linear search for a context already showing this index; with v visible
                    // indexes and c tracked contexts a pass makes up to v×c comparisons.
                    listNode = _currentList.First;
                    while (listNode != null)
                    {
                        if (listNode.Value.Index == visualIndex.Index)
                            break;
                        listNode = listNode.Next;
                    }
                    ScrollItemContext itemContext;
                    // New index: the binding builds a context from the model's data; a context
                    // with a null ScrollItem is still tracked, but nothing is added to the view.
                    if (listNode == null)
                    {
                        Index itemIndex = visualIndex.Index;
                        itemContext = Binding.CreateItemContext(itemIndex, DataModel.Data(itemIndex));
                        if (itemContext.ScrollItem != null)
                        {
                            itemContext.SetOrder(AbstractModel.OrderRole(itemIndex));
                            //Set position before adding to the selected view,
                            //in order to calculate SizeMode.AutoFitContent correctly.
                            IReadOnlyList<GameComponent> views = itemContext.ScrollItem.Views;
                            for (var j = 0; j < views.Count; j++)
                            {
                                ((SceneObject)views[j]).TransformModel.Position = new Vector2D(visualIndex.VisualRect.X, visualIndex.VisualRect.Y);
                            }

                            // Under AutoFitContent the cell size comes from the item itself and is
                            // reported before its views are added.
                            if (_sizeMode == SizeMode.AutoFitContent)
                            {
                                Size contentSize = itemContext.ScrollItem.ItemSize;
                                SetContentSize(contentSize, itemIndex);
                            }
                            AddContent(itemContext.ScrollItem);
                        }
                    }
                    else
                    {
                        itemContext = listNode.Value;
                        // Reused views move only when setNewPositions is true; OnModelChanged
                        // passes false, so views updated in place keep their positions.
                        if (itemContext.ScrollItem != null && setNewPositions)
                        {
                            IReadOnlyList<GameComponent> views = itemContext.ScrollItem.Views;
                            for (var j = 0; j < views.Count; j++)
                            {
                                ((SceneObject)views[j]).TransformModel.Position = new Vector2D(visualIndex.VisualRect.X, visualIndex.VisualRect.Y);
                            }
                        }
                        // Taking the node out of _currentList marks it as still visible; whatever
                        // remains there afterwards is stale.
                        _currentList.Remove(listNode);
                    }
                    // Each visible index, including one without an item, lands in _tempList in
                    // VisibleIndexes order.
                    _tempList.AddLast(itemContext);
                }

                // Contexts still in _currentList have left the view and are flushed: with items
                // 3–7 shown and 5–9 now visible, 5, 6 and 7 were reused, 8 and 9 created, and 3
                // and 4 are cached here.
                FlushCache();

                //Exchange current and temp
                LinkedList<ScrollItemContext> temp = _tempList;
                // After the swap _currentList holds this pass's contexts and _tempList the list
                // FlushCache just emptied, ready for the next pass.
                _tempList = _currentList;
                _currentList = temp;

                EndUpdateContent();
            }
        }

        protected void OnObjectSizeChanged(IScrollItem so, Size size)
        {
            // Finds the tracked context showing the resized item and reports the new size for its
            // index; an untracked item is ignored and only the first match is used.
            LinkedListNode<ScrollItemContext> listNode = null;
            listNode = _currentList.First;
            while (listNode != null)
            {
                // A tracked context with no item is skipped.
                if (listNode.Value.ScrollItem != null && listNode.Value.ScrollItem.Equals(so))
                {
                    BeginUpdateContent();
                    SetContentSize(size, listNode.Value.Index);
                    EndUpdateContent();
                    break;
                }
                listNode = listNode.Next;
            }
        }

        protected virtual void OnModelChanged(Index leftTop, Index rightBottom, Int32 role)
        {
            // Acts only on a valid range from this view's own model and only after initialization.
            if (IsInitialized && leftTop.IsValid && rightBottom.IsValid &&
                ReferenceEquals(leftTop.Model, rightBottom.Model) && ReferenceEquals(leftTop.Model, DataModel))
            {
                LinkedListNode<ScrollItemContext> listNode = null;
                // Failing nodes are removed after the walk, because removing a node from a
                // LinkedList clears its Next link and would end the loop early.
                List<LinkedListNode<ScrollItemContext>> nodesToRemove = new List<LinkedListNode<ScrollItemContext>>();
                listNode = _currentList.First;
                while (listNode != null)
                {
                    // Inclusive range test: with leftTop at row 2, column 0 and rightBottom at row
                    // 4, column 1, an item at row 3, column 1 is refreshed and one at row 5 is
                    // not.
                    Index index = listNode.Value.Index;
                    ScrollItemContext itemContext = listNode.Value;
                    IScrollItem scrollItem = itemContext.ScrollItem;
                    //check for range
                    if (index.Column >= leftTop.Column && index.Column <= rightBottom.Column && index.Row >= leftTop.Row && index.Row <= rightBottom.Row)
                    {
                        // When there is no item, or the binding cannot update it in place, the
                        // context is cached and its views removed so the next pass builds a fresh
                        // one.
                        if (scrollItem == null || !Binding.SetData(index, scrollItem, DataModel.Data(index), role))//update scrollItem according the dataModel.
                        {
                            Binding.CacheItemContext(itemContext);
                            RemoveContent(scrollItem, ComponentRemoveMode.RemoveCache);
                            nodesToRemove.Add(listNode);
                        }
                        else if (_sizeMode == SizeMode.AutoFitContent)
                        {
                            Size contentSize = scrollItem.ItemSize;
                            SetContentSize(contentSize, index);
                        }
                    }
                    listNode = listNode.Next;
                }
                for (int i = 0, n = nodesToRemove.Count; i < n; i++)
                {
                    _currentList.Remove(nodesToRemove[i]);
                }

                // Recreates removed items that are still visible without moving the views that
                // were updated in place.
                UpdateContent(false);
            }
        }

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

        #endregion

        #region Protected Methods

        protected virtual void OnBindingChanged()
        {
            if (IsInitialized)
            {
                UpdateGeometry();
                UpdateContent(true);
            }
        }

        /// <summary>
        /// Unlike OnBindingChanged, this flushes every tracked item first, because their contexts
        /// were built from the previous data.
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

        #endregion

        #region Private Methods
        private void FlushCache()
        {
            LinkedListNode<ScrollItemContext> listNode = null;
            listNode = _currentList.First;
            while (listNode != null)
            {
                ScrollItemContext itemContext = listNode.Value;
                RemoveContent(itemContext.ScrollItem,ComponentRemoveMode.RemoveCache);
                // Views leave ContentView before their context goes back to the binding.
                Binding.CacheItemContext(itemContext);
                listNode = listNode.Next;
            }
            _currentList.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing unsubscribes from the model and disposes the binding; flushing tracked
                // items happens in OnDeinitialize.
                if (AbstractModel != null)
                    AbstractModel.DataChanged -= OnModelChanged;
                if (_binding != null)
                    _binding.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

    }
}
