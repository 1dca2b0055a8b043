using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.RemoteResource.Assets;
using Slots.Common.Screen;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.FastSpin.UI;
using ZALVETIA.Machines.Slot.Common.Infra;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers
{
    /// <summary>
    /// The footer's fast spin button: made in its holder from the fast spin's lazy assets (else from the game's
    /// content), it switches the player's fast spins on (once the player has confirmed them) and off; the next spin
    /// plays by the choice. A slot's feature disables it while it plays and enables it again.
    /// </summary>
    public class FastSpinButtonController : IDisposable
    {
        /// <summary>The remote assets' package of the button's art (an invented name).</summary>
        public const string AssetsName = "fast_spin";

        private readonly FastSpinConfirmationController _confirmationController;
        private readonly FastSpinDataProvider _fastSpinDataProvider;
        private readonly IUiControlFactory _controlFactory;
        private readonly IRemoteLazyAssetsCommander _lazyAssetsCommander;
        private CancellationToken _token;
        private bool _isConfirming;

        public FastSpinButtonController(
            IGameSession gameSession,
            GameFeatureManager featureManager,
            FastSpinConfirmationController confirmationController,
            FastSpinDataProvider fastSpinDataProvider,
            IUiControlFactory controlFactory,
            IEventAggregator eventAggregator,
            IRemoteLazyAssetsCommander lazyAssetsCommander,
            IGameStateMachine<SpinResponse> stateMachine,
            ISlotStateProvider slotStateProvider)
        {
            _confirmationController = confirmationController;
            _fastSpinDataProvider = fastSpinDataProvider;
            _controlFactory = controlFactory;
            _lazyAssetsCommander = lazyAssetsCommander;
        }

        /// <summary>The player's fast spins are switched on or off.</summary>
        public event Action<bool> FastSpinChanged;

        /// <summary>The button's scene; null until it is made, or where its art is nowhere.</summary>
        public FastSpinButtonScene ButtonScene { get; private set; }

        public bool ResourcesInitialized => ButtonScene != null;

        public bool IsFastSpin => _fastSpinDataProvider.IsFastSpinChosen;

        /// <summary>Makes the button in its holder, once.</summary>
        public async Task InitializeAsync(ContainerNode holder, CancellationToken token)
        {
            _token = token;
            if (ButtonScene != null || holder == null)
            {
                return;
            }
            var scene = await _lazyAssetsCommander.CreateAsync<FastSpinButtonScene>(AssetsName, token, holder)
                        ?? _controlFactory.TryCreateAndInitialize<FastSpinButtonScene>(holder);
            if (scene == null)
            {
                return;
            }
            if (scene.Parent == null)
            {
                holder.AddChild(scene);
            }
            ButtonScene = scene;
            scene.Clicked += OnClicked;
            scene.SetState(IsFastSpin ? FastSpinButtonScene.ActiveState : FastSpinButtonScene.IdleState);
        }

        /// <summary>As the player's click on the active button: fast spins off, the button at rest.</summary>
        public void StopSpinButtonClicked()
        {
            _fastSpinDataProvider.SetFastSpinEnabled(false);
            IdleSpinButton();
            FastSpinChanged?.Invoke(false);
        }

        public void IdleSpinButton()
        {
            ButtonScene?.SetState(FastSpinButtonScene.IdleState);
        }

        public void DisabledButton()
        {
            if (ButtonScene == null)
            {
                return;
            }
            ButtonScene.SpinButtonDisabled = true;
            ButtonScene.SetState(FastSpinButtonScene.DisabledState);
        }

        public void EnabledButton()
        {
            if (ButtonScene == null)
            {
                return;
            }
            ButtonScene.SpinButtonDisabled = false;
            ButtonScene.SetState(IsFastSpin ? FastSpinButtonScene.ActiveState : FastSpinButtonScene.IdleState);
        }

        private async void OnClicked()
        {
            if (ButtonScene.SpinButtonDisabled || _isConfirming)
            {
                return;
            }
            if (IsFastSpin)
            {
                StopSpinButtonClicked();
                return;
            }
            _isConfirming = true;
            try
            {
                if (await _confirmationController.ConfirmAsync(_token))
                {
                    _fastSpinDataProvider.SetFastSpinEnabled(true);
                    ButtonScene?.SetState(FastSpinButtonScene.ActiveState);
                    FastSpinChanged?.Invoke(true);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _isConfirming = false;
            }
        }

        public void Dispose()
        {
            if (ButtonScene != null)
            {
                ButtonScene.Clicked -= OnClicked;
            }
        }
    }
}
