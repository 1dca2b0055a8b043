/*
 * Plain settable payload with the same members as FindElementCommand, but without a preset Filter,
 * so Filter stays at its default unless set.
 */
using System.Collections.Generic;
using Communicator.Core.Commands;

namespace Communicator.Core
{
    public class ElementPresentCommand
    {
        public Dictionary<string, object> Properties { get; set; }
        public NodePath From { get; set; }
        public IncludeFilter Filter { get; set; }
        public string Type { get; set; }
    }
}
