using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Effects;

namespace Evtero.Scene.V3
{
	/// <summary>
	/// A container whose children are drawn through an edge-mask effect placed by the node's
	/// world transform (the mask texture comes from subclasses through Effect.SetTexture).
	/// </summary>
	public class EdgeMaskNode : ContainerNode
	{
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<EdgeMaskNode, bool>("Enable", (o, v) => { if (o.Effect != null) o.Effect.Enable = v; }, o => o.Effect != null && o.Effect.Enable, true);
			map.Register<EdgeMaskNode, float>("Edge", (o, v) => { if (o.Effect != null) o.Effect.Edge = v; }, o => o.Effect?.Edge ?? 0f, 0f);
			map.Register<EdgeMaskNode, float>("SmoothStep", (o, v) => { if (o.Effect != null) o.Effect.SmoothStep = v; }, o => o.Effect?.SmoothStep ?? 0f, 0f);
			return AbstractNode.RegisterProperties(map);
		}

		/// <summary>
		/// The edge-mask effect, or null where the device's effect factory has none.
		/// </summary>
		public readonly IEdgeMask Effect;

		public EdgeMaskNode(Game game, int capacity = 0) : base(game, capacity)
		{
			Effect = RenderSupport.EffectFactory.CreateEffect(EffectRegistrator.DefaultEffectRegistrator.EdgeMaskInterface) as IEdgeMask;
		}

		public override void Draw(RenderContext renderContext)
		{
			if (Effect is Effect effect)
			{
				Effect.SetParameters(ref TransformModel.WorldTransform);
				renderContext.BatchStateManager.PushStates(effect);
				base.Draw(renderContext);
				renderContext.BatchStateManager.PopStates();
			}
			else
			{
				base.Draw(renderContext);
			}
		}
	}
}
