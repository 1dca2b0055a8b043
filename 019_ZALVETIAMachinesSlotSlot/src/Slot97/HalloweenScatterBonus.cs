/*
 * Runs the scatter bonus through the scatter scene. It stops the anticipators, plays the start
 * animation on reel positions holding icon 1 and waits for the player's pick. It then sends that
 * pick to the server, shows every option's result, and returns the progressive prize with the
 * chosen option's info. Initialize must run before Run, because it stores the scene, environment
 * and cancellation token and initialises the scatter scene. After each await, the token is
 * checked, so cancellation stops the bonus between steps with OperationCanceledException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using SpinResult = Slots.Common.API.Model.Machine.SpinResult;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenScatterBonus : SlotBonus
    {
        private readonly HalloweenScatterScene _scatterScene;
        
        private SceneObject _gameScene;
        private CancellationToken _cancellationToken;
        private GameEnvironment _gameEnvironment;
        
        public HalloweenScatterBonus(HalloweenScatterScene scatterScene, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            _scatterScene = scatterScene;
        }
        
        public override void Initialize(MachineEnvironment machineEnvironment)
        {
            base.Initialize(machineEnvironment);
            // The as cast yields null when GameScene is not a SceneObject, and that null is passed
            // on to the scatter scene.
            _gameScene = machineEnvironment.GameScene as SceneObject;
            _cancellationToken = machineEnvironment.CancellationTokenSource.Token;
            _gameEnvironment = machineEnvironment;
            _scatterScene.Initialise(_gameScene, machineEnvironment.Game.FramePulse);
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            ProgressPanelHelper.StopAnticipators(_gameEnvironment);
                
            var scatterIcon = new List<int> { 1 };
            var indexes = spinResult.FindIcons(scatterIcon);
		    
            await _scatterScene.ShowStart(indexes);
            // The token is checked only between steps; the awaited scene calls themselves do not
            // receive it.
            _cancellationToken.ThrowIfCancellationRequested();
		    
            // The same pick index is sent to the server and then used to choose the entry in
            // ScatterInfos, so the response must list options in pick order.
            var index = await _scatterScene.WaitForResult();
            _cancellationToken.ThrowIfCancellationRequested();
            
            ScatterResponse response = await MinigameRequestor.SendScatterRequestAsync(index);
            _cancellationToken.ThrowIfCancellationRequested();
            var result = new SlotBonusResult
            {
                ProgressivePrize = response.ProgressivePrize,
                ScatterInfo = response.ScatterInfos[index]
            };

            // Collects the ids of all options in response order, so the scene can reveal the
            // options that were not picked as well.
            var ids = new List<int>(response.ScatterInfos.Select(info => info.Id).ToList());
            await _scatterScene.ShowResult(index, ids);
            _cancellationToken.ThrowIfCancellationRequested();

            return result;
        }
    }
}
