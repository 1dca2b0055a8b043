/*
 * Gives 3D scene nodes a transform and a recursive update and draw. The parameterless Update
 * starts at the root with the identity transform and an empty model set. Each node then works out
 * its world parameters from its parent's transform and passes its own TransformModel, with the
 * same custom models, to its active children. Draw walks the visible children. Subclasses supply
 * Children; by default it is empty, so a plain node has nothing below it.
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V3;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A node of a 3D (pod) scene, placed by a Transform3DModel under its parent's. As with
	/// AbstractNode, Update places it and then updates its active children; Draw draws the
	/// visible ones.
	/// </summary>
	public abstract class Abstract3DNode : GameComponent
	{
		/// <summary>
		/// Hides GameComponent's map, so this type's registrations are looked up through
		/// GetPropertyMap.
		/// </summary>
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			// Position, Scale and Angle write straight into TransformModel, with defaults of zero,
			// one and zero, and the GameComponent properties are then added to the same map.
			map.Register<Abstract3DNode, Vector3D>("Position", (o, v) => o.TransformModel.Position = v, o => o.TransformModel.Position, Vector3D.Zero);
			map.Register<Abstract3DNode, Vector3D>("Scale", (o, v) => o.TransformModel.Scale = v, o => o.TransformModel.Scale, Vector3D.One);
			map.Register<Abstract3DNode, Vector3D>("Angle", (o, v) => o.TransformModel.Angle = v, o => o.TransformModel.Angle, Vector3D.Zero);
			return GameComponent.RegisterProperties(map);
		}

		public readonly Transform3DModel TransformModel;

		protected Abstract3DNode(Game game) : base(game)
		{
			TransformModel = new Transform3DModel();
		}

		public virtual IReadOnlyList<Abstract3DNode> Children => Array.Empty<Abstract3DNode>();

		/// <summary>
		/// The root entry point: the identity transform and the empty model collection stand in for
		/// a parent.
		/// </summary>
		public override void Update(GameTime time) => Update(time, Transform3DModel.Identity, AbstractNode.EmptyModelCollection);

		public virtual void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			// This must run before the children loop, because each child reads this TransformModel
			// as its parent's.
			TransformModel.CalculateWorldParams(transformModel);

			var children = Children;
			// Children is read once, so overrides that build a list are evaluated only once per
			// call.
			for (int i = 0; i < children.Count; i++)
			{
				if (children[i].Active)
					children[i].Update(time, TransformModel, customModels);
			}
		}

		public override void Draw(RenderContext renderContext)
		{
			var children = Children;
			for (int i = 0; i < children.Count; i++)
			{
				if (children[i].Visible)
					children[i].Draw(renderContext);
			}
		}
	}
}
