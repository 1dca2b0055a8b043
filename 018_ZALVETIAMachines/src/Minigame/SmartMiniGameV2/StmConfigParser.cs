/*
 * Converts between the XML config and the in-memory sequence map. Load reads each linkedState
 * element as a named list of groups, and each child of a group becomes an ExecuteContainer. Save
 * writes the reverse. In the output, values that have an "initial" counterpart, as well as every
 * property value, are replaced with numbered placeholders "{0}", "{1}" and so on. The numbering
 * comes from a static counter that restarts for each linkedState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Xml;

using Xml = Evtero.Xml.Xml;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public static class StmConfigParser
    {
        #region Constants

        private const string LinkedState = "linkedState";
        private const string LinkedNameAttribute = "Name";
        private const string DataElement = "data";
        private const string ExecuteElementTypeAttribute = "type";
        private const string ParallelElement = "paralleldata";
        private const string EventIdAttribute = "eventId";
        private const string ElementIdAttribute = "elementId"; 
        private const string InitialEventIdAttribute = "initialEventId";
        private const string InitialElementIdAttribute = "initialElementId"; 
        private const string LoopAttribute = "loop";
        private const string ActionNameAttribute = "name";
        private const string DurationAttribute = "duration";
        private const string PropertyNameAttribute = "propertyName";
        private const string InitialPropertyNameAttribute = "initialPropertyName";
        private const string PropertyValueAttribute = "propertyValue";

        #endregion

        #region Public methods

        /// <summary>
        /// Shared by both Save methods: the public one resets it per state, and the private one
        /// takes the next number for each placeholder across all containers of that state.
        /// </summary>
        private static int _formatIndex = 0;
        public static Dictionary<string, List<ExecuteContainerList>> Load(XmlNode root)
        {
            var result = new Dictionary<string, List<ExecuteContainerList>>();
            // Only direct linkedState children of the root are read. Its Name becomes the key, so
            // a missing Name makes Add throw ArgumentNullException and a repeated Name makes it
            // throw ArgumentException.
            foreach (var linkedState in root.Elements(LinkedState))
            {
                var stateName = linkedState.Attribute(LinkedNameAttribute);
                var actions = new List<ExecuteContainerList>();
                // Group and data element names are not checked; every child counts as a group and
                // every grandchild as a container.
                foreach (var parallelState in linkedState.Elements())
                {
                    var sequenceList = new ExecuteContainerList();
                    foreach (var dataState in parallelState.Elements())
                    {
                        var type = GetAttributeAsString(dataState, ExecuteElementTypeAttribute);
                        // A missing or empty type means State. Otherwise, Enum.Parse throws for a
                        // name that ExecuteType does not define.
                        var container = new ExecuteContainer(String.IsNullOrEmpty(type) ? ExecuteType.State : (ExecuteType)Enum.Parse(typeof(ExecuteType), type))
                        {
                            // Loop becomes true whenever the attribute is present, whatever its
                            // value.
                            EventId = GetAttributeAsString(dataState, EventIdAttribute),
                            InitialStateName = GetAttributeAsString(dataState, InitialEventIdAttribute),
                            InitialElementId = GetAttributeAsString(dataState, InitialElementIdAttribute),
                            ElementId = GetAttributeAsString(dataState, ElementIdAttribute),
                            Loop = dataState.Attribute(LoopAttribute) != null,
                            ActionName = GetAttributeAsString(dataState, ActionNameAttribute),
                            PropertyName = GetAttributeAsString(dataState, PropertyNameAttribute),
                            InitialPropertyName = GetAttributeAsString(dataState, InitialPropertyNameAttribute),
                            PropertyValue = GetAttributeAsString(dataState, PropertyValueAttribute)
                        };

                        var duration = GetAttributeAsString(dataState, DurationAttribute); 
                        if(!string.IsNullOrEmpty(duration))
                        {
                            // Convert.ToInt32 throws FormatException for non-numeric text.
                            container.ActionDuration = Convert.ToInt32(duration);
                        }
                        sequenceList.Add(container);
                    }
                    // Empty groups are dropped. The first container of each kept group is marked
                    // initial.
                    if (sequenceList.Any())
                    {
                        sequenceList.First().IsInitial = true;
                        actions.Add(sequenceList);
                    }
                }
                result.Add(stateName, actions);
            }

            return result;
        }

        public static IEnumerable<Evtero.Xml.XmlNode> Save(Dictionary<string, List<List<ExecuteContainer>>> data)
        {
            var result = new List<XmlNode>();
            foreach (var key in data.Keys)
            {
                // Restarting the counter makes each state's placeholders begin at "{0}".
                _formatIndex = 0;
                var stateNode = new Evtero.Xml.XmlNode(LinkedState);
                stateNode.AddAtrribute(LinkedNameAttribute, key);
                foreach (var parallelData in data[key])
                {
                    var parallelNode = new Evtero.Xml.XmlNode(ParallelElement);
                    foreach (var containerData in parallelData)
                    {
                        // Inserting at the current child count appends, which keeps the containers
                        // in order.
                        parallelNode.InsertChild(Save(containerData), (uint)parallelNode.Elements().Count());
                    }
                    stateNode.InsertChild(parallelNode, (uint)stateNode.Elements().Count());
                }

                result.Add(stateNode);
            }

            return result;
        }

        private static XmlNode Save(ExecuteContainer container)
        {
            var result = new XmlNode(DataElement);
            AddAtrribute(result, ExecuteElementTypeAttribute, container.Type);
            // Example: InitialStateName "Idle" and PropertyName "Alpha", with no other initial
            // values, give eventId "{0}", initialEventId "Idle", propertyName "Alpha",
            // propertyValue "{1}", and elementId taken from ElementId.
            result.AddAtrribute(EventIdAttribute, string.IsNullOrEmpty(container.InitialStateName) ? container.EventId : CreateFormat(_formatIndex++));
            result.AddAtrribute(InitialEventIdAttribute, container.InitialStateName);

            result.AddAtrribute(PropertyNameAttribute, string.IsNullOrEmpty(container.InitialPropertyName) ? container.PropertyName : CreateFormat(_formatIndex++));
            result.AddAtrribute(InitialPropertyNameAttribute, container.InitialPropertyName);
            // The actual property value is never written; a placeholder is written whenever
            // PropertyName is non-empty.
            if (!string.IsNullOrEmpty(container.PropertyName)) result.AddAtrribute(PropertyValueAttribute, CreateFormat(_formatIndex++));
            result.AddAtrribute(ElementIdAttribute, string.IsNullOrEmpty(container.InitialElementId?? "") ? container.ElementId : CreateFormat(_formatIndex++));

            result.AddAtrribute(InitialElementIdAttribute, container.InitialElementId);
            
            // Writing loop only when true matches Load, which treats the attribute's presence as
            // true.
            if (container.Loop)
            {
                AddAtrribute(result, LoopAttribute, container.Loop);
            }
            
            result.AddAtrribute(ActionNameAttribute, container.ActionName);
            // A zero or negative duration is left out, and Load then leaves ActionDuration unset.
            if (container.ActionDuration > 0)
            {
                AddAtrribute(result, DurationAttribute, container.ActionDuration);
            }

            return result;
        }

        #endregion

        #region Auxiluary methods

        /// <summary>
        /// Writes the attribute from value.ToString(), and skips it entirely when value is null.
        /// </summary>
        private static void AddAtrribute(this XmlNode element, string name, object value)
        {
            if (value != null)
            {
                element.AddAtrribute(name, value.ToString());
            }
        }
        private static string GetAttributeAsString(this XmlNode element, string name)
        {
            return element.Attribute(name);
        }

        private static string CreateFormat(int formatIndex)
        {
            // The doubled braces are escapes, so CreateFormat(2) returns "{2}".
            return string.Format("{{{0}}}", formatIndex);
        }

        #endregion
    }
}
