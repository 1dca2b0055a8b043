/*
 * Ready-made layout group nodes that differ only in which entry of the shared default strategy
 * collection they pass to LayoutGroupNode, so each type arranges its children by that preset
 * strategy. Changing an index here changes the arrangement of every node of that type.
 */
using Evtero.Graphics.Batching;
using Evtero.Graphics.Primitives;
using Evtero.Renderers;

namespace Evtero.Scene.V3.Layout
{
	public class HFlowLayoutGroupNode : LayoutGroupNode
	{
		/// <summary>
		/// This class uses index 0; the six classes here use the distinct indices 0 to 5.
		/// </summary>
		public HFlowLayoutGroupNode(Game game)
			: base(game, Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection[0])
		{
		}
	}
	public class HReverseFlowLayoutGroupNode : LayoutGroupNode
	{
		public HReverseFlowLayoutGroupNode(Game game)
			: base(game, Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection[4])
		{
		}
	}
	public class VFlowLayoutGroupNode : LayoutGroupNode
	{
		public VFlowLayoutGroupNode(Game game)
			: base(game, Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection[1])
		{
		}
	}
	public class VReverseFlowLayoutGroupNode : LayoutGroupNode
	{
		public VReverseFlowLayoutGroupNode(Game game)
			: base(game, Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection[5])
		{
		}
	}
	public class HLinearLayoutGroupNode : LayoutGroupNode
	{
		public HLinearLayoutGroupNode(Game game)
			: base(game, Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection[2])
		{
		}
	}

	public class VLinearLayoutGroupNode : LayoutGroupNode
	{
		public VLinearLayoutGroupNode(Game game)
			: base(game, Evtero.Layouts.Elements.StrategyCollection.DefaultStrategyCollection[3])
		{
		}
	}
}
