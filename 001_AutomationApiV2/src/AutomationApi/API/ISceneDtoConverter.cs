using System.Collections.Generic;
using AutomationApi.API.Dto;
using AutomationApi.Navigator.Container;

namespace AutomationApi.API
{
    public interface ISceneDtoConverter
    {
        /// <summary>
        /// Each container as one node, without children.
        /// </summary>
        List<SceneDto> Convert(List<IGameComponentContainer> containerList);

        /// <summary>
        /// The container with its whole subtree.
        /// </summary>
        SceneContainerDto ConvertTree(IGameComponentContainer container);
    }
}
