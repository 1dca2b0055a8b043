/*
 * Builds navigator containers for scene sources: a SceneObject gets a SceneObjectContainer, the
 * game gets a GameContainer, and anything else gets an EmptyContainer. Each container is handed
 * the factory that will build its own children.
 */
using AutomationApi.Navigator.Container;
using AutomationApi.Navigator.Container.CustomAttributes;
using AutomationApi.Navigator.Mapping;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;

namespace AutomationApi.V2.Navigator.Container
{
    class ContainerFactoryV2 : IContainerFactory
    {
        readonly IContainerFactory _defaultFactory;
        readonly ISceneTypeNameMapping _nameMapping;
        readonly SceneV2CustomAttributeProvider _v2AttributeProvider;

        public ContainerFactoryV2(ISceneTypeNameMapping nameMapping, SceneV2CustomAttributeProvider v2AttributeProvider, IContainerFactory defaulFactory = null)
        {
            _nameMapping = nameMapping;
            _v2AttributeProvider = v2AttributeProvider;
            // When no default factory is supplied, this instance also builds the children, so one
            // factory creates the whole tree. Passing another factory lets it take over child
            // creation.
            _defaultFactory = defaulFactory ?? this;
        }

        public IGameComponentContainer CreateGameComponentContainer(object source, IGameComponentContainer parent)
        {
            if (source == null)
                return null;

            if(source is SceneObject)
                return new SceneObjectContainer((SceneObject)source, _defaultFactory, _nameMapping, parent, _v2AttributeProvider);
            if (source is Game)
                return new GameContainer((Game)source, _defaultFactory, _nameMapping);

            // A source that is not a GameComponent reaches EmptyContainer as null through the as
            // cast.
            return new EmptyContainer(source as GameComponent, _defaultFactory, _nameMapping, parent, _v2AttributeProvider);
        }
    }

    /// <summary>
    /// Closes SceneV2Container over SceneObject; the copy constructor forwards to the base copy.
    /// </summary>
    class SceneObjectContainer : SceneV2Container<SceneObject>{
        public SceneObjectContainer(SceneObject source, IContainerFactory factory, ISceneTypeNameMapping typeNameMapping, IGameComponentContainer parent, ICustomAttributeProvider customAttributeProvider)
        : base(source, factory, typeNameMapping, parent, customAttributeProvider) { }

        public SceneObjectContainer(SceneV2Container<SceneObject> other) : base(other){}
    }
}
