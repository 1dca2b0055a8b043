/*
 * Drives a jackpot panel for a machine whose reels are split across several reel engines. It
 * subscribes a reel-stop handler per engine, which starts landing animations on jackpot icons of
 * anticipated reels; IEngineHelper turns engine-local reels into response reel indices. When
 * jackpot entities are collected, response positions are mapped back to engine entities. Game init
 * restores progressive states and panel animations, and free spins switch the panel between dimmed
 * and unhighlighted states. ProcessEnvironment must run before Subscribe, because it allocates the
 * engine and handler arrays.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Slot.Components.JackpotComponent;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot141.Engine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Entities;
using Evtero.Ext;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot
{
    internal class Slot141MultiEngineJackpotPanelComponent : BaseJackpotPanelComponent
    {
        private ReelsEngine.ReelEngine[] _reelEngines;
        /// <summary>
        /// Holds one handler per engine, kept so that Unsubscribe can detach the same delegate
        /// instances.
        /// </summary>
        private Action<int>[] _actions;

        private readonly IMultiIconsJackpotPanelHelper _jackpotHelper;
        private readonly IEngineHelper _engineHelper;

        public Slot141MultiEngineJackpotPanelComponent(JackpotConfig config, IMultiIconsJackpotPanelHelper helper, IEngineHelper engineHelper)
            : base(helper)
        {
            _jackpotHelper = helper;
            _engineHelper = engineHelper;
            // Landing calculation uses the configured maximum number of jackpots on the reels, the
            // helper's jackpot icon ids, and the minimum icon count needed to win.
            _landingCalculator = new LandingCalculator(config.MaxJackpotsOnReels, _jackpotHelper.JackpotIconIds, config.JackpotMinimumIconsToWin);
        }

        public override void Load(SlotCommon.LoadContext context)
        {
            base.Load(context);
            // Also loads using the first jackpot icon id, so JackpotIconIds must not be empty.
            base.Load(_jackpotHelper.JackpotIconIds[0]);
        }

        public override void ProcessEnvironment()
        {
            var multiEngineMachineEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _reelEngines = multiEngineMachineEnvironment.MultiReelEngines.ReelEngines.ToArray();
            _actions = new Action<int>[_reelEngines.Length];
        }

        public override void Subscribe()
        {
            base.Subscribe();

            for (int i = 0; i < _reelEngines.Length; i++)
            {
                // Copies the loop variable so that each lambda captures its own engine index.
                int engineIndex = i;
                _actions[i] = reelIndex => { OnReelStopped(engineIndex, reelIndex); };
                _reelEngines[i].ReelStoped += _actions[i];
            }

            GameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;
            GameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
        }

        public override void Unsubscribe()
        {
            // These guards let Unsubscribe run before Subscribe or ProcessEnvironment without null
            // dereferences.
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
                GameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
            }

            if (_reelEngines != null)
            {
                for (int i = 0; i < _reelEngines.Length; i++)
                {
                    _reelEngines[i].ReelStoped -= _actions[i];
                }
            }

            base.Unsubscribe();
        }

        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            _jackpotIconsWinAnimationTime = GetIconsWinAnimationTime();

            ParseProgressiveStates(current, true);
            UpdateJackpots(false);

            // When the game resumes with pending free spins, the panel enters its free-spin state
            // before the animations start.
            if (current.FreeSpins.Count > 0)
            {
                OnFreeSpinsStart();
            }

            StartJackpotPanelAnimations(false);
        }

        protected virtual int GetIconsWinAnimationTime()
        {
            // Takes the duration of the first jackpot icon's "anim" action in milliseconds and
            // adds 500. For example, a 1200 ms animation gives 1700.
            return (int)MachineEnvironment.IconModel.Icon(_jackpotHelper.JackpotIconIds[0])
                            .GetActions()["anim"]
                            .DurationInMilliseconds + 500;
        }

        protected override bool IsJackpotActive(int freeSpinModeId)
        {
            // Jackpots count as active whenever free spins are off, and the mode id is ignored.
            return !_isFreeSpins;
        }

        private void OnReelStopped(int engineIndex, int reelIndex)
        {
            // Does nothing when the user stopped the reels or when there is no response yet.
            if (_isStoppedByUser || GameStateMachine.Stop.CurrentResponse == null)
            {
                return;
            }

            var viewReels = GameStateMachine.Stop.CurrentResponse.ViewReels;

            int responseReelIndex = _engineHelper.GetResponseReelIndex(engineIndex, reelIndex);

            // On a reel that is not anticipated but still holds a jackpot icon, the repeated
            // animation on already landed icons is stopped. Otherwise the method just returns.
            if (!IsReelAnticipated(responseReelIndex))
            {
                if (_helper.IsJackpotIconOnReel(viewReels, responseReelIndex))
                {
                    StopAnimation(_anticipatedEntities, "repeated");
                }

                return;
            }

            StartLandingAnimationJackpotIcons(engineIndex, reelIndex, viewReels);
        }

        private void StartLandingAnimationJackpotIcons(int engineIndex, int reelIndex, System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels)
        {
            bool isStarted = false;
            // Response reels are global, so the engine-local reel is converted first. The entity
            // lookup below uses the local reel.
            var reel = viewReels[_engineHelper.GetResponseReelIndex(engineIndex, reelIndex)];
            for (int i = 0; i < reel.Count; i++)
            {
                if (_helper.IsJackpotIcon(reel[i]))
                {
                    Entity entity = _reelEngines[engineIndex].GetForceStopedEntity(reelIndex, i);
                    if (entity != null)
                    {
                        _reelEngines[engineIndex].StartAnimation(entity, "repeated");
                        _anticipatedEntities.Add(new JackpotEntity { EngineIndex = engineIndex, Entity = entity });
                    }

                    // This is set even when no entity is found, so the anticipation sound plays
                    // for any jackpot icon in the response reel.
                    isStarted = true;
                }
            }

            // Sounds are indexed by engine-local reel, so equal local indices on different engines
            // use the same sound. Stopping it first restarts it.
            if (isStarted && _anticipationSounds[reelIndex] != null)
            {
                _anticipationSounds[reelIndex].Stop();
                _anticipationSounds[reelIndex].Play();
            }
        }

        protected override System.Collections.Generic.IList<JackpotEntity> GetJackpotEntities(System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels, int jackpotId)
        {
            var jackpotEntities = new System.Collections.Generic.List<JackpotEntity>();

            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    if (_helper.IsJackpotIcon(viewReels[i][j]))
                    {
                        // Each global column i is split into an engine and a local reel to find
                        // the stopped entity.
                        int engineIndex = _engineHelper.GetEngineIndex(i);
                        int reelIndex = _engineHelper.GetReelIndex(i);
                        Entity entity = _reelEngines[engineIndex].GetStopedEntity(reelIndex, j);
                        if (entity != null)
                        {
                            jackpotEntities.Add(new JackpotEntity { EngineIndex = engineIndex, Entity = entity });
                        }
                    }
                }
            }

            return jackpotEntities;
        }

        protected override void StartAnimation(System.Collections.Generic.IList<JackpotEntity> entities, string animation)
        {
            entities.ForEach(entity => _reelEngines[entity.EngineIndex].StartAnimation(entity.Entity, animation));
        }

        protected override void StopAnimation(System.Collections.Generic.IList<JackpotEntity> entities, string animation)
        {
            entities.ForEach(entity => _reelEngines[entity.EngineIndex].StopAnimation(entity.Entity, animation));
        }

        protected override void SwitchPanelVisibility(int freeSpinsModeId)
        {
            // Mode 1 leaves the panel as it is. Other modes dim the items during free spins and
            // remove the highlights otherwise.
            if (freeSpinsModeId == 1)
            {
                return;
            }

            if (_isFreeSpins)
            {
                DimItems();
            }
            else
            {
                StopHighlightItems();
            }
        }

        protected override async System.Threading.Tasks.Task ShowPopupAsync(Slot134JackpotItem item)
        {
            // The popup is disposed once ShowAsync completes, including when it throws.
            using (var popup = new Slot141JackpotPopup(MachineEnvironment))
            {
                popup.Init(item.DoubloonCount, item.WinAmount);
                await _slotPopupController.ShowAsync(popup);
            }
        }
    }
}
