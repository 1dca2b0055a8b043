/*
 * Shows border animations on reels and plays a sound chosen by how many reels are involved. The
 * constructor loads sounds for counts from 2 up to slotColumns, from nodes named sameReelsSound_N.
 * Start plays the sound for the count and starts the border on each listed reel. Stop ends the
 * border on every column and stops the last sound.
 */
using Evtero.Scene.V3;
using ReelsEngine;
using System.Collections.Generic;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    internal class SweetDoublesSpecificAnticipatorBorders
    {
        /// <summary>
        /// Used both as the lowest reel count that has a sound and as the icon index and animation
        /// number passed to the activator.
        /// </summary>
        private const int ICON_BORDER_INDEX = 2;

        private readonly IReelAnimationActivator _borderActivator;
        private readonly int _slotColumns;
        private readonly Dictionary<int, SoundPlayerNode> _sounds = new Dictionary<int, SoundPlayerNode>();

        private SoundPlayerNode _currentSound;

        public SweetDoublesSpecificAnticipatorBorders(IReelAnimationActivator specificBorderActivator, int slotColumns, AbstractNode soundsScene)
        {
            _slotColumns = slotColumns;
            _borderActivator = specificBorderActivator;

            // Example: 5 columns give keys 2 to 5; a count whose node is missing gets no sound.
            for (int i = ICON_BORDER_INDEX; i < slotColumns + 1; i++)
            {
                var node = soundsScene.BfSearch<ControlNode>(string.Format("sameReelsSound_{0}", i));
                if(node != null)
                {
                    var sound = node.GetSound();
                    _sounds.Add(i, sound);
                }
            }
        }

        public void Start(List<int> reels)
        {
            var countReels = reels.Count;

            // When no sound exists for the count, _currentSound keeps the previous one, and Stop
            // then stops that one.
            if (_sounds.ContainsKey(countReels))
            {
                _currentSound = _sounds[countReels];
                _currentSound?.Play();
            }

            foreach (var currentReel in reels)
            {
                _borderActivator.Start(currentReel, -1, ICON_BORDER_INDEX, ICON_BORDER_INDEX);
            }
        }

        public void Stop()
        {
            // Stops every column, not just the reels that were passed to Start.
            for (int i = 0; i < _slotColumns; i++)
            {
                _borderActivator.Stop(i, -1, ICON_BORDER_INDEX, ICON_BORDER_INDEX);
            }
            _currentSound?.Stop();
        }
    }
}
