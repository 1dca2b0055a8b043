/*
 * Scene node that wraps a LayoutGroup and exposes its settings as named properties. A static
 * PropertyMap is filled once when the class initializes. Each entry pairs a name with a setter, a
 * getter and, for some, a default. The base node's registrations follow. The constructor builds
 * the group from a strategy, hands it to the base and keeps a typed reference to it.
 */
using Evtero.Layouts;
using Evtero.Layouts.Elements;
using Evtero.Layouts.Segments;
using Evtero.Utils;
using Evtero.Components;

namespace Evtero.Scene.V3.Layout
{
    public class LayoutGroupNode : AbstractLayoutGroupNode
    {
        /// <summary>
        /// Same object as AbstractLayoutGroup, cast once in the constructor so the property
        /// accessors need no cast.
        /// </summary>
        public readonly LayoutGroup LayoutGroup;

        /// <summary>
        /// Shared by every instance; GetPropertyMap returns it so lookups resolve against this
        /// class's registrations.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Alignment travels as an int and is cast to SegmentAlignMode on set; the default 0 is
            // the enum's zero value.
            map.Register(
                "HLayoutAlign",
                (LayoutGroupNode o, int v) => o.LayoutGroup.HorizontalAlign = (SegmentAlignMode)v,
                (LayoutGroupNode o) => (int)o.LayoutGroup.HorizontalAlign,
                0);
            map.Register(
                "VLayoutAlign",
                (LayoutGroupNode o, int v) => o.LayoutGroup.VerticalAlign = (SegmentAlignMode)v,
                (LayoutGroupNode o) => (int)o.LayoutGroup.VerticalAlign,
                0);
            map.Register(
                "Padding",
                (LayoutGroupNode o, Rectangle v) => o.LayoutGroup.Padding = v,
                (LayoutGroupNode o) => o.LayoutGroup.Padding);
            map.Register(
                "Spacing",
                (LayoutGroupNode o, Size v) => o.LayoutGroup.Spacing = v,
                (LayoutGroupNode o) => o.LayoutGroup.Spacing);
            // Defaults to int.MaxValue on both axes.
            map.Register(
                "MaxSize",
                (LayoutGroupNode o, Size v) => o.LayoutGroup.MaxSize = v,
                (LayoutGroupNode o) => o.LayoutGroup.MaxSize,
                new Size(int.MaxValue, int.MaxValue));
            // The int picks an entry of the default strategy collection by index; reading it back
            // returns the strategy's IntType, not the index that was set.
            map.Register(
                "Strategy",
                (LayoutGroupNode o, int v) => o.LayoutGroup.Strategy = ((AbstractItemArray<Evtero.Layouts.Elements.AbstractStrategy>)Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection)[v],
                (LayoutGroupNode o) => o.LayoutGroup.Strategy.IntType,
                0);
            map.Register(
                "Ignore",
                (LayoutGroupNode o, bool v) => o.LayoutGroup.Ignore = v,
                (LayoutGroupNode o) => o.LayoutGroup.Ignore);
            // Base node properties are appended to the same map, which is returned.
            return AbstractNode.RegisterProperties(map);
        }

        public LayoutGroupNode(Game game, Evtero.Layouts.Elements.AbstractStrategy strategy, int capacity = 0) : base(
            game, new LayoutGroup(strategy), capacity)
        {
            // The cast matches the LayoutGroup that was created in the base constructor call
            // above.
            this.LayoutGroup = (LayoutGroup)this.AbstractLayoutGroup;
        }
    }
}
