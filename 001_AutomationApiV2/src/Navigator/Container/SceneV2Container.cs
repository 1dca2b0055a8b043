/*
 * Adapts a SceneObject to the navigator's container interface and forwards geometry questions to
 * the scene extension methods. It also mirrors the object's children as containers, built lazily.
 * After the first GetChildren call, the child list follows the scene through ComponentAdded and
 * ComponentRemoved events until UnsubdcribeFromCollection detaches them.
 */
using AutomationApi.API.Ext;
using AutomationApi.Navigator.Mapping;
using AutomationApi.Wrapper;
using AutomationApi.V2.API.Ext;
using Linq.Extras;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using System.Collections.Generic;
using System.Linq;
using AutomationApi.Navigator.Container.CustomAttributes;
using AutomationApi.Navigator.Container;

namespace AutomationApi.V2.Navigator.Container{
    class SceneV2Container<T> : GameComponentContainerBase<T> where T : SceneObject
    {
        public SceneV2Container(T source, IContainerFactory factory, ISceneTypeNameMapping typeNameMapping, IGameComponentContainer parent, ICustomAttributeProvider customAttributeProvider)
            : base(source, factory, typeNameMapping, parent, customAttributeProvider) { }

        public SceneV2Container(SceneV2Container<T> other) : base(other) { }

        public override Rectangle TouchableArea { get { return _source.TouchableArea; } }

        public override Evtero.Graphics.States.RasterizerContext RasterizerContext {
            get
            {                
                // A rasterizer context is exposed only when one exists and its viewport is
                // enabled. Otherwise the result is null, including when the source is null.
                return (_source != null && _source.RenderStates.RasterizerContext != null && _source.RenderStates.RasterizerContext.State.Description.ViewPortEnable) ?
                    _source.RenderStates.RasterizerContext : null;
            }
        }

        public override Vector2D CalculateLocalToWorld(Vector2D point)
        {
            return _source.CalculateLocalToWorld(point);
        }

        public override Vector2D[] CalculateCornerPointsInWorld(RectangleF rect)
        {
            return _source.CalculateCornerPointsInWorld(rect);
        }

        public override RectangleF GetBoundingRectInWorld(RectangleF rectangle)
        {
            return _source.GetBoundingRectInWorld(rectangle);
        }

        public override RectangleF GetCornerPoints()
        {
            return _source.GetCornerPoints().GetRectangleFromPoints();
        }

        /// <summary>
        /// Reads only the object's own flag; unlike the IsVisible extension, it does not look at
        /// ancestors.
        /// </summary>
        public override bool IsVisible()
        {
            return _source.Visible;
        }

        public override Evtero.Graphics.States.ProjectionState GetProjectionState()
        {
            return _source?.RenderStates?.ProjectionState;
        }

        public override IReadOnlyList<IGameComponentContainer> GetChildren()
        {
            // Children stays null until first requested. The same null check makes sure the event
            // handlers are attached only once, and those handlers depend on Children already being
            // built.
            if (Children == null)
            {
                Children = _source.Children.Select(child => Factory.CreateGameComponentContainer(child, this)).ToList(_source.Children.Count);
                SubdcribeToCollection();
            }

            return Children;
        }

        protected override void SubdcribeToCollection()
        {
            _source.ComponentAdded += OnComponentAdded;
            _source.ComponentRemoved += OnComponentRemoved;
        }

        protected override void UnsubdcribeFromCollection()
        {
            _source.ComponentAdded -= OnComponentAdded;
            _source.ComponentRemoved -= OnComponentRemoved;
        }

        void OnComponentRemoved(SceneObject scene, Evtero.Components.ComponentRemoveMode mode)
        {
            // Finds the container by reference to its source with an unbounded scan, so the
            // removed scene must be present in Children. The container is taken out of the list
            // before it is disposed.
            int i = 0;
            for (; Children[i].Source != scene; i++);

            var container = Children[i];

            Children.RemoveAt(i);
            container.Dispose();
        }

        void OnComponentAdded(SceneObject scene)
        {
            // A new child container is appended at the end of Children, built by the same factory
            // as the initial list.
            Children.Add(Factory.CreateGameComponentContainer(scene, this));
        }
    }
}
