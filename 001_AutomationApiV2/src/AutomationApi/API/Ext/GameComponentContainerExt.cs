using AutomationApi.Navigator.Container;
using Evtero;

namespace AutomationApi.API.Ext
{
    public static class GameComponentContainerExt
    {
        /// <summary>
        /// The planes of the nearest projection, the container's own or its closest parent's; the
        /// game's default projection at the root. Empty when none is found.
        /// </summary>
        public static RectangleF GetCoordinateSystem(this IGameComponentContainer container)
        {
            for (var current = container; current != null; current = current.Parent)
            {
                var projection = current.GetProjectionState();
                if (projection != null)
                    return projection.Description.Planes;
            }

            return RectangleF.Empty;
        }

        /// <summary>
        /// Visible on screen: the container and all its parents are visible, its bounds have an area
        /// and lie partly inside the coordinate system and inside the bounds of every container on
        /// the way up that clips what it draws.
        /// </summary>
        public static bool IsVisibleOnScreen(this IGameComponentContainer container, RectangleF coordinateSystem)
        {
            var bounds = container.GetCornerPoints();

            if (RectangleF.IsValueEmpty(in bounds) || !RectangleF.Intersects(in bounds, in coordinateSystem))
                return false;

            for (var current = container; current != null; current = current.Parent)
            {
                if (!current.IsVisible())
                    return false;

                if (current != container && current.RasterizerContext != null)
                {
                    var clip = current.GetCornerPoints();
                    if (!RectangleF.Intersects(in bounds, in clip))
                        return false;
                }
            }

            return true;
        }
    }
}
