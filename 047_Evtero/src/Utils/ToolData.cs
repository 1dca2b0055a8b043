/*
 * Attaches debugging descriptions to actions and records which components a holder outputs to, in
 * weak tables keyed by the object so entries go away with it. The setters are Conditional on
 * PROFILE, so calls to them are compiled away unless the caller defines that symbol, while the
 * getters always exist and return null when nothing was recorded.
 */
using Evtero.Actions;
using Evtero.Components;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Evtero.Utils
{
    public static class ToolData
    {
        private static readonly ConditionalWeakTable<AbstractAction, string> ActionDescriptions =
            new ConditionalWeakTable<AbstractAction, string>();

        private static readonly ConditionalWeakTable<GameComponent, IList<GameComponent>> TextureOutputs =
            new ConditionalWeakTable<GameComponent, IList<GameComponent>>();

        [Conditional("PROFILE")]
        public static void SetDescription(this AbstractAction action, string description)
        {
            // ConditionalWeakTable.Add throws if the action already has a description.
            ActionDescriptions.Add(action, description);
        }

        [Conditional("PROFILE")]
        public static void SetOutputDescription(this GameComponent holder, GameComponent output)
        {
            if (!TextureOutputs.TryGetValue(holder, out var list))
            {
                list = new List<GameComponent>();
                TextureOutputs.Add(holder, list);
            }
            list.Add(output);
        }

        public static IEnumerable<GameComponent> GetOutputDescription(this GameComponent holder)
        {
            TextureOutputs.TryGetValue(holder, out var list);
            return list;
        }

        public static string GetDescription(this AbstractAction action)
        {
            if (ActionDescriptions.TryGetValue(action, out var descrition))
                return descrition;
            return null;
        }
    }
}
