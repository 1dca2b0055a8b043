using System.Collections.Generic;
using System.Linq;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>
    /// The draw order of a slot of several reel engines with priority icons: on each
    /// engine's renderers the priority icons draw above all others, a later one of the list above an earlier one; the
    /// upper icons (the machine's regular icons) above the rest; icons of the same rank from left to right, then in the
    /// engine's order.
    /// </summary>
    public class MultiEnginePriorityUpperOrderedLeftToRightDrawOrderComponent : MultiEngineIconsDrawOrderComponent
    {
        private readonly int[] _priorityIconIds;

        public MultiEnginePriorityUpperOrderedLeftToRightDrawOrderComponent(List<int> upperIcons, int[] priorityIconIds)
            : base(upperIcons ?? new List<int>())
        {
            _priorityIconIds = priorityIconIds ?? new int[0];
        }

        public override void Initialize()
        {
            var engines = (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiReelEngines?.ReelEngines;
            if (engines == null)
            {
                base.Initialize();
                return;
            }

            foreach (var engine in engines)
            {
                if (engine.IconRenderObject != null)
                    engine.IconRenderObject.IconDrawOrderComparer = new PriorityLeftToRightComparer(_upperStaticIcons, _priorityIconIds);
                if (engine.AnimationIconRenderObject != null)
                    engine.AnimationIconRenderObject.IconDrawOrderComparer = new PriorityLeftToRightComparer(_upperAnimIcons, _priorityIconIds);
            }
        }

        private sealed class PriorityLeftToRightComparer : DefaultIconsComparer
        {
            private readonly List<int> _priorityIconIds;

            public PriorityLeftToRightComparer(List<int> upperIcons, IEnumerable<int> priorityIconIds) : base(upperIcons)
            {
                _priorityIconIds = priorityIconIds.ToList();
            }

            public override int Compare(IconsInfo a, IconsInfo b)
            {
                var rankA = Rank(a.Id);
                var rankB = Rank(b.Id);
                if (rankA != rankB)
                    return rankA.CompareTo(rankB);

                var byColumn = a.Position.X.CompareTo(b.Position.X);
                return byColumn != 0 ? byColumn : CompareTo(a, b);
            }

            /// <summary>The icon's rank: a priority icon's place in the list above the upper icons, above the rest.</summary>
            private int Rank(int iconId)
            {
                var priority = _priorityIconIds.IndexOf(iconId);
                if (priority >= 0)
                    return 2 + priority;
                return _upperDrawOrderIcons.Contains(iconId) ? 1 : 0;
            }
        }
    }
}
