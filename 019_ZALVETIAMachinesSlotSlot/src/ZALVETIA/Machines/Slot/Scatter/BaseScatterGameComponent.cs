using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Scatter
{
    /// <summary>
    /// The scatter game of a machine on the reels game: as the reels enter their scatter, the scatter's pick is asked
    /// of the server (the scatter game's request; the first item, as the type's scatters are not touched), the prize
    /// at the pick is told the slot as its win and the reels go on.
    /// </summary>
    public class BaseScatterGameComponent : SlotComponent
    {
        protected readonly ScatterType _scatterType;

        private BaseReelsGame _reelsGame;

        private ScatterGameRequestAsync _scatterGameRequest;

        public BaseScatterGameComponent(ScatterType scatterType)
        {
            _scatterType = scatterType;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _scatterGameRequest = context.DoScatterRequestAsync;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _reelsGame.StartScatter += OnStartScatter;
        }

        public override void Unsubscribe()
        {
            _reelsGame.StartScatter -= OnStartScatter;
            base.Unsubscribe();
        }

        protected virtual async void OnStartScatter(List<List<int>> viewReels)
        {
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            const int selection = 0;
            var response = await _scatterGameRequest(selection);
            var wins = response?.PossibleWins;
            var win = wins != null && selection < wins.Count ? wins[selection] : 0;
            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(win));
            OnScatterFinished();
            MachineEnvironment.GameLogic.GoTo(ReelsStates.NextProcess);
        }

        /// <summary>The scatter game is over, before the reels go on.</summary>
        protected virtual void OnScatterFinished()
        {
        }
    }
}
