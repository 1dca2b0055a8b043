using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.MVC;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace Slots.Common.Scene
{
    /// <summary>
    /// A control shown as one cell of a scroll view: its view is the control itself and its size
    /// is that of its bounds.
    /// </summary>
    public class ScrollItemUiControl : UiControl, IScrollItem
    {
        private readonly GameComponent[] _views;

        public ScrollItemUiControl(AbstractNode root)
            : base(root)
        {
            _views = new GameComponent[] { this };
        }

        public IReadOnlyList<GameComponent> Views => _views;

        public virtual Size ItemSize => new Size(BoundingRect.Width, BoundingRect.Height);
    }
}
