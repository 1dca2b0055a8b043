/*
 * Builds the flat field map sent for one event. GetEventModel copies the shared variable tables
 * under Lock, then writes the configured fields from least to most specific, resolving '#name'
 * values first from dynamic and then from static variables. It then overlays the event object's
 * own non-null fields, drops Percent, and sets the group and subgroup.
 */
using EventStreaming.Utils;
using System;
using System.Collections.Generic;

namespace EventStreaming
{
    public class EventModelFormatter
    {
        private readonly KeyValueFormatter _kvFormatter = new KeyValueFormatter();

        /// <summary>
        /// Static and dynamic variables written by the service under Lock; a dynamic getter is
        /// called each time an event is formatted.
        /// </summary>
        internal readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        internal readonly Dictionary<string, Func<string>> DynamicVariables = new Dictionary<string, Func<string>>();
        internal readonly object Lock = new object();
        
        internal EventModel GetEventModel(ESEventBase e, EventInfo info, EventsConfig config)
        {
            if (info == null)
            {
                return null;
            }

            Dictionary<string, string> vars;
            Dictionary<string, Func<string>> dynamicVars;
            lock (Lock)
            {
                // The copies let getters run outside the lock, and they keep concurrent
                // SetVariable calls from changing the tables mid-format.
                vars = new Dictionary<string, string>(Variables);
                dynamicVars = new Dictionary<string, Func<string>>(DynamicVariables);
            }

            // Reflection over the event includes its event_type field, which the dispatcher later
            // uses to find the URL.
            var newValues = _kvFormatter.ToKeyValuePairs(e);
            
            var fields = new Dictionary<string, string>();
            foreach (var value in info.GetAllFieldsInverted(config))
            {
                string theValue = null;
                if (value.Value.Length > 0 && value.Value[0] == '#')
                {
                    Func<string> getter;
                    var fieldName = value.Value.Substring(1);
                    if (dynamicVars.TryGetValue(fieldName, out getter) && getter != null)
                    {
                        theValue = getter();
                    }
                    // A getter that returns null falls back to the static variable of the same
                    // name; if neither exists, the field's value is null.
                    if (theValue == null)
                    {
                        vars.TryGetValue(fieldName, out theValue);
                    }
                }
                else
                {
                    theValue = value.Value;
                }
                fields[value.Key] = theValue;
            }

            // The event object's fields override configured ones, but a null event field leaves
            // the configured value in place.
            foreach (var value in newValues)
            {
                if (value.Value != null)
                {
                    fields[value.Key] = value.Value;
                }
            }

            // Drops the Percent field that reflection picks up from ESEventBase, so it is never
            // sent.
            fields.Remove("Percent");

            fields["event_sub_group"] = info.SubGroup;
            fields["event_group"] = info.Group;
            
            var model = new EventModel(fields);
            return model;
        }
    }
}
