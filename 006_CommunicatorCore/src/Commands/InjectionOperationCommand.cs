/*
 * Pairs an injection Guid with the Repeat or Cancel operation to apply to it.
 */
namespace Communicator.Core.Commands
{
    using System;
    using Communicator.Core.Responses;

    public class InjectionOperationCommand
    {
        public Guid Id { get; set; }

        public InjectionOperation Operation { get; set; }
    }
}
