/*
 * Turns a component-transition XML element into executors that fire named transitions on element
 * state machines and set element properties. Load stores the transition-id and element-id
 * expressions and the property list. GetExecutorCore evaluates them against the message context
 * and pairs their entries with element ids by index. It builds a transition executor for each
 * element with a transition id, plus a property-change executor for each element and each property
 * with values. More than one executor is wrapped in a group that waits for all.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Evtero;
    using Evtero.Actions.Interval;
    using Evtero.Fsm;
    using Evtero.Components;
    using Evtero.Scene.V3;
    using Evtero.Xml;

    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;
    using MinigameEngine.Infrastructure.Executor.Message;

    internal class ComponentTransitionExecuteContainer : ElementExecuteContainer
    {
        private const string RootSceneId = "root";

        private const string TransitionIdAttribute = "transitionId";

        private const string PropertyCollectionElement = "properties";

        private const string PropertyElement = "property";

        private const string ValueAttribute = "value";

        private const string NameAttribute = "name";

        private const string DataFormatAttribute = "dataFormat";

        /// <summary>
        /// An expression evaluated into one transition id per element index.
        /// </summary>
        public string TransitionId;
        /// <summary>
        /// Passed to the transition executors and the group built here; Load in this class does not
        /// assign it.
        /// </summary>
        public bool IsInitial { get; set; }
        /// <summary>
        /// Keyed by the raw name attribute; a repeated name makes Load throw from Dictionary.Add.
        /// </summary>
        public Dictionary<string, ComponentProperty> Properties { get; private set; }
        public ComponentTransitionExecuteContainer() : base(ExecuteType.ComponentTransition)
        {
            this.Properties = new Dictionary<string, ComponentProperty>();
        }

        public override void Load(XmlNode el)
        {
            base.Load(el);
            this.TransitionId = el.GetAttributeAsString(TransitionIdAttribute);

            // Property elements lacking name or value are skipped.
            foreach (var node in el.Descendants(PropertyElement))
            {
                var nameAttribute = node.Attribute(NameAttribute);
                var valueAttribute = node.Attribute(ValueAttribute);
                if (nameAttribute != null && valueAttribute != null)
                {
                    var exp = new ComponentProperty { Value = valueAttribute };

                    var dataFormatAttribute = node.Attribute(DataFormatAttribute);
                    if (dataFormatAttribute != null)
                    {
                        exp.DataFormat = dataFormatAttribute;
                    }

                    this.Properties.Add(nameAttribute, exp);
                }
            }
        }

        /// <summary>
        /// Get executor without cache checking
        /// </summary>
        protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, List<string> elements, MessageContext context)
        {
            if (!elements.Any())
            {
                return Enumerable.Empty<IOnceExecute>();
            }

            var actions = new List<IOnceExecute>();
            var transitionIds = context.EvalAsEnumerable<string>(this.TransitionId).ToList();

            // Without evaluated transition ids no transition executors are built, but property
            // changes still are.
            if (transitionIds.Any())
            {
                for (int i = 0; i < elements.Count; ++i)
                {
                    // Element i is paired with transition id i; a null entry skips that element's
                    // transition.
                    var transitionId = transitionIds.GetValueByIndex(i);
                    var elementId = elements[i];
                    if (transitionId != null)
                    {
                        actions.Add(this.CreateStateExecuter(scene, elementId, transitionId));
                    }
                }
            }
            
            foreach (var kvp in this.Properties)
            {
                var formatter = !string.IsNullOrEmpty(kvp.Value.DataFormat)
                    ? FormatHelper.GetFormatter(kvp.Value.DataFormat)
                    : null;
                
                var values = context.EvalAsEnumerable<object>(kvp.Value.Value, formatter).ToList();
                // An empty evaluation skips the property for all elements; otherwise element i
                // receives value i, converted to the property's type by GetPropertySet.
                if (values.Any())
                {
                    for (int i = 0; i < elements.Count; ++i)
                    {
                        var value = values.GetValueByIndex(i);
                        var elementId = elements[i];

                        var propertySet = GetPropertySet(scene, elementId, context.EvalAsString(kvp.Key), value);
                        // Property changes are always flagged initial, independent of IsInitial.
                        actions.Add(new PropertyChangeOnceExecute(propertySet.Item1, propertySet.Item2, context.EvalAsString(kvp.Key), isInitial: true));
                    }
                }
            }

            // making the actions run in sync
            if (actions.Count > 1)
            {
                // only when count bigger than one to filter unneccesary actions
                return
                    new[] { new GroupOnceExecute(actions, this.IsInitial, GroupWaitType.All) };
            }

            // Zero or one executor is returned without a group.
            return actions;
        }

        private TransitionOnceExecute CreateStateExecuter(
            ContainerNode scene,
            string elementId,
            string transitionId) 
        {
            // The caller already drops null ids, so only an empty string reaches this check.
            if (string.IsNullOrEmpty(transitionId))
            {
                throw new ArgumentException($"The Transition with id: {transitionId} is empty.");
            }
            // The element must resolve and be a ControlNode; the transition id itself is not
            // checked against its state machine here.
            var element = scene.FindByUniqueId(elementId, '.') as ControlNode;
            if (element == null)
            {
                throw new ArgumentException($"Can't to find element: {elementId}");
            }

            return new TransitionOnceExecute(element.StateMachine, transitionId, this.IsInitial);

        }

        /// <summary>
        /// Resolves all elements matching the id; when nothing matches, root (compared
        /// case-insensitively) falls back to the scene. It keeps the elements that have the
        /// property and converts the value to the type found on the first of them.
        /// </summary>
        private static Tuple<List<AbstractNode>, object> GetPropertySet(
            ContainerNode scene,
            string elementId,
            string propertyName,
            object value)
        {
            var elementCollection = scene.FindAllByUniqueId(elementId, '.').ToList();
            if (!elementCollection.Any() && string.Compare(elementId, RootSceneId, StringComparison.OrdinalIgnoreCase) == 0)
            {
                elementCollection.Add(scene);
            }

            var containsProperty = elementCollection.Where(x => x.GetPropertyMap().ContainsProperty(propertyName)).ToList();
            if (!containsProperty.Any())
            {
                throw new ArgumentException(
                    $"There are no elements with id: {elementId} and property {propertyName}");
            }

            var type = containsProperty.First().GetPropertyMap().GetPropertyHolder(propertyName).PropertyType.Type;
            object typeValue;
            if (type.GetTypeInfo().IsEnum)
            {
                // Enum values parse case-insensitively from the value's text; other types use
                // Convert.ChangeType.
                typeValue = Enum.Parse(type, value.ToString(), true);
            }
            else
            {
                typeValue = Convert.ChangeType(value, type);
            }

            return new Tuple<List<AbstractNode>, object>(containsProperty, typeValue);
        }
    }
}
