/*
 * Marks an instance method as the handler for one command type, which the command processor base
 * class finds by reflection and registers under CommandType.
 */
using System;

namespace Communicator.Core
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandHandlerAttribute : Attribute
    {
        private readonly Type _commandType;

        public Type CommandType => _commandType;

        public CommandHandlerAttribute(Type commandType)
        {
            _commandType = commandType;
        }
    }
}
