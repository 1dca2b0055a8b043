/*
 * Base for clickable widgets that maps a boolean "Down" property onto Checked in a shared property
 * map and raises Clicked whenever DoClick is called.
 */
using System;
using Evtero.Utils;
using Evtero.Tools;

namespace Evtero.Scene.V3.Widgets
{
    public abstract class AbstractButtonNode : WidgetNode
    {
        public static readonly Evtero.Components.PropertyMap PropertyMap = 
            RegisterProperties(new Evtero.Components.PropertyMap());

        protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
        {
            map.Register<AbstractButtonNode, bool>("Down",
                (o, v) => o.Checked = v,
                o => o.Checked,
                false);

            // The map is handed on to the base registration after "Down" is added, and its result
            // is returned.
            return WidgetNode.RegisterProperties(map);
        }

        public override Evtero.Components.PropertyMap GetPropertyMap() => PropertyMap;

        protected AbstractButtonNode(Game game, int capacity = 0) 
            : base(game, capacity) { }

        public event System.Action Clicked;

        public void DoClick()
        {
            // With no subscribers this does nothing.
            Clicked?.Invoke();
        }
    }
}
