using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scatter;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Plays a paying scatter: as the game state machine enters its scatter, the scatter pay's game is made
    /// over the view's scatters of the type's icon and played for the spin's win; once it ends the slot is
    /// told its win and the state machine goes on.
    /// </summary>
    public class ScatterPayComponent : SlotComponent
    {
        protected readonly ScatterType _scatterType;
        protected readonly FooterComponent _footer;
        protected MachineEnvironment _env;
        protected Evtero.Game _game;
        protected AbstractScatterGame _scatterPayScene;

        private IResourceFactory _resourceFactory;
        private long _scatterWin;

        public ScatterPayComponent(ScatterType scatterType, FooterComponent footerComponent)
        {
            _scatterType = scatterType;
            _footer = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _env = context.GameEnvironment;
            _game = context.Game;
            _resourceFactory = context.ResourceFactory;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            InitializeGame(LoadContext);
        }

        public override void Unsubscribe()
        {
            DeInitializeGame(LoadContext);
            base.Unsubscribe();
        }

        /// <summary>Listens to the game state machine's scatter.</summary>
        protected virtual void InitializeGame(LoadContext context)
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Scatter.ParamedEntered += OnScatterEntered;
            }
        }

        protected virtual void DeInitializeGame(LoadContext context)
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Scatter.ParamedEntered -= OnScatterEntered;
            }
        }

        private void OnScatterEntered(SpinResponse current, SpinResponse previous)
        {
            _scatterWin = current.WinAmount;
            OnStartScatter(current.ViewReels);
        }

        /// <summary>The scatter pay's game of the machine; ScatterPay unless a machine makes its own.</summary>
        protected virtual AbstractScatterGame CreateScatterGame(ScatterType scatterType)
        {
            _scatterPayScene = new ScatterPay(_env, _footer, _game, scatterType);
            return _scatterPayScene;
        }

        /// <summary>Makes the scatter pay's game over the view (reel by reel) and plays it for the scatter's win.</summary>
        protected void OnStartScatter(List<List<int>> viewReels)
        {
            var scatterGame = CreateScatterGame(_scatterType);
            scatterGame.Create(viewReels, _scatterType.IconId, _resourceFactory, null);
            _env.SlotScene.AddChild(scatterGame.Scene);
            scatterGame.Ended += OnScatterGameEnded;
            scatterGame.Start(_scatterWin);
        }

        private async void OnScatterGameEnded(long totalWin)
        {
            _scatterPayScene.Ended -= OnScatterGameEnded;
            var awaiter = new Awaiter();
            OnEndScatterNotification(totalWin, awaiter);
            await awaiter;
            Resume();
        }

        /// <summary>The scatter's game ended with its win; a machine may hold the slot with the awaiter.</summary>
        protected virtual void OnEndScatterNotification(long totalWin, Awaiter awaiter)
        {
            _scatterWin = totalWin;
        }

        /// <summary>The state machine goes on from the scatter and the slot is told the scatter's win.</summary>
        protected virtual void Resume()
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
            GameStateMachine.Resume();
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(_scatterWin));
        }
    }
}
