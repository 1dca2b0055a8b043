using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ContentSystem;
using ContentSystem.Resources;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using XLog;

namespace Slots.Common.Screen
{
    /// <summary>
    /// The program's control factory: loads the scene that a control's SceneResource attribute
    /// names from the lobby's content (a remote bundle's scene from the bundle's folder), makes the
    /// control over the scene's root, looks up its nodes and initializes it. The arguments that are
    /// neither a container nor a cancellation token fill the name's numbered placeholders in order;
    /// a container among them receives the new control as its child. A control whose constructor
    /// takes services after its root node gets them from the program's container. It is the screen
    /// factories' resource manager.
    /// </summary>
    public class UiControlFactory : IUiControlFactory, IResourceManager
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(UiControlFactory));

        private readonly ResourceFactory _resourceFactory;
        private readonly Autofac.ILifetimeScope _scope;

        public UiControlFactory(IContentProvider contentProvider)
        {
            _resourceFactory = new ResourceFactory(contentProvider);
        }

        public UiControlFactory(IContentProvider contentProvider, Autofac.ILifetimeScope scope)
            : this(contentProvider)
        {
            _scope = scope;
        }

        public T CreateAndInitialize<T>(params object[] args) where T : UiControl
        {
            return Create<T>(LoadScene(ResourceName<T>(args)), args);
        }

        public Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl
        {
            return Task.FromResult(CreateAndInitialize<T>(args));
        }

        public T TryCreateAndInitialize<T>(params object[] args) where T : UiControl
        {
            string name = ResourceName<T>(args);
            AbstractNode root;
            try
            {
                root = LoadScene(name);
            }
            catch (Exception e)
            {
                Log.Info($"No scene {name} for {typeof(T).Name}: {e.Message}");
                return null;
            }
            return Create<T>(root, args);
        }

        private static string ResourceName<T>(object[] args)
        {
            var attribute = typeof(T).GetCustomAttribute<SceneResourceAttribute>(true)
                            ?? throw new InvalidOperationException($"{typeof(T).Name} names no scene resource");
            object[] names = args.Where(a => !(a is ContainerNode) && !(a is CancellationToken)).ToArray();
            return attribute.GetResourceName(names);
        }

        private AbstractNode LoadScene(string name)
        {
            return _resourceFactory.Load<AbstractNode>(name)
                   ?? throw new InvalidOperationException($"No scene {name} in the content");
        }

        /// <summary>
        /// The control's nodes are looked up before it is initialized, as controls that initialize
        /// themselves without the base rely on.
        /// </summary>
        private T Create<T>(AbstractNode root, object[] args) where T : UiControl
        {
            var control = (T)Construct(typeof(T), root);
            control.InitializeComponentsOnce();
            control.Initialize();
            args.OfType<ContainerNode>().FirstOrDefault()?.AddChild(control);
            return control;
        }

        /// <summary>
        /// The constructor with the most parameters that takes the scene's root first; each
        /// parameter after it is resolved from the container (one with a default keeps it where
        /// the container has none of its type).
        /// </summary>
        private object Construct(Type type, AbstractNode root)
        {
            if (_scope == null)
            {
                return Activator.CreateInstance(type, root);
            }
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().Length > 0 && c.GetParameters()[0].ParameterType.IsInstanceOfType(root))
                .OrderByDescending(c => c.GetParameters().Length)
                .First();
            var parameters = constructor.GetParameters();
            var values = new object[parameters.Length];
            values[0] = root;
            for (int i = 1; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                values[i] = parameter.HasDefaultValue && !Autofac.ResolutionExtensions.IsRegistered(_scope, parameter.ParameterType)
                    ? parameter.DefaultValue
                    : Autofac.ResolutionExtensions.Resolve(_scope, parameter.ParameterType);
            }
            return constructor.Invoke(values);
        }
    }
}
