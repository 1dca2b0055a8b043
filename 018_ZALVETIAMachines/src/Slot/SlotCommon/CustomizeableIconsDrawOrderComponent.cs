using ZALVETIA.Machines.Slot.Components;
using System.Collections.Generic;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Replaces the icon renderer's draw-order comparer with the one given at construction. Load
    /// captures the GameEnvironment, and Initialize installs the comparer, so Load must run first.
    /// </summary>
    internal class CustomizeableIconsDrawOrderComponent : SlotComponent
    {
        private readonly IComparer<IconsInfo> _iconComparer;
        private GameEnvironment _gameEnvironment;

        public CustomizeableIconsDrawOrderComponent(IComparer<IconsInfo> iconComparer)
        {
            _iconComparer = iconComparer;
        }

        public override void Load(LoadContext context)
        {
            _gameEnvironment = context.GameEnvironment;
        }

        public override void Initialize()
        {
            CreateStaticIconsComparer();
        }

        /// <summary>
        /// Protected so subclasses can reapply the comparer outside Initialize.
        /// </summary>
        protected void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = _iconComparer;
        }
    }
}
