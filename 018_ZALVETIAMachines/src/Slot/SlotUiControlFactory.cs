using System;
using System.Reflection;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Slots.Common.Machines;
using Slots.Common.Machines.Resources;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// Builds a slot control: loads the scene its SlotResource (or SceneResource) attribute names through the
    /// machine's resource factory, makes the control over the scene's root and initializes it.
    /// </summary>
    public class SlotUiControlFactory : ISlotUiControlFactory
    {
        private readonly IResourceFactory _resourceFactory;

        public SlotUiControlFactory(IResourceFactory resourceFactory)
        {
            _resourceFactory = resourceFactory;
        }

        public T CreateAndInitialize<T>(params object[] args) where T : UiControl
        {
            var attribute = typeof(T).GetCustomAttribute<SceneResourceAttribute>(false)
                            ?? throw new InvalidOperationException($"{typeof(T).Name} names no scene resource");
            var root = _resourceFactory.Load<AbstractNode>(attribute.GetResourceName(args));
            if (root == null)
            {
                throw new InvalidOperationException($"No scene {attribute.GetResourceName(args)} for {typeof(T).Name}");
            }
            var control = (T)Activator.CreateInstance(typeof(T), root);
            control.Initialize();
            return control;
        }

        public Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl
        {
            return Task.FromResult(CreateAndInitialize<T>(args));
        }
    }
}
