using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons
{
    /// <summary>
    /// 提供 Respin 中的“粘性图标”数据。
    /// </summary>
    public interface ISlot455StickyIconsProvider
    {
        /// <summary>
        /// 获取全部粘性图标。
        /// </summary>
        IList<IconIndex> GetStickyIcons();

        /// <summary>
        /// 获取指定位置的粘性图标。
        /// </summary>
        IconIndex GetStickyIcon(int reelIndex, int lineIndex);

        /// <summary>
        /// 获取本轮新出现的粘性图标坐标列表。
        /// </summary>
        IEnumerable<Point> GetNewStickyIcons();
    }
}
