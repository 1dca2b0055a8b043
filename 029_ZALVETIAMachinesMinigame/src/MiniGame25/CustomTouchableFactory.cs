using System.Collections.Generic;
using MinigameEngine.Core.Components;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Interface;
using Evtero.Components;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Minigame.MiniGame25
{
    internal class CustomTouchableFactory : TouchableFactory
    {
        public CustomTouchableFactory(SceneObject scene, IResourceManager resourceManager)
            : base(scene, resourceManager)
        {            
        }

        /// <summary>
        /// Only the buttons component is replaced, with ButtonsComponentOld. All other touchable
        /// creation comes from the base factory.
        /// </summary>
        protected override IButtonsComponent GetButtonComponent(List<GameComponent> buttons, ComponentConfiguration configuration, GameComponent rootScene)
        {
            return new ButtonsComponentOld(buttons, configuration, rootScene as SceneObject);
        }
    }
}
