/*
 * Badge sizes, each tagged with a Value attribute string from Evtero.Ext.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon
{
    public enum SpecialItemBadgeSize
    {
        [Value("Small")] Small,
        [Value("")] Regular,
        [Value("Big")] Big
    }
}
