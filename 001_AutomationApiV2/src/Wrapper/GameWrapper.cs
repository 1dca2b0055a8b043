/*
 * Wraps a game for automation, with either the whole game or one scene object as the navigation
 * root. One name mapping is passed to both the DTO converter and the container factory.
 */
using AutomationApi.Navigator.Mapping;
using AutomationApi.V2.API;
using AutomationApi.V2.Mapping;
using AutomationApi.V2.Navigator.Container;
using Evtero;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using SceneV2Api = Evtero.Scene.V2;

namespace AutomationApi.V2.Wrapper
{
    class GameWrapper : AutomationApi.Wrapper.AbstractGameWrapper
    {
        /// <summary>
        /// The object casts send both public constructors to the protected overload; without the
        /// cast, the SceneObject constructor would call itself.
        /// </summary>
        public GameWrapper(Game game) : this(game, (object)game)
        { }

		public GameWrapper(Game game, SceneObject scene) : this(game, (object)scene)
		{ }

        protected GameWrapper(Game game, object root) : this(game, root, new SimpleEvteroTypeNameMapping())
        { }

        protected GameWrapper(Game game, object root, ISceneTypeNameMapping nameMapping) :
            base(game, root, new SceneDtoConverter(nameMapping), new ContainerFactoryV2(nameMapping, new SceneV2CustomAttributeProvider()))
        {}
    }
}
