/*
 * Ties a physics body to a scene container node. The node's own transform model is handed to a
 * body component, which is advanced on every Update before the container's normal update runs.
 */
namespace Evtero.Scene.V3.Physics
{
	using Evtero;
	using Evtero.Models;
	using Evtero.Components;
	using Evtero.Scene.Components;

	using Evtero.Physics.Dynamics;

	public class PhysicsBodyNode : ContainerNode
	{
		#region Fields

		public readonly PhysicsBodyComponent BodyComponent;

		#endregion

		#region Constructors

		public PhysicsBodyNode(Game game, PhysicsWorldScale scale, Body body, int capacity = 0) : base(game, capacity)
		{
			BodyComponent = new PhysicsBodyComponent(TransformModel, scale, body);
		}

		/// <summary>
		/// Passes a null scale and a null body straight through to the component.
		/// </summary>
		public PhysicsBodyNode(Game game, int capacity = 0) : this(game, null, null, capacity) { }

		#endregion

		#region Methods

		public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
		{
			BodyComponent.Update();
			base.Update(time, transformModel, customModels);
		}

		#endregion
	}
}
