/*
 * Post-processes each non-null spin response before the game sees it: icon id 15 is swapped for a
 * random ice-cream icon, fallen dynamic icons are written back into the view reels and announced
 * with an IconsReplaced message, and only then does UpdateOnResponseReceived run. It also builds
 * the Slot197 state machine and stores it on the game environment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot197.Scoops;
using ZALVETIA.Machines.Slot.SlotCommon.Slot134;
using Evtero.Ext;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    class Slot197GameStateMachineComponent : RespinMultiEngineGameStateMachineComponent
    {
        private readonly RandomIconHelper _randomIcecreamIconHelper = new RandomIconHelper(Slot197Constants.IcecreamIconIds);

        private int ReelCount => MachineEnvironment.ReelConfig.ReelCount;

        private int LineCount => MachineEnvironment.ReelConfig.LineCount;

        public Slot197GameStateMachineComponent() : base(-1)
        {
        }

        public override async Task<SpinResponse> DoRequest()
        {
            SpinResponse response = await base.DoRequest();

            if (response != null)
            {
                // Randomizing first means ReplaceFallenIcons reads the already chosen ice-cream
                // ids from the reels.
                RandomizeIcecreamIcons(response.ViewReels);
                ReplaceFallenIcons(response);
                UpdateOnResponseReceived(response);
            }

            return response;
        }

        private void RandomizeIcecreamIcons(List<List<int>> viewReels)
        {
            foreach (List<int> reel in viewReels)
            {
                for (int i = 0; i < reel.Count; i++)
                {
                    if (reel[i] == 15)
                    {
                        reel[i] = _randomIcecreamIconHelper.GetRandomIcon();
                    }
                }
            }
        }

        private void ReplaceFallenIcons(SpinResponse response)
        {
            // Positions are flat indexes, row * ReelCount + reel, so the reel is taken with %
            // ReelCount and the row with / ReelCount below.
            List<int> fallenIconIndexList = response.GetDynamicIcons().Select(x => x.position).ToList();

            if (fallenIconIndexList.IsNullOrEmpty())
            {
                return;
            }

            List<Slot197FallenIcon> msgList = new List<Slot197FallenIcon>();
            for (int reel = 0; reel < ReelCount; reel++)
            {
                int k = 0;
                List<int> respinsResultReel = response.ViewReels[reel];
                List<Slot197FallenIcon> replaced = new List<Slot197FallenIcon>();
                // Fallen icons are sorted by index, and k is not reset between them, so each later
                // icon on a reel is aimed at a higher row than the previous one, capped at
                // LineCount - 1.
                List<int> fallenIconsOnReel = fallenIconIndexList.OrderBy(x => x).Where(x => x % ReelCount == reel).ToList();
                List<int> stickyIconsOnReel = response.StickyIndexes.Where(x => x % ReelCount == reel).ToList();
                foreach (int iconIndex in fallenIconsOnReel)
                {
                    // Example with ReelCount 5 and LineCount 3: a fallen icon at index 1 (reel 1,
                    // row 0) sets k to 1; if index 6 is not sticky the loop stops at row 2, giving
                    // PostionTo 11, while a sticky icon at 6 keeps row 1 and PostionTo 6.
                    k = System.Math.Min(k + 1, LineCount - 1);
                    while (k < LineCount - 1 && !stickyIconsOnReel.Contains(k * ReelCount + reel))
                    {
                        k++;
                    }

                    int postionTo = k * ReelCount + reel;
                    // The target cell's id is kept when it is already an ice-cream icon; otherwise
                    // the id at the fallen icon's own row is used.
                    int id = Slot197Constants.IcecreamIconIds.Contains(respinsResultReel[k])
                        ? respinsResultReel[k]
                        : respinsResultReel[iconIndex / ReelCount];
                    replaced.Add(new Slot197FallenIcon(id, iconIndex, postionTo));
                }

                foreach (Slot197FallenIcon icon in replaced)
                {
                    // Cells already holding the id are left alone; otherwise the source row gets
                    // the id and, when CurrentResponse.ReSpinCount is above zero, the target row
                    // is set to 14.
                    if (respinsResultReel[icon.PostionFrom / ReelCount] != icon.IconId)
                    {
                        respinsResultReel[icon.PostionFrom / ReelCount] = icon.IconId;

                        if (CurrentResponse.ReSpinCount > 0)
                        {
                            respinsResultReel[icon.PostionTo / ReelCount] = 14;
                        }
                    }
                }

                msgList.AddRange(replaced);
            }

            MachineEnvironment.EventAggregator.SendMessage(new Slot197Events.IconsReplaced(msgList));
        }

        protected override void CreateGameStateMachine()
        {
            // The component passes itself as the ISpinRequestor, so the state machine requests its
            // spins from this component.
            _gameStateMachine = new Slot197GameStateMachine<SpinResponse>(_framePulse, this);
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }
    }
}
