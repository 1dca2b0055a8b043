/*
 * Records deferred commands in the order they are added, exposes them through a read-only view,
 * and empties the list for reuse; the creator struct builds new empty lists.
 */
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Graphics.Deferred
{
    public struct CommandListCreator : ICreator<CommandList>
    {
        public CommandList Create()
        {
            return new CommandList();
        }
    }

    public class CommandList
    {
        private readonly List<AbstractCommand> _commands;

        public CommandList()
        {
            // Starts with room for 100 commands, and Clear keeps that capacity.
            _commands = new List<AbstractCommand>(100);
        }

        public void AddCommand(AbstractCommand command) => _commands.Add(command);

        public IReadOnlyList<AbstractCommand> Commands => _commands;

        public void Clear() => _commands.Clear();
    }
}
