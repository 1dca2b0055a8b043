/*
 * Settable payload naming a start node path, property values, a type name and an include filter,
 * which the constructor presets.
 */
using System.Collections.Generic;
using Communicator.Core.Commands;

namespace Communicator.Core
{
    public class FindElementCommand
    {
        public Dictionary<string, object> Properties { get; set; }
        public NodePath From { get; set; }
        public IncludeFilter Filter { get; set; }
        public string Type { get; set; }

        public FindElementCommand()
        {
            // Assigning Filter later replaces this whole flag set rather than adding to it.
            Filter = IncludeFilter.Scenes | IncludeFilter.VisibilityActual | IncludeFilter.PropertyBasic;
        }
    }
}
