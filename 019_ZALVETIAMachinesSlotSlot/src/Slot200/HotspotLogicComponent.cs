/*
 * Drives the two hotspots on the middle row of reels 1 and 3 of the regular engine, playing sounds
 * and spot animations when icons from a configured set land there.
 * Handle(HighlightIconsInHotspotsEvent) fills that set, and OnReelStoped checks reel 1 first and
 * then reel 3. The second spot counts only when the first one hit and both show the same icon,
 * which sets _shouldHighlightBoth for Run to play the joint win highlight. Start hides both spots
 * and clears the flag, and slot acceleration resets both hit flags for the next spin. Hotspot
 * checks are skipped entirely while free spins or re-spins are active.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot200.Quests;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class HotspotLogicComponent : ListenerSlotComponent, IListener<HighlightIconsInHotspotsEvent>,
                                                                  IListener<Start>,
                                                                  IListener<End>,
                                                                  IRunnerComponent
    {
        /// <summary>
        /// Row index into each reel column of ViewReels; the spots sit on this row of reels 1 and
        /// 3.
        /// </summary>
        private const int HotspotsLineIndex = 1;
        private const int FirstHotspotReelIndex = 1;
        private const int SecondHotspotReelIndex = 3;

        private readonly IHotspotAnimation _animator;
        private readonly int _diceIconId;

        /// <summary>
        /// Holds the dice id followed by the icons from the last highlight event; while it is
        /// empty, IsSpotOnReelHit returns false, so no hotspot can hit.
        /// </summary>
        private List<int> _hotspotIconsIds;
        /// <summary>
        /// Set when reel 1 lands a hotspot icon, and required before reel 3 is examined; cleared on
        /// slot acceleration.
        /// </summary>
        private bool _isFirstHotspotHit;
        /// <summary>
        /// Set only when both spots show the same hotspot icon; read by Run and OnSlotsAccelerated,
        /// and cleared on Start and on acceleration.
        /// </summary>
        private bool _shouldHighlightBoth;

        public HotspotLogicComponent(IHotspotAnimation animator, int diceIconId)
        {
            _hotspotIconsIds = new List<int>();
            _animator = animator;
            _diceIconId = diceIconId;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the machine environment is a
        /// MultiEngineMachineEnvironment.
        /// </summary>
        private ReelEngine MainEngine => ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines[Slot200Constants.RegularEngineIndex];

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.FreeSpinRecovery.ParamedEntered += OnFreeSpinRecovery;
            MainEngine.ReelStoped += OnReelStoped;
            MainEngine.SlotsAccelerated += OnSlotsAccelerated;
        }

        private void OnFreeSpinRecovery(SpinResponse current, SpinResponse previous)
        {
            _animator.HideBoth();
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= OnFreeSpinRecovery;
            }
            MainEngine.ReelStoped -= OnReelStoped;
            MainEngine.SlotsAccelerated -= OnSlotsAccelerated;
            base.Unsubscribe();
        }

        /// <summary>
        /// AddRef holds the runner's awaiter until both animations finish and Release is called;
        /// without a double hit, the method returns without touching the awaiter.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            if (_shouldHighlightBoth)
            {
                awaiter.AddRef();
                await _animator.HighlightBothAsync();
                // Both win-icon animations start together and are awaited as one task.
                await Task.WhenAll(_animator.WinIcon(FirstHotspotReelIndex, HotspotsLineIndex), _animator.WinIcon(SecondHotspotReelIndex, HotspotsLineIndex));

                awaiter.Release();
            }
        }

        private void OnSlotsAccelerated()
        {
            if (_shouldHighlightBoth)
            {
                // Freezes a joint highlight left over from the previous spin before the flags are
                // cleared below.
                _animator.MakeBothStatic();

            }
            // Outside free spins and re-spins, both spots are moved back to their top positions
            // for the new spin.
            if (!IsFreeSpinsOn && !IsReSpinsOn)
            {
                _animator.PutLeftTop();
                _animator.PutRightTop();
            }

            _isFirstHotspotHit = false;
            _shouldHighlightBoth = false;
        }

        /// <summary>
        /// PreviousResponse may be null; the ?. then yields null, the lifted comparison is false,
        /// and only CurrentResponse decides.
        /// </summary>
        private bool IsReSpinsOn => CurrentResponse.ReSpinCount > 0 || PreviousResponse?.ReSpinCount > 0;
        private bool IsFreeSpinsOn => CurrentResponse.FreeSpins.Count > 0 || PreviousResponse?.FreeSpins.Count > 0;

        public void Handle(HighlightIconsInHotspotsEvent message)
        {
            _hotspotIconsIds.Clear();
            // The dice id always goes first, so the dice counts as a hotspot icon whatever the
            // event carries.
            _hotspotIconsIds.Add(_diceIconId);
            _hotspotIconsIds.AddRange(message.IcondIds);
        }

        public void Handle(Start message)
        {
            _shouldHighlightBoth = false;
            _animator.HideBoth();
        }

        public void Handle(End message)
        {
            _animator.ResetSpots();
        }

        private bool IsSpotOnReelHit(int reelIndex)
        {
            // ViewReels is indexed [reel][row], so this reads the icon on the hotspot row of the
            // given reel.
            int iconId = CurrentResponse.ViewReels[reelIndex][HotspotsLineIndex];
            return _hotspotIconsIds.Contains(iconId);
        }

        private void OnReelStoped(int reelIndex)
        {
            if (IsReSpinsOn || IsFreeSpinsOn) { return; }
            if (reelIndex == FirstHotspotReelIndex && IsSpotOnReelHit(FirstHotspotReelIndex))
            {
                _isFirstHotspotHit = true;
                int iconId = CurrentResponse.ViewReels[FirstHotspotReelIndex][HotspotsLineIndex];

                // Only a dice on the first spot moves the left spot to the bottom; other icons
                // just land.
                if (iconId == _diceIconId)
                {
                    _animator.PutLeftBottom();
                }

                PlayLandSound($"icon_landing_{iconId}_sound");
                _animator.LandFirstSpot();
                _animator.LandIcon(FirstHotspotReelIndex, HotspotsLineIndex);
            }
            else if (reelIndex == SecondHotspotReelIndex && _isFirstHotspotHit && IsSpotOnReelHit(SecondHotspotReelIndex) && CurrentResponse.ViewReels[FirstHotspotReelIndex][HotspotsLineIndex] == CurrentResponse.ViewReels[SecondHotspotReelIndex][HotspotsLineIndex])
            {
                // Example: reel 1 shows icon 7 on row 1 and 7 is in the set, then reel 3 also
                // shows 7, so this branch runs; if reel 3 shows a different hotspot icon, nothing
                // happens.
                _shouldHighlightBoth = true;
                var iconId = CurrentResponse.ViewReels[FirstHotspotReelIndex][HotspotsLineIndex];

                bool isDice = iconId == _diceIconId;
                // Passing true stops the sound before playing it, so the landing sound restarts
                // rather than overlapping.
                PlayLandSound($"icon_landing_{CurrentResponse.ViewReels[FirstHotspotReelIndex][HotspotsLineIndex]}_sound", true);
                
                if (isDice)
                {
                    _animator.PutRightBottom();
                    PlayLandSound($"icon_13_sound");
                }
                _animator.LandSecondSpot();
                _animator.LandIcon(SecondHotspotReelIndex, HotspotsLineIndex);
            }
        }

        /// <summary>
        /// Looks the sound up by id on every call; when stop is true, it halts the sound before
        /// playing so playback starts over.
        /// </summary>
        private void PlayLandSound(string name, bool stop = false)
        {
            var sound = MachineEnvironment.SoundsScene.FindById(name).ToSoundWrapper();
            if (stop)
            {
                sound.Stop();
            }
            sound.Play();
        }
    }
}
