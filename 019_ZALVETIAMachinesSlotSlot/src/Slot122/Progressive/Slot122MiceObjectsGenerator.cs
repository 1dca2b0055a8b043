/*
 * Produces spawn points for mice around a start position. A single mouse gets the start point
 * itself. With more mice, each point is shifted at random by up to one symbol width and height
 * either way, using one Random kept per generator.
 */
using System;
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Progressive
{
    internal class Slot122MiceObjectsGenerator
    {
        private readonly Random _random;

        public Slot122MiceObjectsGenerator()
        {
            _random = new Random();
        }

        public List<Vector2D> GenerateMiceStartPositions(Vector2D startPosition, Vector2D symbolSize, int count)
        {
            if (count == 1)
                return new List<Vector2D> { startPosition };

            var positions = new List<Vector2D>();

            for (var i = 0; i < count; i++)
            {
                // Next(2X) yields 0 to 2X-1, so with X = 100 the offset runs from -100 to 99.
                var offsetX = _random.Next((int) symbolSize.X*2) - (int) symbolSize.X;
                var offsetY = _random.Next((int) symbolSize.Y*2) - (int) symbolSize.Y;
                positions.Add(new Vector2D(startPosition.X + offsetX, startPosition.Y + offsetY));
            }

            return positions;
        }
    }
}
