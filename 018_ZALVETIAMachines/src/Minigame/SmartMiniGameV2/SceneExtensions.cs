/*
 * Provides helpers that address components in a scene tree by dot-separated id paths. GetUniqueId
 * builds such a path by prefixing an element's id with ancestor ids until IsIdUnique confirms that
 * the path resolves to a single element under the root. FindByUniqueId and FindAllByUniqueId walk
 * a path back down one segment at a time. FindElementsByStateId selects components whose state
 * machine contains a given state.
 */
using System.Collections.Generic;
using System.Linq;

using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public static class SceneExtensions
    {
        public static IEnumerable<GameComponent> FindElementsByStateId(this GameComponent scene, string stateId)
        {
            return scene.FindByType<GameComponent>().Where(x => x.GetStateMachine() != null && x.GetStateMachine().FindStateById(stateId) != null);
        }

        public static string GetUniqueId(this GameComponent element, GameComponent rootScene)
        {
            if (element.Id == null)
            {
                return null;
            }
            var id = element.Id;
            // Example: an element "btn" under "panel" under the root; if "btn" is ambiguous, the
            // id becomes "panel.btn" and is checked again. Ancestors without an Id are passed over
            // without changing the id. The loop stops when the id is unique or the ancestors run
            // out.
            for (var parent = element.GetParent(); (!rootScene.IsIdUnique(id)) && parent != null; parent = parent.GetParent())
            {
                if (parent.Id != null)
                {
                    id = CombineToUniqueId(parent.Id, id);
                }
            }

            return id;
        }

        public static GameComponent FindByUniqueId(this GameComponent scene, string uniqueId, char separator = '.')
        {
            var strings = uniqueId.Split(separator);
            var current = scene;
            foreach (var s in strings)
            {
                // Each segment is searched only below the match for the previous segment.
                current = current.FindById<GameComponent>(s);
            }

            return current;
        }

        public static IEnumerable<GameComponent> FindAllByUniqueId(this GameComponent scene, string uniqueId, char separator = '.')
        {
            var strings = uniqueId.Split(separator);
            IEnumerable<GameComponent> current = new List<GameComponent> { scene };

            // Starts from the single root and, for each segment, replaces every element with all
            // of its matches, so "a.b" yields every b under every a. The result is empty once any
            // segment matches nothing.
            return strings.Aggregate(current, (current1, s) => current1.SelectMany(x => x.FindAllById<GameComponent>(s)));
        }

        public static bool IsIdUnique(this GameComponent scene, string uniqueId, char separator = '.')
        {
            var strings = uniqueId.Split(separator);
            var current = scene;
            foreach (var s in strings)
            {
                var elements = current.FindAllById<GameComponent>(s);
                // More than one match at any level means the path is ambiguous.
                if (elements.Count() > 1)
                {
                    return false;
                }
                // Single throws InvalidOperationException when a segment has no match, so a path
                // that does not resolve throws rather than returning a result.
                current = elements.Single();
            }

            return true;
        }

        public static string CombineToUniqueId(string firstId, string secondId, char separator = '.')
        {
            // CombineToUniqueId("panel", "btn") returns "panel.btn".
            return string.Join(separator.ToString(), new []{firstId, secondId});
        }
    }
}
