/*
 * Maps a step from one cell to an adjacent cell on a grid whose odd and even columns are offset,
 * and returns the value of the matching Direction; points that are not adjacent raise
 * ArgumentException.
 */
using ZALVETIA.Machines.Shared.Slot;
using Evtero;
using Evtero.Ext;
using Direction = ZALVETIA.Machines.Shared.Slot.Direction;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins;
public static class Slot450RhombusOrientationCalculator
{
    public static string GetOrientation(Point p1, Point p2)
    {
        // Deltas are taken from p1 to p2, so the result describes where p2 lies as seen from p1.
        var deltaRow = p2.Y - p1.Y;
        var deltaCol = p2.X - p1.X;

        if (deltaCol == 0 && deltaRow == 1)
        {
            return Direction.Top.Value();
        }

        if (deltaCol == 0 && deltaRow == -1)
        {
            return Direction.Bottom.Value();
        }

        // For even current columns
        if (p1.X % 2 == 0)
        {
            // In an even column, a sideways neighbour with the same Y counts as the upper diagonal
            // and one with Y minus one as the lower. For example, (2,3) to (3,3) gives TopRight,
            // while (3,3) to (4,3) takes the odd branch and gives BottomRight; equal points reach
            // the default arm and throw.
            return deltaCol switch
            {
                1 when deltaRow == 0 => Direction.TopRight.Value(),
                -1 when deltaRow == 0 => Direction.TopLeft.Value(),
                1 when deltaRow == -1 => Direction.BottomRight.Value(),
                -1 when deltaRow == -1 => Direction.BottomLeft.Value(),
                _ => throw new ArgumentException("Points are not neighbors.")
            };
        }

        // For odd current columns
        return deltaCol switch
        {
            1 when deltaRow == 1 => Direction.TopRight.Value(),
            -1 when deltaRow == 1 => Direction.TopLeft.Value(),
            1 when deltaRow == 0 => Direction.BottomRight.Value(),
            -1 when deltaRow == 0 => Direction.BottomLeft.Value(),
            _ => throw new ArgumentException("Points are not neighbors.")
        };
    }


}
