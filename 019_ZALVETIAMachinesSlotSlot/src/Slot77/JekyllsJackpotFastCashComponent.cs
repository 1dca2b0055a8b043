using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot77
{
    /// <summary>
    /// The jackpot machines' fast cash: after each spin's answer, every cash icon that pays on its own (a line of id
    /// 0 with one cell, the cell counted row by row) shows its win in its still and animated scenes, before the
    /// fast cash animator plays it.
    /// </summary>
    public class JekyllsJackpotFastCashComponent : EnvironmentComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
            }
            base.Unsubscribe();
        }

        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            var reelCount = current.ViewReels.Count;
            foreach (var line in current.WinLines.Where(line => line.LineIndex == 0 && line.IconsIndexes.Count == 1))
            {
                var reel = line.IconsIndexes[0] % reelCount;
                var icon = current.ViewReels[reel][line.IconsIndexes[0] / reelCount];
                var iconModel = MachineEnvironment.IconModel;
                new JekyllsJackpotIconsValueProvider(iconModel.Icon(icon, false, reel), iconModel.Icon(icon, true, reel),
                    MachineEnvironment.SlotParams.SceneVersion).SetValue(line.WinAmount);
            }
        }
    }
}
