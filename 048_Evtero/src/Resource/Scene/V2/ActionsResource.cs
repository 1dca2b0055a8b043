/*
 * Name-keyed actions of any type, starting empty; readonly fixes the reference, not its contents.
 */
using System.Collections.Generic;
using Evtero.Resource.Scene.V1;

namespace Evtero.Resource.Scene.V2
{
    public class ActionsResource
    {
        public readonly Dictionary<string, object> Actions;
        public ActionsResource()
        {
            Actions = new Dictionary<string, object>();
        }
    }
}
