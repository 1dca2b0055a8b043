/*
 * Routes command objects to handler delegates keyed by the command's runtime type. During
 * construction, reflection collects every instance method carrying CommandHandlerAttribute into
 * Handlers, and RegisterCommandHandler can add more later. Process moves onto the game thread
 * environment unless the game is Listening, then runs each handler queued for that type in order
 * and returns the last one's result. A thrown exception, or a type with no handlers, becomes an
 * AckResponse with code -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Evtero;
using Evtero.Threading;

#pragma warning disable 4014

namespace Communicator.Core
{
    public abstract class CommandProcessorBase
    {
        protected readonly GameV3 _game;

        protected Task<object> TaskFromAckResponse()
        {
            return Task.FromResult<object>(new Responses.AckResponse());
        }

        protected Task<object> TaskFromAckResponse(int code, string message)
        {
            return Task.FromResult<object>(new Responses.AckResponse(code, message));
        }

        /// <summary>
        /// Each queue keeps handlers in registration order, and all of them run for one command;
        /// the map is public, so it can also be changed without going through AddHandler.
        /// </summary>
        public readonly Dictionary<Type, Queue<Func<object, Task<object>>>> Handlers = new Dictionary<Type, Queue<Func<object, Task<object>>>>();

        private void AddHandler(Type type, Func<object, Task<object>> handler)
        {
            // The queue is created on the first registration for a type, so a second handler for
            // the same type is appended rather than replacing the first.
            if (!Handlers.TryGetValue(type, out var handlers))
            {
                handlers = new Queue<Func<object, Task<object>>>(1);
                Handlers[type] = handlers;
            }

            handlers.Enqueue(handler);
        }

        private void InitHandlers()
        {
            Handlers.Clear();

            // GetRuntimeMethods on the runtime type includes non-public methods, so attributed
            // handlers may be private members of the subclass.
            foreach (var h in GetType()
                            .GetRuntimeMethods()
                            .Where(mi => !mi.IsStatic && mi.GetCustomAttributes(true).Any(attr => attr is CommandHandlerAttribute))
                            .Select(method =>
                            {
                                var attr = method.GetCustomAttribute<CommandHandlerAttribute>(true);
                                // The delegate captures the MethodInfo and this, so an attributed
                                // method must take one parameter and return Task<object>, or the
                                // call or cast throws when the command arrives.
                                return attr != null ? Tuple.Create(attr.CommandType, new Func<object, Task<object>>(command => (Task<object>) method.Invoke(this, new[] {command}))) : null;
                            }))
            {
                AddHandler(h.Item1, h.Item2);
            }
        }

        protected virtual IEnumerable<Func<object, Task<object>>> GetHandlers<TCommand>()
        {
            return GetHandlers(typeof(TCommand));
        }

        protected virtual IEnumerable<Func<object, Task<object>>> GetHandlers(Type commandType)
        {
            return Handlers.TryGetValue(commandType, out var handlers) ? handlers : Enumerable.Empty<Func<object, Task<object>>>();
        }

        protected CommandProcessorBase(GameV3 game)
        {
            // InitHandlers uses GetType, so it finds the concrete subclass's handlers even though
            // the subclass constructor body has not run yet and _game is still unset.
            InitHandlers();

            _game = game;
        }

        public virtual void RegisterCommandHandler<T>(Func<object, Task<object>> handler)
        {
            AddHandler(typeof(T), handler);
        }

        public virtual async Task<object> Process(object cmd)
        {
            // When the game is not Listening, the rest of Process continues after switching to the
            // game thread environment, so handlers run there.
            if (_game.GameState != GameState.Listening)
            {
                await SwitchContext.To(_game.GameThreadEnvironment, false);
            }

            return await HandleCommand(cmd);
        }

        private async Task<object> HandleCommand(object cmd)
        {
            object response = null;

            // By default the lookup matches the exact runtime type only, so a handler registered
            // for a base type is not used.
            var handlers = GetHandlers(cmd.GetType());
            var count = 0;

            foreach (var handler in handlers)
            {
                count++;
                // Only the last handler's result survives; with two handlers returning A then B,
                // the caller gets B.
                response = null;

                try
                {
                    response = await handler(cmd);
                }
                catch (Exception ex)
                {
                    // The first exception ends the loop, so later handlers are skipped, and the
                    // message includes the exception's full text.
                    return new Responses.AckResponse(-1, "Some exception accured exception=" + ex);
                }
            }

            // count separates "no handlers" from a handler that returned null, which is passed
            // back as null.
            return count > 0 ? response : new Responses.AckResponse(-1, "The Command is not supported, command=" + cmd.GetType().Name);
        }
    }
}
