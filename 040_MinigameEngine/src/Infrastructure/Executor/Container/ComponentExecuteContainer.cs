/*
 * Turns a component-action XML element into executors that drive element state machines and set
 * element properties. Load must run first. It stores the element-id, event-id and from-state
 * expressions, the loop flag, the iteration count and the property list. GetExecutorCore then
 * evaluates these against the message context and pairs them with element ids by index. It builds
 * a state executor for each element that has an event id, and a property-change executor for each
 * element and each property that has values. When more than one executor results, they are wrapped
 * in one group that waits for all of them.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Xml;

    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.Message;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;

    public class ComponentExecuteContainer : ElementExecuteContainer
    {
        private const string RootSceneId = "root";

        private const string EventIdAttribute = "eventId";

        private const string LoopAttribute = "loop";

        private const string IterationsAttribute = "iterations";

        private const string PropertyCollectionElement = "properties";

        private const string PropertyElement = "property";

        private const string ValueAttribute = "value";

        private const string NameAttribute = "name";

        private const string DataFormatAttribute = "dataFormat";
        private const string FromStateAttribute = "fromState";

        /// <summary>
        /// An expression, not a literal: GetExecutorCore evaluates it to a list whose entry at
        /// index i is the state id that element i is driven to.
        /// </summary>
        public string EventId;
        /// <summary>
        /// Evaluated the same way as EventId; an empty entry for an element yields a plain state
        /// executor instead of one that also names a starting state.
        /// </summary>
        public string FromState;
        

        protected int IterationCount;

        /// <summary>
        /// Keyed by the raw name attribute text; the key is itself evaluated as an expression each
        /// time executors are built.
        /// </summary>
        public Dictionary<string, ComponentProperty> Properties { get; private set; }

        public ComponentExecuteContainer()
            : base(ExecuteType.ComponentAction)
        {
            this.Properties = new Dictionary<string, ComponentProperty>();
            this.IterationCount = 1;
        }

        public override void Load(XmlNode el)
        {
            base.Load(el);
            this.EventId = el.GetAttributeAsString(EventIdAttribute);
            // The flag depends only on whether the attribute exists, so loop="false" also turns
            // looping on.
            this.Loop = el.Attribute(LoopAttribute) != null;
            this.FromState = el.GetAttributeAsString(FromStateAttribute);
            var iterations = el.GetAttributeAsString(IterationsAttribute);
            if (!string.IsNullOrEmpty(iterations))
            {
                // Convert.ToInt32 throws a FormatException for non-numeric text, which aborts
                // loading.
                this.IterationCount = Convert.ToInt32(iterations);
            }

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

                    // Dictionary.Add throws ArgumentException if two property elements share a
                    // name.
                    this.Properties.Add(nameAttribute, exp);
                }
            }
        }

        /// <summary>
        /// Get executor without cache checking
        /// </summary>
        protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, List<string> elements, MessageContext context)
        {
            // With no target elements nothing is built, even when properties are defined.
            if (!elements.Any())
            {
                return Enumerable.Empty<IOnceExecute>();
            }

            var actions = new List<IOnceExecute>();
            var eventIds = context.EvalAsEnumerable<string>(this.EventId).ToList();
            var fromStateids = context.EvalAsEnumerable<string>(this.FromState).ToList();

            // No evaluated event ids means no state executors; properties are still processed
            // below.
            if (eventIds.Any())
            {
                for (int i = 0; i < elements.Count; ++i)
                {
                    // Values are paired by position: element i gets event id i and from-state id
                    // i, and an element whose event id comes back null gets no state executor.
                    var eventId = eventIds.GetValueByIndex(i);
                    var fromStateId = fromStateids.GetValueByIndex(i);

                    var elementId = elements[i];
                    if (eventId != null)
                    {
                        actions.Add(this.CreateStateExecuter(scene, elementId, eventId, fromStateId, this.Loop, this.IterationCount));
                    }
                }
            }

            foreach (var kvp in this.Properties)
            {
                // A formatter is looked up only when dataFormat is non-empty; otherwise values are
                // evaluated unformatted.
                var formatter = !string.IsNullOrEmpty(kvp.Value.DataFormat)
                    ? FormatHelper.GetFormatter(kvp.Value.DataFormat)
                    : null;
                var values = context.EvalAsEnumerable<object>(kvp.Value.Value, formatter).ToList();
                // If the value expression evaluates to nothing, this property is skipped for every
                // element.
                if (values.Any())
                {
                    for (int i = 0; i < elements.Count; ++i)
                    {
                        var value = values.GetValueByIndex(i);
                        var elementId = elements[i];

                        // The property name is evaluated for both the lookup and the step.
                        var propertySet = GetPropertySet(scene, elementId, context.EvalAsString(kvp.Key), value);
                        // Property changes are always created as initial, while state executors
                        // take the container's IsInitial; two elements, two event ids and one
                        // property give four executors, grouped below.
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

            return actions;
        }

        private StateOnceExecute CreateStateExecuter(
            ContainerNode scene,
            string elementId,
            string eventId,
            string fromState,
            bool loop,
            int iteration = 1) 
        {
            // If the element id does not resolve, the first element having a state with the event
            // id is used instead, so a state match can still succeed.
            var abstractElement = scene.FindByUniqueId(elementId, '.')
                                  ?? scene.FindElementsByStateId(eventId).FirstOrDefault();
            var component = abstractElement as ControlNode;
            var stateMachine = component?.StateMachine;

            if (abstractElement == null)
            {
                throw new ArgumentException($"Can't to find element: {elementId} with state: {eventId}");
            }

            // An element that is not a ControlNode has no state machine, so it lands here as a
            // missing state rather than a missing element.
            var state = stateMachine?.FindStateById(eventId);
            if (state == null)
            {
                throw new ArgumentException(string.Format("The element's {0} state machine does not contains state with id: {1}.", elementId, eventId));
            }

            if (!string.IsNullOrEmpty(fromState))
            {
                var fromKvp = stateMachine?.FindStateById(fromState);
                if (fromKvp == null)
                {
                    throw new ArgumentException(string.Format("The element's {0} state machine does not contains state with id: {1}.", elementId, fromState));
                }

                return new StateFromOnceExecute(
                    stateMachine,
                    state,
                    fromKvp,
                    loop,
                    this.IsInitial,
                    iteration);
            }


            return new StateOnceExecute(
                        stateMachine,
                        state,
                        loop,
                        this.IsInitial,
                        iteration);

        }

        /// <summary>
        /// Resolves every element matching the id, keeps those exposing the named property, and
        /// converts the value to that property's type; the one converted value is shared by all
        /// kept elements.
        /// </summary>
        private static Tuple<List<AbstractNode>, object> GetPropertySet(
            ContainerNode scene,
            string elementId,
            string propertyName,
            object value)
        {
            var elementCollection = scene.FindAllByUniqueId(elementId, '.').ToList();
            // Only when no element matches does the id root, compared case-insensitively, fall
            // back to the scene node itself.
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
                // Enum names are parsed case-insensitively, so "left" matches a member named Left;
                // unknown names throw ArgumentException.
                typeValue = Enum.Parse(type, value.ToString(), true);
            }
            else
            {
                // Other types go through Convert.ChangeType, which needs an IConvertible source;
                // for example the string "3" into an int property gives 3.
                typeValue = Convert.ChangeType(value, type);
            }

            return new Tuple<List<AbstractNode>, object>(containsProperty, typeValue);
        }
    }
}
