using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;
using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// The ordered list of a machine's components as its builder puts it together: each entry is a
    /// component type (with the arguments it is made with, and the segment condition that makes it
    /// available), resolved from the machine's lifetime scope once the list is done.
    /// </summary>
    public class SlotBootstrapper
    {
        private readonly List<Registration> _registrations = new List<Registration>();

        public SlotBootstrapper(ILifetimeScope scope)
        {
            Scope = scope;
        }

        public ILifetimeScope Scope { get; }

        /// <summary>The component types in their order.</summary>
        public IEnumerable<Type> ComponentTypes => _registrations.Select(r => r.Type);

        public T Resolve<T>(params Parameter[] parameters)
        {
            return Scope.Resolve<T>(parameters);
        }

        /// <summary>Adds T at the end of the list; the arguments go to its constructor by type.</summary>
        public SlotBootstrapper AddComponent<T>(params object[] arguments)
        {
            _registrations.Add(new Registration(typeof(T), arguments, null));
            return this;
        }

        /// <summary>Adds T at the end of the list, resolved by the name the machine's module registers it under.</summary>
        public SlotBootstrapper AddNamedComponent<T>(string name)
        {
            _registrations.Add(new Registration(typeof(T), new object[0], null, name));
            return this;
        }

        public SlotBootstrapper RemoveComponent<T>()
        {
            _registrations.RemoveAll(r => r.Type == typeof(T));
            return this;
        }

        /// <summary>Puts TNew in TOld's place.</summary>
        public SlotBootstrapper ReplaceComponent<TOld, TNew>()
        {
            _registrations[IndexOf(typeof(TOld))] = new Registration(typeof(TNew), new object[0], null);
            return this;
        }

        /// <summary>Adds TNew right after TAnchor, which must be in the list.</summary>
        public SlotBootstrapper InsertAfter<TNew, TAnchor>()
        {
            _registrations.Insert(IndexOf(typeof(TAnchor)) + 1, new Registration(typeof(TNew), new object[0], null));
            return this;
        }

        /// <summary>Moves TMoved, already in the list, right before TAnchor.</summary>
        public SlotBootstrapper MoveBefore<TMoved, TAnchor>()
        {
            var moved = _registrations[IndexOf(typeof(TMoved))];
            _registrations.Remove(moved);
            _registrations.Insert(IndexOf(typeof(TAnchor)), moved);
            return this;
        }

        public ComponentRegistrationBuilder BuildComponentRegistration<T>()
        {
            return new ComponentRegistrationBuilder(this, typeof(T));
        }

        /// <summary>
        /// Resolves the listed components in their order, leaving out those whose segment condition the
        /// user's features don't meet.
        /// </summary>
        public ISlotComponent[] BuildComponents()
        {
            var features = _registrations.Any(r => r.Condition != null) ? Scope.Resolve<IFeaturesChecker>() : null;
            return _registrations
                .Where(r => r.Condition == null || r.Condition(features))
                .Select(r => (ISlotComponent)(r.Name != null ? Scope.ResolveNamed(r.Name, r.Type)
                    : Scope.Resolve(r.Type, r.Arguments.Select(a => (Parameter)new TypedParameter(a.GetType(), a)))))
                .ToArray();
        }

        private int IndexOf(Type type)
        {
            var index = _registrations.FindIndex(r => r.Type == type);
            if (index < 0)
                throw new InvalidOperationException($"{type.Name} is not among the slot's components.");
            return index;
        }

        private sealed class Registration
        {
            public Registration(Type type, object[] arguments, Func<IFeaturesChecker, bool> condition, string name = null)
            {
                Type = type;
                Arguments = arguments;
                Condition = condition;
                Name = name;
            }

            public string Name { get; }

            public Type Type { get; }

            public object[] Arguments { get; }

            public Func<IFeaturesChecker, bool> Condition { get; }
        }

        /// <summary>A component added only for the segments that a condition on the user's features lets in.</summary>
        public sealed class ComponentRegistrationBuilder
        {
            private readonly SlotBootstrapper _bootstrapper;
            private readonly Type _type;
            private Func<IFeaturesChecker, bool> _condition;

            internal ComponentRegistrationBuilder(SlotBootstrapper bootstrapper, Type type)
            {
                _bootstrapper = bootstrapper;
                _type = type;
            }

            public ComponentRegistrationBuilder AvailableWithSegmentCondition(Func<IFeaturesChecker, bool> condition)
            {
                _condition = condition;
                return this;
            }

            public SlotBootstrapper BuildRegistration()
            {
                _bootstrapper._registrations.Add(new Registration(_type, new object[0], _condition));
                return _bootstrapper;
            }
        }
    }
}
