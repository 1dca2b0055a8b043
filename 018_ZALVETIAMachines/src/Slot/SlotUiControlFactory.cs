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
    public class SlotUiControlFactory : ISlotUiControlFactory
    {
        private readonly Evtero.Game _game;
        private List<ResourceFactory> _resourceFactories = new List<ResourceFactory>();

        /// <param name="game">The game whose thread makes the controls asked for asynchronously.</param>
        public SlotUiControlFactory(Evtero.Game game)
        {
            _game = game;
        }

        public void Initialize(IEnumerable<ResourceFactory> resourceFactories)
        {
            _resourceFactories = resourceFactories.ToList();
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
            var control = (T)Activator.CreateInstance(typeof(T), Load(attribute.GetResourceName(names)));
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
