/*
 * Applies the same dancer logic to V2 scene objects: dancers sit on reel points and shift one reel
 * to the left per update. AddDancer makes the object visible and adds a dancer at a reel index, or
 * at the last point when none is given. UpdatePositions rebuilds both lists from the old indexes
 * and hides the object when no position is left.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene.V2;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    public class CabareRougeReferenceObjectV2 : ReferenceSceneObject
    {
        /// <summary>
        /// Indexed by reel; an index outside the array throws in AddDancer.
        /// </summary>
        private readonly SceneObject[] _availablePoints;
        private readonly List<int> _reelPlayIndexes = new List<int>();

        public CabareRougeReferenceObjectV2(Evtero.Game game, SceneObject drawObject, SceneObject[] availablePoints)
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
            
            // Counts the dancers that still have a reel to their left after the shift.
            var countFirstReels = dancersReels.Count(index => index - 1 >= 0);
           
            foreach (int dancersReel in dancersReels)
            {
                int nextReel = dancersReel - 1;
                if (nextReel >= 0)
                {
                    // Example: with indexes [1], the count is 1, so reel 0 keeps only a position
                    // and IsNeedTransform turns true. With [1, 2], both dancers stay.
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
                // Holds for one update after a lone dancer reaches reel 0; the following update
                // empties Positions and hides the object.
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
