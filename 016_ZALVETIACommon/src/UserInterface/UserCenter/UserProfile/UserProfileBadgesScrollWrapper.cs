using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// The badge pages side by side in a scroll area of their holder's size, placed in the holder; a content height of
    /// 0 is the holder's.
    /// </summary>
    public class UserProfileBadgesScrollWrapper : IDisposable
    {
        private readonly WidgetNode _holder;

        public ScrollAreaNode ScrollArea { get; }

        public UserProfileBadgesScrollWrapper(IReadOnlyList<BadgesPage> pages, WidgetNode holder, Game game, Size contentSize,
            UserProfileTabContentUiControl owner)
        {
            _holder = holder;
            var viewport = holder.BoundingRect.Size();
            ScrollArea = new ScrollAreaNode(game, new Size(contentSize.Width, contentSize.Height > 0 ? contentSize.Height : viewport.Height))
            {
                BoundingRect = new Rectangle(viewport)
            };
            var x = 0;
            foreach (var page in pages)
            {
                page.TransformModel.Position = new Vector2D(x, 0);
                x += page.BoundingRect.Width;
                ScrollArea.AddContent(page);
            }
            holder.AddChild(ScrollArea);
        }

        public void Dispose()
        {
            _holder.RemoveChild(ScrollArea);
        }
    }
}
