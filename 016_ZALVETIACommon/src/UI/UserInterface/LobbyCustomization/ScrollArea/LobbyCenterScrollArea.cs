using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.ScrollArea
{
    /// <summary>
    /// A lobby row that scrolls sideways: it takes the row's holder's place in the scene and holds
    /// the holder as its content, as wide as the holder's laid-out machines, in a viewport of the
    /// screen's width. Machines stand in the holder as Game{slotId} nodes; once their positions are
    /// worked out, each one that scrolls into the viewport is reported as viewed, once.
    /// </summary>
    public class LobbyCenterScrollArea : ScrollAreaNode, ILobbyScrollArea
    {
        private const string MachinePrefix = "Game";

        protected readonly LinearLayoutGroupNode Holder;
        private readonly Dictionary<int, float> _slotPositions = new Dictionary<int, float>();
        private readonly HashSet<int> _viewed = new HashSet<int>();
        private int _viewportWidth;

        public event Action<SlotViewedModel> SlotViewed;

        public LobbyCenterScrollArea(Game game, Size contentSize, LinearLayoutGroupNode holder, int viewportWidth)
            : base(game, contentSize)
        {
            Holder = holder;
            _viewportWidth = viewportWidth;
            if (holder.Parent is ContainerNode parent)
            {
                parent.RemoveChild(holder, ComponentRemoveMode.Remove);
                parent.AddChild(this);
            }
            AddContent(holder);
            Scroll += OnScrolled;
        }

        public void OnChangeScreenRatio(int viewportWidth)
        {
            _viewportWidth = viewportWidth;
            CalculateScrollArea();
        }

        /// <summary>
        /// Lays the holder's machines out and sizes the content to them.
        /// </summary>
        public void CalculateScrollArea()
        {
            Holder.UpdateLayout();
            Holder.CalculateBounds(BoundsCalculateOption.None);
            ContentSize = new Size(Holder.BoundingRect.Width, Holder.BoundingRect.Height);
            ViewportSize = new Size(_viewportWidth, Holder.BoundingRect.Height);
        }

        public void ScrollToMachine(int slotId)
        {
            if (_slotPositions.Count == 0)
            {
                CalculatePositions();
            }
            if (_slotPositions.TryGetValue(slotId, out float x))
            {
                ScrollTo(new Vector2D(Math.Max(0, Math.Min(x, ContentSize.Width - ViewportSize.Width)), 0));
            }
        }

        /// <summary>
        /// Works out where each machine of the holder stands in the row, and reports those in view.
        /// </summary>
        protected void CalculatePositions()
        {
            _slotPositions.Clear();
            Collect(Holder, Holder.TransformModel.Position.X);
            OnScrolled(ContentOffset);
        }

        private void Collect(AbstractNode node, float x)
        {
            foreach (var child in node.Children)
            {
                float left = x + child.TransformModel.Position.X;
                if (child.Id != null && child.Id.StartsWith(MachinePrefix, StringComparison.Ordinal)
                    && int.TryParse(child.Id.Substring(MachinePrefix.Length), out int slotId))
                {
                    _slotPositions[slotId] = left;
                }
                else
                {
                    Collect(child, left);
                }
            }
        }

        private void OnScrolled(Vector2D offset)
        {
            foreach (var slot in _slotPositions)
            {
                if (slot.Value >= offset.X && slot.Value < offset.X + _viewportWidth && _viewed.Add(slot.Key))
                {
                    SlotViewed?.Invoke(new SlotViewedModel(slot.Key, Holder.Id));
                }
            }
        }

        /// <summary>
        /// The lobby disposes its rows itself: a disposed row leaves the scene (in its holder's place), which
        /// then does not dispose it again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Parent is ContainerNode parent)
            {
                parent.RemoveChild(this, ComponentRemoveMode.Remove);
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The spotlight row: groups of machines.
    /// </summary>
    public class SpotlightScrollArea : LobbyCenterScrollArea
    {
        public SpotlightScrollArea(Game game, Size contentSize, LinearLayoutGroupNode holder, int viewportWidth)
            : base(game, contentSize, holder, viewportWidth)
        {
        }

        public void CalculateGroupsPositions() => CalculatePositions();
    }

    /// <summary>
    /// The row of all the machines.
    /// </summary>
    public class AllSlotsScrollArea : LobbyCenterScrollArea, IScrollAreaWithPagination
    {
        public AllSlotsScrollArea(Game game, Size contentSize, LinearLayoutGroupNode holder, int viewportWidth)
            : base(game, contentSize, holder, viewportWidth)
        {
        }

        public void CalculateSlotsPositions() => CalculatePositions();
    }
}
