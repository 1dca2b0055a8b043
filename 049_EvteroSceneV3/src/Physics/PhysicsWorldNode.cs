/*
 * Hosts a physics world as a scene container node. The world is wrapped in a component that shares
 * the node's transform model. Each Update steps the component before the container update, each
 * Draw adds the component's debug drawing after the container draws, and disposal releases it.
 * Tunable world settings are exposed by name through a static property map, each with a default
 * value.
 */
namespace Evtero.Scene.V3.Physics
{
	using Evtero;
	using Evtero.Utils;
	using Evtero.Components;
	using Evtero.Models;
	using Evtero.Graphics;
	using Evtero.Scene.Components;

	using Evtero.Physics;
	using Evtero.Physics.Dynamics;

	public class PhysicsWorldNode: ContainerNode
	{
		#region Static

		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			// SetGravity takes its argument by ref, so the lambda's own copy of the value is
			// passed. The default of zero matches the world built by the shorter constructor.
			map.Register<PhysicsWorldNode, Vector2D>("Gravity", (o, v) => o.WorldComponent.World.SetGravity(ref v), o => o.WorldComponent.World.GetGravity(), Vector2D.Zero);
			map.Register<PhysicsWorldNode, float>("TimeScale", (o, v) => o.WorldComponent.TimeScale = v, o => o.WorldComponent.TimeScale, 1f);
			map.Register<PhysicsWorldNode, int>("VelocityIterations", (o, v) => o.WorldComponent.VelocityIterations = v, o => o.WorldComponent.VelocityIterations, 8);
			map.Register<PhysicsWorldNode, int>("PositionIterations", (o, v) => o.WorldComponent.PositionIterations = v, o => o.WorldComponent.PositionIterations, 3);
			map.Register<PhysicsWorldNode, Vector2D>("WorldScale", (o, v) => o.WorldComponent.WorldScale.Scale = v, o => o.WorldComponent.WorldScale.Scale, Vector2D.One);
			map.Register<PhysicsWorldNode, int>("WorldAngleSign", (o, v) => o.WorldComponent.WorldScale.AngleSign = v, o => o.WorldComponent.WorldScale.AngleSign, 1);
			// This type's entries are registered first, and then the base entries are added to the
			// same map.
			return AbstractNode.RegisterProperties(map);
		}

		#endregion

		#region Fields

		public readonly PhysicsWorldComponent WorldComponent;

		#endregion

		#region Constructors

		public PhysicsWorldNode(Game game, int capacity = 0) : this(game, new World(Vector2D.Zero), capacity) { }

		public PhysicsWorldNode(Game game, World world, int capacity = 0) : base(game, capacity)
		{
			WorldComponent = new PhysicsWorldComponent(TransformModel, world);
		}

		#endregion

		#region Methods

		public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
		{
			WorldComponent.Update(time);
			base.Update(time, transformModel, customModels);
		}

		public override void Draw(RenderContext renderContext)
		{
			base.Draw(renderContext);
			WorldComponent.DebugDraw(renderContext);
		}

		protected override void Dispose(bool disposing)
		{
			// The component is disposed only on an explicit Dispose call and not from a finalizer,
			// following the standard disposing pattern.
			if (disposing)
			{
				WorldComponent.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Property Accessors

		public override PropertyMap GetPropertyMap() { return PropertyMap; }

		#endregion
	}
}
