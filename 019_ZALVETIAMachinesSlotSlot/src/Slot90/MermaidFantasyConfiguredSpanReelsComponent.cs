/*
 * Reads the spin reel strips from the game config when loaded and, on each environment pass, gives
 * them to the icon enumerator as lists. The regular-spin strips are used when they are present;
 * otherwise the static ones are used.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyConfiguredSpanReelsComponent : EnvironmentComponent
    {
        private ReelsEngine.BaseGame.Config.IGameConfig _gameConfig;

        public List<List<int>> RegularSpinReels { get; private set; }

        public override void Load(LoadContext context)
        {
            _gameConfig = context.ReelsGame.GameConfig;
            RegularSpinReels = TransformSpanReels(_gameConfig.RegularSpinConfig.SpinedReels ?? _gameConfig.StaticConfig.SpinedReels);
        }

        public override void ProcessEnvironment()
        {
            MachineEnvironment.IconEnumerator.SetSpinedReels(RegularSpinReels);
        }

        /// <summary>
        /// Transposes the jagged array and cuts every row to the shortest, so [[a,b,c],[d,e]]
        /// becomes [[a,d],[b,e]]. An empty outer array makes Min throw.
        /// </summary>
        private static List<List<int>> TransformSpanReels(int[][] reels)
        {
            List<List<int>> result = new List<List<int>>();
            int min = reels.Min(x => x.Length);

            for (int i = 0; i < min; i++)
            {
                result.Add(reels.Select(x => x[i]).ToList());
            }

            return result;
        }
    }
}
