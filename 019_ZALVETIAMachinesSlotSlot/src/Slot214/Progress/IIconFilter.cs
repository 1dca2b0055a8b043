using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    /// <summary>Which of a spin's icons machine 214's progress panels count.</summary>
    public interface IIconFilter
    {
        bool Check(IconIndex icon);
    }
}
