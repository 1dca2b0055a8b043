/*
 * Installs a RhinoIconsComparer as the draw-order comparer of both the static and the animated
 * icon render objects, so both layers order icons by the same reverse and upper icon lists. Load
 * must run before Initialize, because the comparers are set through the game environment stored in
 * Load.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
	class RhinoDrawOrderComponent : SlotComponent
	{
		readonly List<int> _upperDrawOrderIcons;
		readonly List<int> _reverseIcons;

		protected GameEnvironment _gameEnvironment;

		public RhinoDrawOrderComponent(List<int> reverseIcons, List<int> upperDrawOrderIcons) : base()
		{
			_reverseIcons = reverseIcons;
			_upperDrawOrderIcons = upperDrawOrderIcons;
		}

		public override void Load(LoadContext context)
		{
			_gameEnvironment = context.GameEnvironment;
		}
		public override void Initialize()
		{
			CreateStaticIconsComparer();
			CreateAnimIconsComparer();
		}

		protected void CreateStaticIconsComparer()
		{
			_gameEnvironment.IconRenderObject.IconDrawOrderComparer =
							new RhinoIconsComparer(_reverseIcons, _upperDrawOrderIcons);
		}
		/// <summary>
		/// A separate comparer instance is built for the animated layer, sharing the same two
		/// lists.
		/// </summary>
		protected void CreateAnimIconsComparer()
		{
			_gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer =
							new RhinoIconsComparer(_reverseIcons, _upperDrawOrderIcons);
		}
	}
}
