/*
 * Makes the touchable factory hand every buttons component it builds to ButtonsComponentOld. It
 * overrides only GetButtonComponent, so all other component building is inherited unchanged from
 * TouchableFactory.
 */
using System.Collections.Generic;
using MinigameEngine.Core.Components;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Interface;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Machines.Minigame.MiniGame25
{
    internal class CustomTouchableFactory : TouchableFactory
    {
        public CustomTouchableFactory(ContainerNode scene, IResourceManager resourceManager)
            : base(scene)
        {            
        }

        protected override IButtonsComponent GetButtonComponent(List<AbstractButtonNode> buttons, ComponentConfiguration configuration, ContainerNode rootScene)
        {
            // Each buttons component made here wraps the given buttons, configuration and root
            // scene.
            return new ButtonsComponentOld(buttons, configuration, rootScene);
        }
    }
}
