/*
 * Bundles a ZipData byte array with a target selector, a scene name and a Times count. The full
 * constructor gives the Injection entity a fresh Guid id, uses the description as its title, and
 * wraps the path in a NodeSelectorByPath. The empty constructor leaves every property at its
 * default, null or zero.
 */
namespace Communicator.Core.Commands
{
    using System;
    using Communicator.Core.Responses;
    using Communicator.Core.Selectors;

    public class InjectScenePartCommand
    {
        public InjectScenePartCommand()
        {
        }

        public InjectScenePartCommand(byte[] zipData, NodePath path, string sceneName, int numberOfTimes, string description)
        {
            Entity = new Injection()
            {
                Id = Guid.NewGuid(),
                Title = description
            };
            ZipData = zipData;
            Selector = new NodeSelectorByPath(path);
            SceneName = sceneName;
            Times = numberOfTimes;
        }

        public Injection Entity { get; set; }

        public byte[] ZipData { get; set; }

        public string SceneName { get; set; }

        /// <summary>
        /// Path to start searching a node from
        /// </summary>
        public NodeSelector Selector { get; set; }


        public int Times { get; set; }
    }
}
