/*
 * Holds the free-spin, green-bowl and orange-bowl milestone progressions and normalizes each one
 * as it is assigned. The setters keep the passed instance itself, so the caller's object is
 * changed as well. The bowl setters stamp their own color. All three setters clear
 * NewMilestoneReached when Reward is true, and a null value simply clears the field.
 */
using ZALVETIA.Machines.Slot.Slot.Slot442.Progression;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;

public class Slot442MilestoneModel
{
    private Slot442MilestoneProgressionModel _freeSpinsProgression;
    public Slot442MilestoneProgressionModel FreeSpinsProgression
    {
        get { return _freeSpinsProgression; }
        set
        {
            if (value == null)
            {
                _freeSpinsProgression = null;
                return;
            }
            _freeSpinsProgression = value;
            // For example, Reward true with NewMilestoneReached true gives false, while Reward
            // false leaves the flag as received. The check runs only at assignment, so flags
            // changed on the object later are not normalized.
            _freeSpinsProgression.NewMilestoneReached = !_freeSpinsProgression.Reward && _freeSpinsProgression.NewMilestoneReached;
        }
    }

    private Slot442MilestoneBowlProgressionModel _greenBowlProgression;
    public Slot442MilestoneBowlProgressionModel GreenBowlProgression
    {
        get { return _greenBowlProgression; }
        set
        {
            if (value == null)
            {
                _greenBowlProgression = null;
                return;
            }

            _greenBowlProgression = value;
            // This overwrites any Color that the incoming object carried.
            _greenBowlProgression.Color = Slot442BowlColor.Green;
            _greenBowlProgression.NewMilestoneReached = !_greenBowlProgression.Reward && _greenBowlProgression.NewMilestoneReached;
        }
    }

    private Slot442MilestoneBowlProgressionModel _orangeBowlProgression;
    public Slot442MilestoneBowlProgressionModel OrangeBowlProgression
    {
        get { return _orangeBowlProgression; }
        set
        {
            if (value == null)
            {
                _orangeBowlProgression = null;
                return;
            }
            _orangeBowlProgression = value;
            _orangeBowlProgression.Color = Slot442BowlColor.Orange;
            _orangeBowlProgression.NewMilestoneReached = !_orangeBowlProgression.Reward && _orangeBowlProgression.NewMilestoneReached;
        }
    }
}
