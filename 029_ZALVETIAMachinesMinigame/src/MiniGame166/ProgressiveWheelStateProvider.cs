/*
 * Turns the signed values of a progressive wheel into sector state names and display text. It also
 * keeps the previous wheel so that changed sectors can be detected. Positive values are coins;
 * zero and negative values map to stars, with the absolute value as a suffix.
 */
using System;
using System.Linq;
using Evtero.Ext;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    class ProgressiveWheelStateProvider : IProgressiveWheelStateProvider
    {
        private WheelItem _previousWheel;
        private WheelItem _currentWheel;

        public ProgressiveWheelStateProvider(WheelItem wheelMessages)
        {
            _currentWheel = _previousWheel = wheelMessages;
        }

        public string GetState(int sectorIndex)
        {
            long value = (long)_currentWheel.values[sectorIndex];
            // For example, -5 gives "stars_5", 0 gives "stars_0", and any positive value gives
            // "coins".
            string currency = value > 0 ? "COINS" : $"{"STARS"}_{Math.Abs(value)}";

            return currency.ToLowerInvariant();
        }

        public string GetWinState(int sectorIndex)
        {
            long value = (long)_currentWheel.values[sectorIndex];
            // Positive sectors use the win state "double" instead of "coins".
            string currency = value > 0 ? "double" : $"{"STARS"}_{Math.Abs(value)}";

            return currency.ToLowerInvariant();
        }

        public string GetSparkleState(int sectorIndex)
        {
            return ((long)_currentWheel.values[sectorIndex] > 0 ? "COINS" : "STARS").ToLowerInvariant();
        }

        public double GetValue(int sectorIndex)
        {
            return _currentWheel.values[sectorIndex];
        }

        public string GetFormatedValue(int sectorIndex)
        {
            // The sign is dropped, so stars and coins display only their magnitude.
            return Math.Abs((long)_currentWheel.values[sectorIndex])
                .ToShortenedString(3, 3, "#.###");
        }

        public bool TrySetChangedWheelsData(WheelItem relevantWheel)
        {
            bool wheelsIsCorrect = false;
            var currentValues = _currentWheel.values;
            var relevantValues = relevantWheel.values;

            // Only a wheel with different values replaces the current one, and the replaced wheel
            // becomes the previous one. An identical update leaves both untouched and returns
            // false.
            if (!currentValues.SequenceEqual(relevantValues))
            {
                _previousWheel = _currentWheel;
                _currentWheel = relevantWheel;
                wheelsIsCorrect = true;
            }

            return wheelsIsCorrect;
        }

        public bool IsSectorChanged(int sectorIndex)
        {
            // Both fields hold the constructor's wheel until the first accepted change, so before
            // then no sector is reported as changed.
            var prevValue = _previousWheel.values[sectorIndex];
            var currentValue = _currentWheel.values[sectorIndex];

            return !prevValue.IsDoubleEquals(currentValue);
        }
    }
}
