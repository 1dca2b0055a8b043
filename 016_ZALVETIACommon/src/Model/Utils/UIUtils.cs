using Evtero;
using Evtero.MVC;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;

namespace ZALVETIA.Common.Model.Utils
{
    /// <summary>
    /// Builds a scrolling list that fills a place holder's bounds, its width shared out evenly
    /// between the columns and each row as high as its cell.
    /// </summary>
    public static class UIUtils
    {
        public static TableNode CreateList(IDataViewBinding binding, Rectangle placeRect, int columns)
        {
            return new TableNode(null, binding, 0)
            {
                BoundingRect = new Rectangle(0, 0, placeRect.Width, placeRect.Height),
                DefaultColumnWidth = placeRect.Width / columns,
                DefaultRowResizeMode = ResizeMode.Automatic
            };
        }
    }
}
