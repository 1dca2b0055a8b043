/*
 * Holds what every container shares: the source, the factory, the parent, the type name mapping
 * and the custom attribute provider. The tree and the geometry are left to subclasses.
 * GetAttribute resolves a name through the custom attribute provider first, then by reflection on
 * the source's public instance properties and fields. Dispose acts only when children were built:
 * it unsubscribes, disposes each child and clears the list.
 */
using System.Collections.Generic;
using AutomationApi.Navigator.Container.CustomAttributes;
using AutomationApi.Navigator.Mapping;
using Evtero;
using Evtero.Components;
using Evtero.Graphics.States;

namespace AutomationApi.Navigator.Container
{
    /// <summary>
    /// A container over a source of type T. Children are built by the factory when first asked for;
    /// a subclass that follows its source's children subscribes then and unsubscribes on Dispose.
    /// </summary>
    public abstract class GameComponentContainerBase<T> : IGameComponentContainer where T : class
    {
        protected readonly T _source;
        readonly ISceneTypeNameMapping _typeNameMapping;
        readonly ICustomAttributeProvider _customAttributeProvider;

        protected GameComponentContainerBase(T source, IContainerFactory factory, ISceneTypeNameMapping typeNameMapping, IGameComponentContainer parent, ICustomAttributeProvider customAttributeProvider)
        {
            _source = source;
            Factory = factory;
            _typeNameMapping = typeNameMapping;
            Parent = parent;
            _customAttributeProvider = customAttributeProvider;
        }

        /// <summary>
        /// A container over the same source, parent and helpers; its children are built anew.
        /// </summary>
        protected GameComponentContainerBase(GameComponentContainerBase<T> other)
            : this(other._source, other.Factory, other._typeNameMapping, other.Parent, other._customAttributeProvider)
        {
        }

        public object Source => _source;

        public IGameComponentContainer Parent { get; }

        /// <summary>
        /// Sources that are not a GameComponent, such as the game itself, give null.
        /// </summary>
        public virtual string Id => (_source as GameComponent)?.Id;

        /// <summary>
        /// The mapping gets the source, not the container, so two containers over the same source
        /// report the same name.
        /// </summary>
        public string TypeName => _typeNameMapping.GetName(_source);

        protected IContainerFactory Factory { get; }

        /// <summary>
        /// Null until the children are first asked for.
        /// </summary>
        protected List<IGameComponentContainer> Children { get; set; }

        public abstract Rectangle TouchableArea { get; }

        public abstract RasterizerContext RasterizerContext { get; }

        public abstract IReadOnlyList<IGameComponentContainer> GetChildren();

        public abstract Vector2D CalculateLocalToWorld(Vector2D point);

        public abstract Vector2D[] CalculateCornerPointsInWorld(RectangleF rect);

        public abstract RectangleF GetBoundingRectInWorld(RectangleF rectangle);

        public abstract RectangleF GetCornerPoints();

        public abstract bool IsVisible();

        public abstract ProjectionState GetProjectionState();

        public string GetAttribute(string name)
        {
            // The provider is checked first, so a custom attribute hides a source member of the
            // same name. A container built without a provider, as GameContainer is, skips this
            // step.
            if (_customAttributeProvider != null && _customAttributeProvider.IsCustomAttribute(name))
                return _customAttributeProvider.GetValue(this, name);

            if (_source == null)
                return null;

            var type = _source.GetType();
            var property = type.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // Indexers are skipped because reading them needs arguments. A null property value
            // gives null rather than an empty string.
            if (property != null && property.GetIndexParameters().Length == 0)
                return property.GetValue(_source)?.ToString();

            // A field is tried only when no usable property was found. A name matching neither
            // gives null.
            return type.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(_source)?.ToString();
        }

        protected virtual void SubdcribeToCollection()
        {
        }

        protected virtual void UnsubdcribeFromCollection()
        {
        }

        public void Dispose()
        {
            // After the first call Children is null, so repeated Dispose calls do nothing.
            if (Children == null)
                return;

            UnsubdcribeFromCollection();

            foreach (var child in Children)
                child?.Dispose();

            // Clearing the list lets a later GetChildren build fresh children, which GameContainer
            // relies on when it calls Dispose before rebuilding.
            Children = null;
        }
    }
}
