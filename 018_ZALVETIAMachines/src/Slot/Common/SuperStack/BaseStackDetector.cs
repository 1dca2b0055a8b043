using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Common.SuperStack
{
    /// <summary>Finds the super stack (a block of one icon) a spin's response shows; a description without icons where there is none.</summary>
    public abstract class BaseStackDetector
    {
        public abstract SuperStackDescription GetSuperStack(SpinResponse response);
    }
}
