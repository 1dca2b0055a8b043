using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Effects;

namespace Evtero.Scene.V3
{
	/// <summary>
	/// A container whose children are drawn through a displacement effect placed by the node's
	/// world transform (the texture comes from subclasses through Effect.SetTexture).
	/// </summary>
	public class DisplacementNode : ContainerNode
	{
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<DisplacementNode, bool>("Enable", (o, v) => { if (o.Effect != null) o.Effect.Enable = v; }, o => o.Effect != null && o.Effect.Enable, true);
			map.Register<DisplacementNode, float>("Strength", (o, v) => { if (o.Effect != null) o.Effect.Strength = v; }, o => o.Effect?.Strength ?? 0f, 0f);
			map.Register<DisplacementNode, float>("Offset", (o, v) => { if (o.Effect != null) o.Effect.Offset = v; }, o => o.Effect?.Offset ?? 0f, 0f);
			return AbstractNode.RegisterProperties(map);
		}

		/// <summary>
		/// The displacement effect, or null where the device's effect factory has none.
		/// </summary>
		public readonly IDisplacement Effect;

		public DisplacementNode(Game game, int capacity = 0) : base(game, capacity)
		{
			Effect = RenderSupport.EffectFactory.CreateEffect(EffectRegistrator.DefaultEffectRegistrator.DisplacementInterface) as IDisplacement;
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
