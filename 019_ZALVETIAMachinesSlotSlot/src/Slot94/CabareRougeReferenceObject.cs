/*
 * Tracks dancers that stand on reel points and moves them one reel to the left on each update.
 * AddDancer shows the object and puts a dancer on the point of a given reel index, or on the last
 * point by default. UpdatePositions rebuilds Positions and ReelIndexes from the previous indexes.
 * It drops dancers that would pass reel 0 and hides the object once no position is left.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    public class CabareRougeReferenceObject : Slot141.ReferenceNode
    {
        /// <summary>
        /// Indexed by reel; an index outside the array throws in AddDancer.
        /// </summary>
        private readonly AbstractNode[] _availablePoints;
        private readonly List<int> _reelPlayIndexes = new List<int>();

        public CabareRougeReferenceObject(Evtero.Game game, AbstractNode drawObject, AbstractNode[] availablePoints)
            : base(game, drawObject)
        {
            _availablePoints = availablePoints;
        }

        public List<int> ReelIndexes { get { return _reelPlayIndexes; } }

        public void AddDancer(int index = -1)
        {
            this.SetVisibility(true);
            int tIndex;
            if (index < 0)
            {
                tIndex = _availablePoints.Length - 1;
            }
            else
            {
                tIndex = index;
            }

            _reelPlayIndexes.Add(tIndex);
            Positions.Add(_availablePoints[tIndex]);
        }

        public void UpdatePositions()
        {
            var dancersReels = new List<int>(_reelPlayIndexes);
            Positions.Clear();
            _reelPlayIndexes.Clear();

            // Counts the dancers that still have a reel to their left.
            var countFirstReels = dancersReels.Count(index => index - 1 >= 0);

            foreach (int dancersReel in dancersReels)
            {
                int nextReel = dancersReel - 1;
                if (nextReel >= 0)
                {
                    // Example: with indexes [1], the count is 1, so reel 0 keeps a position but no
                    // dancer index and IsNeedTransform turns true. With [1, 3], both dancers stay.
                    if ((countFirstReels == 1) && (nextReel == 0))
                    {
                        Positions.Add(_availablePoints[nextReel]);
                        continue;
                    }
                    
                    _reelPlayIndexes.Add(nextReel);
                    Positions.Add(_availablePoints[nextReel]);
                }
            }

            if (Positions.Count == 0)
            {
                this.SetVisibility(false);
            }
        }

        public bool IsNeedTransform
        {
            get
            {
                // True right after a lone dancer has reached reel 0; the next update clears
                // Positions and hides the object.
                return _reelPlayIndexes.Count == 0 && Positions.Count > 0;
            }
        }

        public bool IsHaveDancers
        {
            get
            {
                return _reelPlayIndexes.Count > 0;
            }
        }
    }
}
