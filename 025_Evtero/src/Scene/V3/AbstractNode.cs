using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Scene.V3
{
	/// <summary>
	/// A node of a V3 scene: a game component placed by its TransformModel under its parent's
	/// (or under ParentTransformModel when one is bound). Update places the node for the frame and
	/// then updates its active children under it; Draw draws its visible children. Custom models
	/// (colour correction, masks, projection, time scale) travel down in an array indexed by model
	/// type. Events come in through SendEvent and reach DispatchEvent.
	/// </summary>
	public class AbstractNode : GameComponent, IEventListener
	{
		/// <summary>
		/// The model array of a node that has no custom models above it.
		/// </summary>
		public static readonly AbstractModel[] EmptyModelCollection = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];

		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		public static new readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
		public static new readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());
		public override PropertyMap GetPropertyMap() => PropertyMap;
		public override MethodMap GetMethodMap() => MethodMap;
		public override ComponentMap GetComponentMap() => ComponentMap;

		protected static new PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<AbstractNode, Vector2D>("Position", (o, v) => o.TransformModel.Position = v, o => o.TransformModel.Position, Vector2D.Zero);
			map.Register<AbstractNode, float>("PositionX", (o, v) => o.TransformModel.PositionX = v, o => o.TransformModel.PositionX, 0f);
			map.Register<AbstractNode, float>("PositionY", (o, v) => o.TransformModel.PositionY = v, o => o.TransformModel.PositionY, 0f);
			map.Register<AbstractNode, Vector2D>("Origin", (o, v) => o.TransformModel.Origin = v, o => o.TransformModel.Origin, Vector2D.Zero);
			map.Register<AbstractNode, Vector2D>("Scale", (o, v) => o.TransformModel.Scale = v, o => o.TransformModel.Scale, Vector2D.One);
			map.Register<AbstractNode, float>("ScaleX", (o, v) => o.TransformModel.ScaleX = v, o => o.TransformModel.ScaleX, 1f);
			map.Register<AbstractNode, float>("ScaleY", (o, v) => o.TransformModel.ScaleY = v, o => o.TransformModel.ScaleY, 1f);
			map.Register<AbstractNode, float>("Angle", (o, v) => o.TransformModel.Angle = v, o => o.TransformModel.Angle, 0f);
			map.Register<AbstractNode, Vector2D>("Skew", (o, v) => o.TransformModel.Skew = v, o => o.TransformModel.Skew, Vector2D.Zero);
			map.Register<AbstractNode, Color>("Color", (o, v) => o.TransformModel.Color = v, o => o.TransformModel.Color, Color.White);
			map.Register<AbstractNode, int>("Alpha", (o, v) => o.TransformModel.ColorA = (byte)v, o => o.TransformModel.ColorA, 255);
			map.Register<AbstractNode, Rectangle>("BoundingRect", (o, v) => o.BoundingRect = v, o => o.BoundingRect, Rectangle.Empty);
			return GameComponent.RegisterProperties(map);
		}

		protected static new MethodMap RegisterMethods(MethodMap map) => GameComponent.RegisterMethods(map);

		protected static new ComponentMap RegisterComponents(ComponentMap map)
		{
			map.Register<AbstractNode, TransformModel>(node => node.TransformModel);
			return GameComponent.RegisterComponents(map);
		}

		public readonly TransformModel TransformModel;

		/// <summary>
		/// The node's own rectangle in local units; layouts and alignment read and write it.
		/// </summary>
		public Rectangle BoundingRect;

		/// <summary>
		/// When bound, the node is placed under this model instead of the one its parent passes.
		/// </summary>
		public TransformModel ParentTransformModel;

		protected internal AbstractNode _parent;

		public AbstractNode Parent
		{
			get => _parent;
			set => _parent = value;
		}

		public AbstractNode(Game game) : this(game, new TransformModel())
		{
		}

		public AbstractNode(Game game, TransformModel transformModel) : base(game)
		{
			TransformModel = transformModel;
		}

		public virtual IReadOnlyList<AbstractNode> Children => Array.Empty<AbstractNode>();

		/// <summary>
		/// The top-most ancestor, or the node itself when it has no parent.
		/// </summary>
		public AbstractNode Root
		{
			get
			{
				AbstractNode node = this;
				while (node._parent != null)
					node = node._parent;
				return node;
			}
		}

		public bool BlockEvents { get; set; }

		/// <summary>
		/// A node added straight to the game is placed at the root.
		/// </summary>
		public override void Update(GameTime time) => Update(time, TransformModel.Identity, EmptyModelCollection);

		public void Update(GameTime time, TransformModel transformModel) => Update(time, transformModel, EmptyModelCollection);

		public virtual void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
		{
			TransformModel.CalculateWorldParams(time.FrameId, ParentTransformModel ?? transformModel);

			var children = Children;
			for (int i = 0; i < children.Count; i++)
			{
				AbstractNode child = children[i];
				if (child.Active)
					child.Update(time, TransformModel, customModels);
			}
		}

		/// <summary>
		/// Places the node and its children without running a frame, e.g. to measure them before
		/// the first update.
		/// </summary>
		public virtual void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
		{
			TransformModel.CalculateWorldParams(ParentTransformModel ?? transformModel);

			var children = Children;
			for (int i = 0; i < children.Count; i++)
				children[i].CalculateModels(TransformModel, customModels);
		}

		/// <summary>
		/// The node's world model, worked out from the root down through its parents.
		/// </summary>
		public virtual TransformModel CalculateTransformModel()
		{
			TransformModel parentModel = ParentTransformModel ?? _parent?.CalculateTransformModel() ?? TransformModel.Identity;
			TransformModel.CalculateWorldParams(parentModel);
			return TransformModel;
		}

		/// <summary>
		/// A local point of this node in world units, through its world model worked out afresh.
		/// </summary>
		public Vector2D CalculateLocalToWorld(Vector2D local)
		{
			TransformOrigin2D.TransformVector(in CalculateTransformModel().WorldTransform, in local, out var world);
			return world;
		}

		/// <summary>
		/// A world point in this node's local units, through its world model worked out afresh
		/// (the point as a child of this node stands).
		/// </summary>
		public Vector2D CalculateWorldToLocal(Vector2D world)
		{
			TransformOrigin2D.InvertTransformVector(in CalculateTransformModel().WorldTransform, in world, out var local);
			return local;
		}

		/// <summary>
		/// A world point in this node's local units.
		/// </summary>
		public Vector2D TransformWorldToLocal(Vector2D world)
		{
			TransformOrigin2D.InvertTransformVector(in TransformModel.WorldTransform, in world, out var local);
			return local;
		}

		public override void Draw(RenderContext renderContext)
		{
			var children = Children;
			for (int i = 0; i < children.Count; i++)
			{
				AbstractNode child = children[i];
				if (child.Visible)
					child.Draw(renderContext);
			}
		}

		/// <summary>
		/// Works BoundingRect out again (containers from their visible children).
		/// </summary>
		public void CalculateBounds(BoundsCalculateOption option)
		{
			GetBoundingRect(option, out Rectangle bounds);
			BoundingRect = bounds;
		}

		protected virtual void GetBoundingRect(BoundsCalculateOption option, out Rectangle bounds) => bounds = BoundingRect;

		/// <summary>
		/// An event for this node (and, in containers, its children); a blocked node ignores it.
		/// </summary>
		public virtual void SendEvent(Event e)
		{
			if (!BlockEvents)
				ProcessEvent(e);
		}

		public virtual void ProcessEvent(Event e) => DispatchEvent(e);

		public virtual void DispatchEvent(Event e)
		{
		}

		/// <summary>
		/// Events for state machines: a control node hands them to its own, a container to its
		/// children's.
		/// </summary>
		public virtual void SendToStateMachine(Event e)
		{
		}

		/// <summary>
		/// As SendToStateMachine, on the game thread at a later point.
		/// </summary>
		public virtual void PostToStateMachine(Event e)
		{
		}

		public virtual void RestartStateMachine()
		{
		}

		/// <summary>
		/// The node of this id at or under this one, as FindById.
		/// </summary>
		public AbstractNode this[string id] => FindById(id);

		public AbstractNode FindById(string id)
		{
			if (Id == id)
				return this;
			var children = Children;
			for (int i = 0; i < children.Count; i++)
			{
				var found = children[i].FindById(id);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The nearest node with the id that is of type T: this one, then the tree below it level
		/// by level.
		/// </summary>
		public T BfSearch<T>(string id) where T : class
		{
			var queue = new Queue<AbstractNode>();
			queue.Enqueue(this);
			while (queue.Count > 0)
			{
				var node = queue.Dequeue();
				if (node.Id == id && node is T found)
					return found;
				var children = node.Children;
				for (int i = 0; i < children.Count; i++)
					queue.Enqueue(children[i]);
			}
			return null;
		}

		/// <summary>
		/// The first node with the id that is of type T, parents before children.
		/// </summary>
		public T FindById<T>(string id) where T : class
		{
			if (Id == id && this is T self)
				return self;
			var children = Children;
			for (int i = 0; i < children.Count; i++)
			{
				var found = children[i].FindById<T>(id);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// This node and all below it with the id that are of type T, parents before children.
		/// </summary>
		public List<T> FindAllById<T>(string id) where T : class
		{
			var result = new List<T>();
			CollectById(id, result);
			return result;
		}

		private void CollectById<T>(string id, List<T> result) where T : class
		{
			if (Id == id && this is T self)
				result.Add(self);
			var children = Children;
			for (int i = 0; i < children.Count; i++)
				children[i].CollectById(id, result);
		}

		/// <summary>
		/// This node and all below it that are of type T, parents before children.
		/// </summary>
		public List<T> FindByType<T>() where T : class
		{
			var result = new List<T>();
			CollectByType(result);
			return result;
		}

		private void CollectByType<T>(List<T> result) where T : class
		{
			if (this is T self)
				result.Add(self);
			var children = Children;
			for (int i = 0; i < children.Count; i++)
				children[i].CollectByType(result);
		}
	}
}
