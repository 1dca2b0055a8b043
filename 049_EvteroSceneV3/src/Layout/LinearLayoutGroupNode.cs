/*
 * Scene node that wraps a LinearLayoutGroup and exposes its settings by name. Each axis has its
 * own strategy, padding, spacing and maximum size. Its static PropertyMap is filled once at class
 * initialization, with a setter, a getter and sometimes a default for each name. The map is then
 * passed on for the base node registrations. The Fill, Fit, Horizontal and Vertical subclasses
 * only choose the two starting strategies.
 */
using Evtero.Components;
using Evtero.Layouts;
using Evtero.Layouts.Segments;

namespace Evtero.Scene.V3.Layout
{
    public class LinearLayoutGroupNode : AbstractLayoutGroupNode
    {
        /// <summary>
        /// Typed view of AbstractLayoutGroup, set once in the constructor.
        /// </summary>
        public readonly LinearLayoutGroup LinearLayoutGroup;

        /// <summary>
        /// Shared by every instance; the subclasses in this namespace return it too, since they do
        /// not override GetPropertyMap.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Alignments travel as ints and are cast to SegmentAlignMode; the default 0 is the
            // enum's zero value.
            map.Register(
                "HLayoutAlign",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.HorizontalAlign = (SegmentAlignMode)v,
                (LinearLayoutGroupNode o) => (int)o.LinearLayoutGroup.HorizontalAlign,
                0);
            map.Register(
                "VLayoutAlign",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.VerticalAlign = (SegmentAlignMode)v,
                (LinearLayoutGroupNode o) => (int)o.LinearLayoutGroup.VerticalAlign,
                0);
            // The int picks an entry of the default strategy collection by index. For example, 2
            // selects the strategy HorizontalLayoutGroupNode uses horizontally. The getter returns
            // the strategy's IntType, not the stored index.
            map.Register(
                "HStrategy",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.HorizontalStrategy = StrategyCollection.DefaultStrategyCollection[v],
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.HorizontalStrategy.IntType,
                0);
            map.Register(
                "VStrategy",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.VerticalStrategy = StrategyCollection.DefaultStrategyCollection[v],
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.VerticalStrategy.IntType,
                0);
            // Padding per axis is a Size, while spacing and maximum size per axis are plain ints.
            map.Register(
                "HPadding",
                (LinearLayoutGroupNode o, Size v) => o.LinearLayoutGroup.HorizontalPadding = v,
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.HorizontalPadding);
            map.Register(
                "VPadding",
                (LinearLayoutGroupNode o, Size v) => o.LinearLayoutGroup.VerticalPadding = v,
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.VerticalPadding);
            map.Register(
                "HSpacing",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.HorizontalSpacing = v,
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.HorizontalSpacing);
            map.Register(
                "VSpacing",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.VerticalSpacing = v,
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.VerticalSpacing);
            // Defaults to int.MaxValue, as does VMaxSize below.
            map.Register(
                "HMaxSize",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.HorizontalMaxSize = v,
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.HorizontalMaxSize,
                int.MaxValue);
            map.Register(
                "VMaxSize",
                (LinearLayoutGroupNode o, int v) => o.LinearLayoutGroup.VerticalMaxSize = v,
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.VerticalMaxSize,
                int.MaxValue);
            map.Register(
                "Ignore",
                (LinearLayoutGroupNode o, bool v) => o.LinearLayoutGroup.Ignore = v,
                (LinearLayoutGroupNode o) => o.LinearLayoutGroup.Ignore);
            // Appends the base node properties to this map and returns it.
            return AbstractNode.RegisterProperties(map);
        }

        public LinearLayoutGroupNode(Game game, AbstractStrategy hStrategy, AbstractStrategy vStrategy, int capacity = 0)
            : base(game, new LinearLayoutGroup(hStrategy, vStrategy), capacity)
        {
            // The cast matches the LinearLayoutGroup built from hStrategy and vStrategy in the
            // base call above.
            this.LinearLayoutGroup = (LinearLayoutGroup)this.AbstractLayoutGroup;
        }
    }
}
