using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ContentSystem.Resources;
using Evtero.Scene.V3;
using Evtero.Threading;
using Slots.Common.Machines.Resources;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// Builds a slot control: loads the scene its SlotResource (or SceneResource) attribute (or its base class's) names from the slot's
    /// content (its own package first, then the common ones, as the game hands them in), makes the control over the
    /// scene's root and initializes it.
    /// </summary>
    public class SlotUiControlFactory : ISlotUiControlFactory, IUiControlFactory
    {
        private readonly Evtero.Game _game;
        private List<ResourceFactory> _resourceFactories = new List<ResourceFactory>();
        private object[] _services = new object[0];

        /// <param name="game">The game whose thread makes the controls asked for asynchronously.</param>
        public SlotUiControlFactory(Evtero.Game game)
        {
            _game = game;
        }

        /// <param name="services">The slot's services that a control's constructor may take after its scene's root.</param>
        public void Initialize(IEnumerable<ResourceFactory> resourceFactories, params object[] services)
        {
            _resourceFactories = resourceFactories.ToList();
            _services = services;
        }

        public T CreateAndInitialize<T>(params object[] args) where T : UiControl
        {
            // A control that names none is built from the scene its base names (a machine's popup over the shared one).
            SceneResourceAttribute attribute = null;
            for (var type = typeof(T); attribute == null && type != null; type = type.BaseType)
                attribute = type.GetCustomAttribute<SceneResourceAttribute>(false);
            if (attribute == null)
                throw new InvalidOperationException($"{typeof(T).Name} names no scene resource");
            // A cancellation token handed with the names fills no placeholder.
            var names = args.Where(a => !(a is CancellationToken)).ToArray();
            // The constructor with the most parameters that takes the scene's root, then the slot's services (163's book:
            // the game session and the machine's event aggregator).
            var root = Load(attribute.GetResourceName(names));
            var constructor = typeof(T).GetConstructors().Where(c => c.GetParameters().Length > 0 && c.GetParameters()[0].ParameterType.IsInstanceOfType(root)
                && c.GetParameters().Skip(1).All(p => _services.Any(p.ParameterType.IsInstanceOfType))).OrderByDescending(c => c.GetParameters().Length).First();
            var control = (T)constructor.Invoke(constructor.GetParameters().Select((p, i) => i == 0 ? root : _services.First(p.ParameterType.IsInstanceOfType)).ToArray());
            // (its nodes looked up first, as the program's factory does: 450's coin reads them as it initializes, before its base)
            control.InitializeComponentsOnce();
            control.Initialize();
            return control;
        }

        /// <summary>
        /// Made on the game thread on a later turn of its loop, as a control's load completes: what its caller does after the
        /// call runs first (212's restored multiplier has the start's recovery wait on its feature, then lets it go on).
        /// </summary>
        public async Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl
        {
            await SwitchContext.To(_game.GameThreadEnvironment, true);
            return CreateAndInitialize<T>(args);
        }

        /// <summary>As CreateAndInitialize, or null where the slot's content holds no scene for the control.</summary>
        public T TryCreateAndInitialize<T>(params object[] args) where T : UiControl
        {
            try
            {
                return CreateAndInitialize<T>(args);
            }
            catch (InvalidOperationException e) when (e.Message.StartsWith("No scene"))
            {
                return null;
            }
        }

        private AbstractNode Load(string name)
        {
            Exception missing = null;
            foreach (var factory in _resourceFactories)
            {
                try
                {
                    var root = factory.Load<AbstractNode>(name);
                    if (root != null)
                    {
                        return root;
                    }
                }
                catch (Exception e)
                {
                    missing = e;
                }
            }
            throw new InvalidOperationException($"No scene {name} in the slot's content", missing);
        }
    }
}
