/*
 * Treats two frame models as equal when their position X, Y and level match, ignoring every other
 * field, so set operations such as Except see same-cell, same-level frames as one.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames
{
    public class Slot450FramesObjectEqualityComparer : IEqualityComparer<Slot450FrameInfoModel>
    {
        public bool Equals(Slot450FrameInfoModel x, Slot450FrameInfoModel y)
        {
            if (x == null || y == null) 
                return false;
            
            return x.Position.X == y.Position.X && x.Position.Y == y.Position.Y && x.Level == y.Level;
        }

        public int GetHashCode(Slot450FrameInfoModel obj)
        {
            // Hashes the same three fields Equals compares, so equal frames share a hash.
            return obj.Position.X.GetHashCode() ^ obj.Position.Y.GetHashCode() ^ obj.Level.GetHashCode();
        }
    }
}
