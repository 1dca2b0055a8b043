using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot60
{
    /// <summary>
    /// The wild animation of a machine whose long wild (its id given) covers a whole reel, as the free spins bring it:
    /// one wild animation a reel, over its reel (SimpleWildActivatorComponent's), played for that wild only; the
    /// machine's one-cell wilds play as their icons.
    /// </summary>
    public class FreeSpinWildComponent : SimpleWildActivatorComponent
    {
        private readonly int _longWildId;

        public FreeSpinWildComponent(int longWildId)
        {
            _longWildId = longWildId;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.WildActivator = new LongWildActivator(MachineEnvironment.WildActivator, _longWildId);
        }

        /// <summary>The reels' wild animations, started and stopped for the long wild only.</summary>
        private class LongWildActivator : IReelAnimationActivator
        {
            private readonly IReelAnimationActivator _wilds;
            private readonly int _longWildId;

            public LongWildActivator(IReelAnimationActivator wilds, int longWildId)
            {
                _wilds = wilds;
                _longWildId = longWildId;
            }

            public ReelEngine Engine
            {
                get => _wilds.Engine;
                set => _wilds.Engine = value;
            }

            public void Deinitialize()
            {
                _wilds.Deinitialize();
            }

            public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
            {
                if (iconIndex == _longWildId)
                {
                    _wilds.Start(reelNum, iconPosition, iconIndex, animationNum);
                }
            }

            public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
            {
                if (iconIndex == _longWildId)
                {
                    _wilds.Stop(reelNum, iconPosition, iconIndex, animationNum);
                }
            }

            public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
            {
                return iconIndex == _longWildId ? _wilds.AnimationDuration(reelNumber, iconPosition, iconIndex, animationNumber) : 0;
            }
        }
    }
}
