/*
 * Maps an action type to a newly created container; each call returns a fresh instance, so no
 * container is shared between calls.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System;

    /// <summary>
    /// Factory for different type of action containers.
    /// </summary>
    public static class ExecuteFactory
    {
        /// <summary>
        /// Create container for action by action type.
        /// </summary>
        /// <param name="type">Type of action.</param>
        /// <returns>Action Container.</returns>
        public static IExecuteContainer CreateContainer(ExecuteType type)
        {
            switch (type)
            {
                case ExecuteType.EmptyAction:
                    return new EmptyActionExecuteContainer();
                case ExecuteType.ComponentAction:
                    return new ComponentExecuteContainer();
                case ExecuteType.IncrementAction:
                // IncrementAction and CounterAction share one container class, whose constructor
                // always passes IncrementAction as its own type.
                case ExecuteType.CounterAction:
                    return new CounterTextExecuteContainer();
                case ExecuteType.MoveElementAction:
                    return new MoveExecuteContainer();
                case ExecuteType.DynamicAction:
                    return new DynamicExecuteContainer();
                case ExecuteType.Sound:
                    // Sound also gets an empty-action container, whose own type is EmptyAction.
                    return new EmptyActionExecuteContainer();
                case ExecuteType.AddComponentAction:
                    return new AddElementExecuteContainer();
                case ExecuteType.RemoveComponentAction:
                    return new RemoveElementExecuteContainer();
                case ExecuteType.RotateElementAction:
                    return new RotateExecuteContainer();
                case ExecuteType.ComponentTransition:
                    return new ComponentTransitionExecuteContainer();
                default:
                    // Any type without a case, including values outside the enum, throws
                    // ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
