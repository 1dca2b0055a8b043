using System;
using System.Collections.Generic;
using AutomationApi.API;
using AutomationApi.Navigator.Container;
using Evtero;

namespace AutomationApi.Wrapper
{
    /// <summary>
    /// A game as the tests walk it: the tree of containers from a root (the game or one of its
    /// scenes) and the converter that turns containers into DTOs. Walk it on the game's thread.
    /// </summary>
    public abstract class AbstractGameWrapper : IDisposable
    {
        protected AbstractGameWrapper(Game game, object root, ISceneDtoConverter converter, IContainerFactory containerFactory)
        {
            Game = game;
            Converter = converter;
            Root = containerFactory.CreateGameComponentContainer(root, null);
        }

        public Game Game { get; }

        public ISceneDtoConverter Converter { get; }

        public IGameComponentContainer Root { get; }

        /// <summary>
        /// The containers of the tree that match, depth first in child order, the root included.
        /// </summary>
        public List<IGameComponentContainer> FindAll(Func<IGameComponentContainer, bool> predicate)
        {
            var found = new List<IGameComponentContainer>();
            var stack = new Stack<IGameComponentContainer>();
            stack.Push(Root);

            while (stack.Count > 0)
            {
                var container = stack.Pop();
                if (container == null)
                    continue;

                if (predicate(container))
                    found.Add(container);

                var children = container.GetChildren();
                for (var i = children.Count - 1; i >= 0; i--)
                    stack.Push(children[i]);
            }

            return found;
        }

        public void Dispose()
        {
            Root?.Dispose();
        }
    }
}
