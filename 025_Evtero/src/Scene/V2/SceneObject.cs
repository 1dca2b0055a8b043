using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Models;
using Evtero.Scene.Components;

namespace Evtero.Scene.V2
{
	/// <summary>
	/// An object of a V2 scene: a game component that holds child objects, placed by its
	/// TransformModel and tinted by its ColorCorrectionModel under its parent's. Each update places
	/// it, lets it change the custom models its children get (ProcessCustomModels), pulses its own
	/// frame pulse (which drives its state machine and actions) and updates its active children.
	/// Draw draws the object itself (DrawSelf), then its visible children in draw order
	/// (DrawInOrder). Events go to the children from the top-most one down, then to the object.
	/// </summary>
	public class SceneObject : GameComponent, IEventListener, IControlComponentHolder, IBaseComponentHolder
	{
		/// <summary>
		/// The model array of an object that has no custom models above it.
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
			map.Register<SceneObject, Vector2D>("Position", (o, v) => o.TransformModel.Position = v, o => o.TransformModel.Position, Vector2D.Zero);
			map.Register<SceneObject, float>("PositionX", (o, v) => o.TransformModel.PositionX = v, o => o.TransformModel.PositionX, 0f);
			map.Register<SceneObject, float>("PositionY", (o, v) => o.TransformModel.PositionY = v, o => o.TransformModel.PositionY, 0f);
			map.Register<SceneObject, Vector2D>("Origin", (o, v) => o.TransformModel.Origin = v, o => o.TransformModel.Origin, Vector2D.Zero);
			map.Register<SceneObject, Vector2D>("Scale", (o, v) => o.TransformModel.Scale = v, o => o.TransformModel.Scale, Vector2D.One);
			map.Register<SceneObject, float>("ScaleX", (o, v) => o.TransformModel.ScaleX = v, o => o.TransformModel.ScaleX, 1f);
			map.Register<SceneObject, float>("ScaleY", (o, v) => o.TransformModel.ScaleY = v, o => o.TransformModel.ScaleY, 1f);
			map.Register<SceneObject, float>("Angle", (o, v) => o.TransformModel.Angle = v, o => o.TransformModel.Angle, 0f);
			map.Register<SceneObject, Vector2D>("Skew", (o, v) => o.TransformModel.Skew = v, o => o.TransformModel.Skew, Vector2D.Zero);
			map.Register<SceneObject, Color>("Color", (o, v) => o.TransformModel.Color = v, o => o.TransformModel.Color, Color.White);
			map.Register<SceneObject, int>("Alpha", (o, v) => o.TransformModel.ColorA = (byte)v, o => o.TransformModel.ColorA, 255);
			map.Register<SceneObject, Rectangle>("BoundingRect", (o, v) => o.BoundingRect = v, o => o.BoundingRect, Rectangle.Empty);
			map.Register<SceneObject, Rectangle>("TouchableArea", (o, v) => o.TouchableArea = v, o => o.TouchableArea, Rectangle.Empty);
			map.Register<SceneObject, float>("Brightness", (o, v) => o.ColorCorrectionModel.Brightness = v, o => o.ColorCorrectionModel.Brightness, 0f);
			map.Register<SceneObject, float>("Contrast", (o, v) => o.ColorCorrectionModel.Contrast = v, o => o.ColorCorrectionModel.Contrast, 0f);
			map.Register<SceneObject, float>("Saturation", (o, v) => o.ColorCorrectionModel.Saturation = v, o => o.ColorCorrectionModel.Saturation, 0f);
			map.Register<SceneObject, float>("Hue", (o, v) => o.ColorCorrectionModel.Hue = v, o => o.ColorCorrectionModel.Hue, 0f);
			return GameComponent.RegisterProperties(map);
		}

		protected static new MethodMap RegisterMethods(MethodMap map)
		{
			map.Register<SceneObject, string>("SendSMEvent", (o, p) => o.SendToStateMachine(new ParamEvent<string>(p)));
			return GameComponent.RegisterMethods(map);
		}

		protected static new ComponentMap RegisterComponents(ComponentMap map)
		{
			map.Register<SceneObject, TransformModel>(o => o.TransformModel);
			map.Register<SceneObject, ColorCorrectionModel>(o => o.ColorCorrectionModel);
			map.Register<SceneObject, BaseState>(o => o._stateMachine);
			map.Register<SceneObject, IFramePulse>(o => o.FramePulse);
			map.Register<SceneObject, ActionsCollection>(o => o.Actions);
			return GameComponent.RegisterComponents(map);
		}

		public readonly TransformModel TransformModel;
		public TransformModel Model => TransformModel;
		public readonly ColorCorrectionModel ColorCorrectionModel;
		public readonly ActionsCollection Actions;

		/// <summary>
		/// GPU states this object and its children draw with; none set leaves the inherited ones.
		/// </summary>
		public readonly RenderStatesComponent RenderStates;

		/// <summary>
		/// Where loads of this object's content go; null when it loads nothing.
		/// </summary>
		public readonly IContentManager ContentManager;

		/// <summary>
		/// The object's own rectangle in local units.
		/// </summary>
		public Rectangle BoundingRect;

		/// <summary>
		/// When bound, the object is placed under this model instead of the one its parent passes.
		/// </summary>
		public TransformModel ParentTransformModel;

		public SceneObject SceneParent;

		/// <summary>
		/// Whether pointer events reach the object's own handling, and the local rectangle they
		/// must fall in.
		/// </summary>
		public bool IsTouchable;
		public Rectangle TouchableArea;

		/// <summary>
		/// The size of BoundingRect.
		/// </summary>
		public Size Size
		{
			get => new Size(BoundingRect.Width, BoundingRect.Height);
			set
			{
				BoundingRect.Width = value.Width;
				BoundingRect.Height = value.Height;
			}
		}

		public SceneObject Parent
		{
			get => SceneParent;
			set => SceneParent = value;
		}

		protected readonly GameComponentCollection<SceneObject> SortedChildren;

		private readonly ComponentCollection<SceneObject> _components;
		private IManualFramePulse _pulser;
		private BaseState _stateMachine;

		public SceneObject(Game game) : this(game, null)
		{
		}

		public SceneObject(Game game, IContentManager contentManager) : this(game, contentManager, new TransformModel())
		{
		}

		public SceneObject(Game game, IContentManager contentManager, TransformModel transformModel) : base(game)
		{
			ContentManager = contentManager;
			TransformModel = transformModel;
			ColorCorrectionModel = new ColorCorrectionModel();
			Actions = new ActionsCollection();
			RenderStates = new RenderStatesComponent();
			_components = new ComponentCollection<SceneObject>(0);
			SortedChildren = new GameComponentCollection<SceneObject>(_components);
			_components.ComponentAdded += OnChildAdded;
			_components.ComponentRemoved += OnChildRemoved;
		}

		/// <summary>
		/// The custom models the children got at the last update.
		/// </summary>
		public AbstractModel[] ProcessedCustomModels { get; private set; } = EmptyModelCollection;

		public IReadOnlyList<SceneObject> Children => _components.All;

		public event Action<SceneObject> ComponentAdded
		{
			add => _components.ComponentAdded += value;
			remove => _components.ComponentAdded -= value;
		}

		public event Action<SceneObject, ComponentRemoveMode> ComponentRemoved
		{
			add => _components.ComponentRemoved += value;
			remove => _components.ComponentRemoved -= value;
		}

		/// <summary>
		/// The top-most ancestor, or the object itself when it has no parent.
		/// </summary>
		public SceneObject Root
		{
			get
			{
				SceneObject node = this;
				while (node.SceneParent != null)
					node = node.SceneParent;
				return node;
			}
		}

		public bool HaveActions => Actions.Keys.Count > 0;

		/// <summary>
		/// A GPU state built from the scene resource, put into RenderStates by its kind.
		/// </summary>
		public object SpriteBatchStates
		{
			set
			{
				switch (value)
				{
					case BlendState blendState: RenderStates.BlendState = blendState; break;
					case SamplerState samplerState: RenderStates.SamplerState = samplerState; break;
					case RasterizerContext rasterizerContext: RenderStates.RasterizerContext = rasterizerContext; break;
					case DepthStencilState depthStencilState: RenderStates.DepthStencilState = depthStencilState; break;
					case ProjectionState projectionState: RenderStates.ProjectionState = projectionState; break;
					case Evtero.Graphics.Effects.Effect effect: RenderStates.Effect = effect; break;
				}
			}
		}

		public bool BlockEvents { get; set; }

		/// <summary>
		/// The pulse this object's state machine and actions run on; pulsed by each update with
		/// the frame step. Another pulse may be put in its place.
		/// </summary>
		public IManualFramePulse Pulser
		{
			get => _pulser ??= new ManualFramePulse();
			set
			{
				_pulser = value;
				if (_stateMachine != null)
					_stateMachine.FramePulse = Pulser;
			}
		}

		public IFramePulse FramePulse => Pulser;

		public ActionsCollection ActionsCollection => Actions;

		public BaseState StateMachine
		{
			get => _stateMachine;
			set
			{
				_stateMachine = value;
				if (_stateMachine != null)
					_stateMachine.FramePulse = FramePulse;
			}
		}

		public void AddChild(SceneObject child) => _components.Add(child);

		public async Task AddChildAsync(SceneObject child)
		{
			if (IsInitialized || IsBeginInitialize)
				await child.InitializeAsync();
			_components.Add(child);
		}

		public void RemoveChild(SceneObject child, ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize) => _components.Remove(child, mode);

		public void RemoveAllChildren(ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
		{
			_components.RemoveAll(mode);
			SortedChildren.RefreshActiveCache();
			SortedChildren.RefreshVisibleCache();
		}

		protected virtual void OnChildAdded(SceneObject child)
		{
			if (InUpdateRenderLoop)
				child.SetInUpdateRenderLoop(true);
			child.SceneParent = this;
			if (IsInitialized || IsBeginInitialize)
				child.Initialize();
		}

		protected virtual void OnChildRemoved(SceneObject child, ComponentRemoveMode mode)
		{
			if (InUpdateRenderLoop)
				child.SetInUpdateRenderLoop(false);
			child.SceneParent = null;
			if (mode == ComponentRemoveMode.Deinitialize && (IsInitialized || IsBeginInitialize))
				child.Deinitialize();
			if (mode == ComponentRemoveMode.Dispose)
				child.Dispose();
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				children[i].SetInUpdateRenderLoop(inLoop);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				children[i].Initialize();
			StateMachine?.Start();
		}

		protected override async Task OnInitializeAsync()
		{
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				await children[i].InitializeAsync();
			StateMachine?.Start();
			await base.OnInitializeAsync();
		}

		protected override void OnDeinitialize()
		{
			StateMachine?.Stop();
			var children = _components.All;
			for (int i = children.Count - 1; i >= 0; i--)
				children[i].Deinitialize();
			base.OnDeinitialize();
		}

		protected override void OnActiveChanged()
		{
			base.OnActiveChanged();
			SceneParent?.SortedChildren.RefreshActiveCache();
		}

		protected override void OnVisibleChanged()
		{
			base.OnVisibleChanged();
			SceneParent?.SortedChildren.RefreshVisibleCache();
		}

		/// <summary>
		/// An object added straight to the game is placed at the root.
		/// </summary>
		public override void Update(GameTime time) => Update(time, TransformModel.Identity, ColorCorrectionModel.Identity, EmptyModelCollection);

		public void Update(GameTime time, TransformModel transformModel) => Update(time, transformModel, ColorCorrectionModel.Identity, EmptyModelCollection);

		public void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel) => Update(time, transformModel, colorModel, EmptyModelCollection);

		public virtual void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			TransformModel.CalculateWorldParams(time.FrameId, ParentTransformModel ?? transformModel);
			ColorCorrectionModel.CalculateWorldParams(colorModel);
			ProcessedCustomModels = ProcessCustomModels(customModels);

			_pulser?.Pulsate(time.FrameId, time.ElapsedMilliseconds);

			// The cache read afresh at each child: a child's update may add children (a continuation that shows a scene).
			ref Components<SceneObject> active = ref SortedChildren.ActiveComponents;
			for (int i = 0; i < active.Count; i++)
				active.Collection[i].Update(time, TransformModel, ColorCorrectionModel, ProcessedCustomModels);
		}

		/// <summary>
		/// The custom models the children get; an object with models of its own puts them in.
		/// </summary>
		protected virtual AbstractModel[] ProcessCustomModels(AbstractModel[] customModels) => customModels;

		/// <summary>
		/// The object's world model, worked out from the root down through its parents.
		/// </summary>
		public virtual TransformModel CalculateTransformModel()
		{
			TransformModel parentModel = ParentTransformModel ?? SceneParent?.CalculateTransformModel() ?? TransformModel.Identity;
			TransformModel.CalculateWorldParams(parentModel);
			return TransformModel;
		}

		/// <summary>
		/// A local point of this object in world units, through its world model worked out afresh.
		/// </summary>
		public Vector2D CalculateLocalToWorld(Vector2D local)
		{
			TransformOrigin2D.TransformVector(in CalculateTransformModel().WorldTransform, in local, out var world);
			return world;
		}

		/// <summary>
		/// A world point in this object's local units, through its world model worked out afresh
		/// (the point as a child of this object stands).
		/// </summary>
		public Vector2D CalculateWorldToLocal(Vector2D world)
		{
			TransformOrigin2D.InvertTransformVector(in CalculateTransformModel().WorldTransform, in world, out var local);
			return local;
		}

		/// <summary>
		/// A world point in this object's local units.
		/// </summary>
		public Vector2D TransformWorldToLocal(Vector2D world)
		{
			TransformOrigin2D.InvertTransformVector(in TransformModel.WorldTransform, in world, out var local);
			return local;
		}

		/// <summary>
		/// Draws the object and then its children, under its own GPU states when it has any.
		/// </summary>
		public override void Draw(RenderContext renderContext)
		{
			if (RenderStates.StatesFlags != 0)
			{
				renderContext.BatchStateManager.PushStates(RenderStates.BlendState, RenderStates.SamplerState, RenderStates.RasterizerContext,
					RenderStates.DepthStencilState, RenderStates.ProjectionState, RenderStates.Effect);
				DrawSelf(renderContext);
				DrawInOrder(renderContext);
				renderContext.BatchStateManager.PopStates();
			}
			else
			{
				DrawSelf(renderContext);
				DrawInOrder(renderContext);
			}
		}

		protected virtual void DrawSelf(RenderContext renderContext)
		{
		}

		protected virtual void DrawInOrder(RenderContext renderContext)
		{
			ref Components<SceneObject> visible = ref SortedChildren.VisibleComponents;
			var items = visible.Collection;
			for (int i = 0; i < visible.Count; i++)
				items[i].Draw(renderContext);
		}

		/// <summary>
		/// The top-most children get the event first; the object itself gets it unless a child
		/// accepted it.
		/// </summary>
		public virtual void SendEvent(Event e)
		{
			if (BlockEvents)
				return;
			// The first active filter that takes the event stops it for the children and this object.
			for (int i = 0; i < EventFilters.Count; i++)
			{
				var filter = EventFilters[i];
				if (filter.Active && filter.FilterEvent(this, e))
					return;
			}
			ProceedToChildren(e);
			if (!e.IsAccepted)
				ProcessEvent(e);
		}

		public virtual void ProcessEvent(Event e) => DispatchEvent(e);

		public readonly Evtero.Scene.V3.EventFiltersCollection EventFilters = new Evtero.Scene.V3.EventFiltersCollection();

		/// <summary>
		/// Whether a world point falls in TouchableArea once mapped into the object's local units;
		/// never when the transform cannot be inverted.
		/// </summary>
		public bool IsInPoint(Point worldPoint)
		{
			var world = new Vector2D(worldPoint);
			return TransformOrigin2D.TryInvertTransformVector(in TransformModel.WorldTransform, in world, out var local) &&
				Rectangle.Contains(in TouchableArea, in local);
		}

		protected virtual void ProceedToChildren(Event e)
		{
			// The children as the event comes: a child that takes it may take another out (a popup's button closes it).
			ref Components<SceneObject> visible = ref SortedChildren.VisibleComponents;
			var items = visible.Collection[..visible.Count];
			for (int i = items.Length - 1; i >= 0; i--)
			{
				items[i].SendEvent(e);
				if (e.IsAccepted)
					break;
			}
		}

		/// <summary>
		/// Touch events go to OnTouch (a widget's own dispatch hands it only the touches it holds).
		/// </summary>
		public virtual void DispatchEvent(Event e)
		{
			if (e is AbstractTouchEvent touchEvent)
			{
				OnTouch(touchEvent);
			}
		}

		public event Action<SceneObject, AbstractTouchEvent> TouchEvent;

		/// <summary>
		/// Raises TouchEvent; the widgets call it after their own handling of the touch.
		/// </summary>
		protected virtual void OnTouch(AbstractTouchEvent e)
		{
			TouchEvent?.Invoke(this, e);
		}

		public virtual void SendToStateMachine(Event e) => _stateMachine?.SendEvent(e);

		public virtual void PostToStateMachine(Event e) => ContextMarshaller.MarshalAsync(Game, ev => { _stateMachine?.SendEvent(ev); }, e);

		public virtual void RestartStateMachine()
		{
			StateMachine?.Restart();
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				children[i].RestartStateMachine();
		}

		/// <summary>
		/// This object and all below it with the id that are of type T, parents before children.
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
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				children[i].CollectById(id, result);
		}

		/// <summary>
		/// The nearest object with the id that is of type T: this one, then the tree below it level
		/// by level.
		/// </summary>
		public T BfSearch<T>(string id) where T : class
		{
			var queue = new Queue<SceneObject>();
			queue.Enqueue(this);
			while (queue.Count > 0)
			{
				var sceneObject = queue.Dequeue();
				if (sceneObject.Id == id && sceneObject is T found)
					return found;
				var children = sceneObject._components.All;
				for (int i = 0; i < children.Count; i++)
					queue.Enqueue(children[i]);
			}
			return null;
		}

		/// <summary>
		/// The first object with the id that is of type T, parents before children.
		/// </summary>
		public T FindById<T>(string id) where T : class
		{
			if (Id == id && this is T self)
				return self;
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
			{
				var found = children[i].FindById<T>(id);
				if (found != null)
					return found;
			}
			return null;
		}

		public SceneObject FindById(string id)
		{
			if (Id == id)
				return this;
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
			{
				var found = children[i].FindById(id);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// This object and all below it that are of type T, parents before children.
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
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				children[i].CollectByType(result);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_components.RemoveAll(ComponentRemoveMode.Dispose);
			base.Dispose(disposing);
		}
	}
}
