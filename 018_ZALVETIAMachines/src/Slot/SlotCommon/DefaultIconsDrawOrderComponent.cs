/*
 * Installs a DefaultIconsComparer on each icon renderer the environment has, so the listed upper
 * icons are drawn after the rest. Load must run before Initialize, because Initialize reads the
 * environment that Load stores.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Gives the reels' icon renderers their draw order: the static icons' and the animated icons' upper icons
    /// (drawn above the others) each on its renderer (DefaultIconsComparer).
    /// </summary>
    public class DefaultIconsDrawOrderComponent : SlotComponent
    {
        protected readonly List<int> _upperStaticIcons;
        protected readonly List<int> _upperAnimIcons;
        protected GameEnvironment _gameEnvironment;

        /// <summary>
        /// With no arguments there are no upper icons, and the one empty list serves both
        /// renderers.
        /// </summary>
        public DefaultIconsDrawOrderComponent() : this(new List<int>())
        {
        }

        public DefaultIconsDrawOrderComponent(List<int> upperStaticIcons, List<int> upperAnimIcons = null)
        {
            _upperStaticIcons = upperStaticIcons;
            // With no animated list, the animated renderer shares the static list, so both
            // renderers lift the same icons.
            _upperAnimIcons = upperAnimIcons ?? upperStaticIcons;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameEnvironment = context.GameEnvironment;
        }

        public override void Initialize()
        {
            // A renderer the environment lacks gets no comparer, and the other renderer is still
            // set.
            if (_gameEnvironment.IconRenderObject != null)
            {
                CreateStaticIconsComparer();
            }

            if (_gameEnvironment.AnimIconRenderObject != null)
            {
                CreateAnimIconsComparer();
            }
        }

        /// <summary>
        /// This is virtual so a machine can install its own comparer on this renderer.
        /// </summary>
        protected virtual void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new DefaultIconsComparer(_upperStaticIcons);
        }

        protected virtual void CreateAnimIconsComparer()
        {
            _gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer = new DefaultIconsComparer(_upperAnimIcons);
        }
    }
}
