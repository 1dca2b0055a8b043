/*
 * Turns one configured step into executors. GetExecuter chooses by Type: an action looked up in
 * the caller's dictionary, a state on an element's state machine, a timed empty action, or a
 * property change on bitmap text elements. Placeholders such as "{0}" in the element, event and
 * property names are filled from the caller's parameters. For State, one parameter can expand into
 * one executor per item. IsInitial is passed to every executor built here.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class ExecuteContainer
    {
        public ExecuteContainer(ExecuteType type)
        {
            Type = type;
        }

        public ExecuteType Type { get; set; }

        public int ActionDuration { get; set; }

        public string ActionName { get; set; }

        public string ElementId { get; set; }

        public string EventId { get; set; }

        public bool Loop { get; set; }

        public bool IsInitial { get; set; }

        public string InitialElementId { get; set; }

        public string InitialStateName { get; set; }

        public string PropertyName { get; set; }

        public string InitialPropertyName { get; set; }

        public string PropertyValue { get; set; }

        /// <summary>
        /// Reads the number inside the first braces, for example "Reel{1}" gives sIndex 5 and
        /// length 1, so it returns 1. With no braces, or with "{}", it returns -1. Non-numeric text
        /// between the braces makes int.Parse throw.
        /// </summary>
        private static int GetFirstFormatIndex(string value)
        {
            int sIndex = value.IndexOf('{') + 1;
            int length = value.IndexOf('}') - sIndex;
            if (sIndex > 0 && length > 0)
            {
                return int.Parse(value.Substring(sIndex, length));
            }
            return -1;
        }

        /// <summary>
        /// Runs as an iterator, so nothing is looked up and no exception is thrown until the result
        /// is enumerated.
        /// </summary>
        public IEnumerable<IOnceExecute> GetExecuter(GameComponent scene, object[] parameters, Dictionary<string, AbstractAction> dActions)
        {
            switch (Type)
            {
                case ExecuteType.DynamicAction:
                    if (dActions != null && dActions.ContainsKey(ActionName))
                        yield return CreateActionExecuter(dActions[ActionName], scene);
                    else
                        throw new KeyNotFoundException("There are no avaiable actions.");
                    break;
                case ExecuteType.State:
                    // By default there is a single parameter set, which gives a single state
                    // executor.
                    IEnumerable<object[]> itParameters = new[] { parameters };
                    int indexOfFormatElement = GetFirstFormatIndex(ElementId);
                    if (indexOfFormatElement >= 0)
                    {
                        string param = parameters[indexOfFormatElement] as string;
                        // A string is expanded only when it contains a comma, and it is split on
                        // commas and spaces, so "1, 2" gives "1" and "2". A string without a comma
                        // gives null and no expansion. A string is checked first so it is not
                        // enumerated as characters; any other enumerable is used as it is.
                        IEnumerable parameterList = (param == null ? parameters[indexOfFormatElement] as IEnumerable : param.Contains(",") ? param.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries) : null);
                        if (parameterList != null)
                        {
                            var totalParameters = new List<object[]>();
                            foreach (var item in parameterList)
                            {
                                // Each copy differs only at the placeholder index. For example,
                                // parameters ["1,2", "x"] with ElementId "Reel{0}" give executors
                                // for Reel1 and Reel2.
                                var tmpParams = (object[])parameters.Clone();
                                tmpParams[indexOfFormatElement] = item;
                                totalParameters.Add(tmpParams);
                            }
                            itParameters = totalParameters;
                        }
                    }
                    foreach (var item in itParameters)
                        yield return CreateStateExecuter(scene, ApplyParams(ElementId, item), ApplyParams(EventId, item), Loop);
                    break;
                case ExecuteType.EmptyAction:
                    yield return CreateActionExecuter(new EmptyIntervalAction(0)
                    {
                        DurationInMilliseconds = ActionDuration
                    }, scene);
                    break;
                case ExecuteType.PropertyAction:
                    // The value comes from GetParam rather than string.Format, so a parameter
                    // object keeps its type.
                    yield return TextPropertyExecuter(scene, ApplyParams(ElementId, parameters), ApplyParams(PropertyName, parameters), GetParam(PropertyValue, parameters));
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private PropertyChangeOnceExecute TextPropertyExecuter(GameComponent scene, string elementId, string propertyName, object value)
        {
            var tmp1 = scene.FindAllByUniqueId(elementId).OfType<BitmapTextSceneObject>().Cast<GameComponent>().ToList();
            var tmp2 = scene.FindAllByUniqueId(elementId).OfType<BitmapTextNode>().Cast<GameComponent>().ToList();
            // Both kinds of bitmap text are collected, and Union drops an element found twice.
            var find = tmp1.Union(tmp2).ToList();
            if (!find.Any())
                throw new ArgumentException(string.Format("There are no elements with id: {0}.", elementId));
            return new PropertyChangeOnceExecute(find, value, propertyName, IsInitial);
        }

        private StateOnceExecute CreateStateExecuter(GameComponent scene, string elementId, string eventId, bool loop)
        {
            // If no element has this unique id, the first element exposing a state with eventId is
            // used instead.
            var find = scene.FindByUniqueId(elementId) ?? scene.FindElementsByStateId(eventId).FirstOrDefault();
            if (find == null)
                throw new ArgumentException(string.Format("Can't to find element: {0} with state: {1}", elementId, eventId));
            // The state must belong to the state machine of the element that was found.
            var state = find.GetStateMachine().FindStateById<AbstractState>(eventId);
            if (state == null)
                throw new ArgumentException(string.Format("The state machine does not contains state with id: {0}.", eventId));
            return new StateOnceExecute(find.GetStateMachine(), state, loop, IsInitial);
        }

        private ActionOnceExecute CreateActionExecuter(AbstractAction mAction, GameComponent scene)
        {
            return new ActionOnceExecute(mAction, scene, IsInitial);
        }

        private string ApplyParams(string value, object[] parameters)
        {
            // Formatting is skipped when there are no parameters or the value is empty, so the
            // text comes back with its braces unchanged.
            if (parameters != null && parameters.Any() && !string.IsNullOrEmpty(value))
            {
                return string.Format(value, parameters);
            }
            return value;
        }

        private object GetParam(string formatCounter, object[] parameters)
        {
            // Splitting "{2}" gives "", "2" and "", so param is "2" and parameters[2] is returned.
            // An empty formatCounter is returned as it is. Any other text must convert to an
            // integer.
            string param = formatCounter.Split(new[] { '{', '}' }).FirstOrDefault(x => !string.IsNullOrEmpty(x));
            if (string.IsNullOrEmpty(param))
                return formatCounter;
            int index = Convert.ToInt32(param);
            // An index at or past the end of parameters throws instead of returning a value.
            if (parameters.Count() > index)
                return parameters[index];
            throw new IndexOutOfRangeException("There are no avaiable parameter.");
        }
    }
}
