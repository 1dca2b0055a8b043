using System;
using System.Threading.Tasks;
using Autofac;

namespace Slots.Common.Controllers
{
    /// <summary>
    /// Makes the controllers a flow asks for from the machine's scope (a controller with a result is initialized before
    /// it is handed on; any other, a button's controller, is handed on as made). Its parameters, where given, go to the
    /// controller's constructor by their type.
    /// </summary>
    public class ControllerFactory : IControllerFactory
    {
        private readonly ILifetimeScope _scope;

        public ControllerFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public IControllerBuilder<T> CreateEx<T>(object parameters) where T : class
        {
            return new Builder<T>(() => parameters == null
                ? _scope.Resolve<T>()
                : _scope.Resolve<T>(new TypedParameter(parameters.GetType(), parameters)));
        }

        private sealed class Builder<T> : IControllerBuilder<T> where T : class
        {
            private readonly Func<T> _make;

            public Builder(Func<T> make)
            {
                _make = make;
            }

            public async Task<T> BuildAsync()
            {
                var controller = _make();
                var initialize = controller.GetType().GetMethod("InitializeAsync", Type.EmptyTypes);
                if (initialize != null && initialize.ReturnType == typeof(Task))
                {
                    await (Task)initialize.Invoke(controller, null);
                }
                return controller;
            }
        }
    }
}
