using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter
{
    /// <summary>
    /// A pick game's popup on a V3 scene, its scene named by its creator: its choices are the buttons
    /// "item_0", "item_1"... in the order of the scatter answer's infos. The first click picks: the pick goes
    /// to the game server by its index, the machine's popup plays the pick and then the end over the answer,
    /// and the popup closes with the answer kept (MiniGameResult). Later clicks do nothing.
    /// </summary>
    [SceneResource("{0}")]
    public abstract class ScatterMinigamePopupV3 : PopupV3Base<bool>
    {
        public const string ButtonPattern = "item_{0}";

        private IScatterGameRequestor _scatterGameRequestor;

        protected ScatterMinigamePopupV3(ContainerNode node) : base(node)
        {
        }

        public List<ButtonNode> Buttons { get; private set; } = new List<ButtonNode>();

        public ButtonNode PressedButton { get; private set; }

        /// <summary>The game server's answer to the pick; null until the pick has been played.</summary>
        public ScatterResponse MiniGameResult { get; private set; }

        /// <summary>Takes the request the pick is sent by; a machine's popup shows the spin's values.</summary>
        public virtual void PostInitialize(IScatterGameRequestor scatterGameRequest, SpinResult spinResult)
        {
            _scatterGameRequestor = scatterGameRequest;
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            Buttons = _sceneObject.FindAllByPattern<ButtonNode>(ButtonPattern);
            foreach (var button in Buttons)
            {
                button.Clicked += () => OnButtonClicked(button);
            }
        }

        protected abstract Task ProcessButtonClickAsync(ScatterResponse result);

        protected abstract Task ProcessFinishSequenceAsync(ScatterResponse clickResult, int selectedIndex);

        protected Task StartActionAsync(AbstractIntervalAction action)
        {
            return ((AbstractNode)this).StartActionAsync(action);
        }

        private async void OnButtonClicked(ButtonNode button)
        {
            if (PressedButton != null || _scatterGameRequestor == null)
            {
                return;
            }

            PressedButton = button;
            var selectedIndex = Buttons.IndexOf(button);
            try
            {
                var result = await _scatterGameRequestor.SendScatterRequestAsync(selectedIndex);
                await ProcessButtonClickAsync(result);
                await ProcessFinishSequenceAsync(result, selectedIndex);
                MiniGameResult = result;
                Close(true);
            }
            catch (Exception)
            {
                Close(false);
                throw;
            }
        }
    }
}
