/*
 * Pairs one root GameComponent with an array of GameComponent nodes.
 */
using Evtero.Components;

namespace Evtero.Scene.V3.Builders.V3
{
    public struct NodeBuilderResult
    {
        public GameComponent Root;
        public GameComponent[] Nodes;
    }
}
