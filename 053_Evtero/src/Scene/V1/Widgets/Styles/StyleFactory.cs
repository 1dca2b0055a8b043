/*
 * Builds a default Style for a widget by looking up its exact runtime type in a table of
 * constructors; Widget uses DefaultFactory when it is given no style.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene.V1.Widgets;
using System;
using System.Collections.Generic;

namespace Evtero.Scene.V1.Widgets.Styles
{
    public class StyleFactory : IStyleFactory
    {
        /// <summary>
        /// Public and not readonly, so a different factory can be assigned for widgets created
        /// afterwards.
        /// </summary>
        public static IStyleFactory DefaultFactory = new StyleFactory();

        private readonly Dictionary<Type, Func<RenderSupport, IContentManager, Style>> _dictionary;

        public StyleFactory()
        {
            _dictionary = new Dictionary<Type, Func<RenderSupport, IContentManager, Style>>();
            _dictionary.Add(typeof(Button), (g, m) => { return new ButtonStyle(g, m); });
            _dictionary.Add(typeof(CheckBox), (g, m) => { return new ButtonStyle(g, m); });
            _dictionary.Add(typeof(ProgressBar), (g, m) => { return new ProgressBarStyle(g, m); });
            _dictionary.Add(typeof(StackedButton), (g, m) => { return new ButtonStyle(g, m); });
            _dictionary.Add(typeof(StackedCheckBox), (g, m) => { return new ButtonStyle(g, m); });
        }

        public virtual Style GetStyle(Widget widget, IContentManager cm)
        {
            Style style = null;
            // The lookup is by exact type, so an unregistered subclass of Button gets null, not
            // ButtonStyle; each hit constructs a new style, and none is shared.
            if (_dictionary.ContainsKey(widget.GetType()))
            {
                style = _dictionary[widget.GetType()].Invoke(widget.RenderSupport, cm);
            }
            return style;
        }
    }
}
