using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components.CommonInterfaces;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>
    /// A slot's random feature: its panel shows the features the responses give and moves on with each spin;
    /// the features a spin triggers (as the detector finds them) are played, one after another, when the reels
    /// have stopped: the panel lands on the feature, its icons go on the reels and the feature starts.
    /// </summary>
    public abstract class RandomFeatureComponent<TFeatureItem> : SlotComponent, IRunnerComponent
        where TFeatureItem : IRandomFeatureItem
    {
        protected readonly RandomFeatureConfig<TFeatureItem> _featureConfig;
        protected readonly IRandomFeatureDetector<TFeatureItem> _featureDetector;
        protected readonly IStateController<TFeatureItem> _stateController;
        protected readonly IRandomFeatureHolderFactory<TFeatureItem> _holderFactory;
        protected readonly List<RandomFeatureTriggerInfo<TFeatureItem>> _currentSpinFeatureResults =
            new List<RandomFeatureTriggerInfo<TFeatureItem>>();

        protected ActionLauncher _actionLauncher;
        protected IRandomFeaturePanel<TFeatureItem> _panel;
        protected Task _panelShiftTask = Task.CompletedTask;
        private IRandomFeatureIconSubstitutor<TFeatureItem> _iconSubstitutor;

        protected RandomFeatureComponent(RandomFeatureConfig<TFeatureItem> config, IRandomFeatureDetector<TFeatureItem> detector,
            IStateController<TFeatureItem> stateController, IRandomFeatureHolderFactory<TFeatureItem> holderFactory)
        {
            _featureConfig = config;
            _featureDetector = detector;
            _stateController = stateController;
            _holderFactory = holderFactory;
        }

        /// <summary>Whether the panel moves on with this spin.</summary>
        protected virtual bool IsShiftAllowed => true;

        protected abstract IRandomFeatureIconSubstitutor<TFeatureItem> GetIconSubstitutor();

        /// <summary>The features the response gives, in the panel's order.</summary>
        protected abstract IList<TFeatureItem> GetFeatureList(SpinResponse response);

        /// <summary>The features that enter the panel with this spin.</summary>
        protected abstract IList<TFeatureItem> GetIncomingFeatures();

        /// <summary>The features the panel shows.</summary>
        protected abstract IList<TFeatureItem> GetVisibleFeatures();

        protected abstract IRandomFeaturePanel<TFeatureItem> CreatePanel();

        public override void Initialize()
        {
            base.Initialize();
            _actionLauncher = new ActionLauncher(MachineEnvironment.Game.FramePulse, MachineEnvironment.CancellationTokenSource);
            _iconSubstitutor = GetIconSubstitutor();
            _panel = CreatePanel();
            UpdateFeatures(StartGameResponse);
            _panel.Initialize(GetVisibleFeatures());
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedEntered += OnMakeRequest;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= OnMakeRequest;
            }

            base.Unsubscribe();
        }

        /// <summary>Takes the features of the response, moves the panel on and finds what the spin triggers.</summary>
        protected virtual void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            if (current == null)
            {
                return;
            }

            if (IsShiftAllowed)
            {
                UpdateFeatures(current);
                _panelShiftTask = _panel.ShiftAsync(GetIncomingFeatures());
            }

            _currentSpinFeatureResults.AddRange(_featureDetector.DetectFeatures(current));
        }

        protected void UpdateFeatures(SpinResponse response)
        {
            _stateController.Update(GetFeatureList(response));
        }

        protected virtual Task SubstituteIconsAsync(RandomFeatureTriggerInfo<TFeatureItem> info,
            IRandomFeatureHolder<TFeatureItem> holder)
        {
            return _iconSubstitutor.SubstituteAsync(info);
        }

        /// <summary>Plays the features the spin triggered; the round goes on when they are done.</summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            if (_currentSpinFeatureResults.Count == 0)
            {
                return;
            }

            var results = _currentSpinFeatureResults.ToList();
            _currentSpinFeatureResults.Clear();
            awaiter.AddRef();
            try
            {
                await _panelShiftTask;
                foreach (var info in results)
                {
                    var holder = await _panel.TriggerAsync(info);
                    await SubstituteIconsAsync(info, holder);
                    await info.Feature.TriggerAsync();
                    _panel.Release(holder);
                }

                await _panel.RefillAsync(GetVisibleFeatures());
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                awaiter.Release();
            }
        }

        public override void Dispose()
        {
            _actionLauncher?.Dispose();
            base.Dispose();
        }
    }
}
