/*
 * Extends the shared parametric landing component with one extra animator parameter: a predicate
 * that decides whether a landed coin or scatter counts on its cell engine. The base builds the
 * parameter array as usual. This class copies it and appends IsCellLanding last, after iconsIds,
 * in the same place as the isCellLanding argument of Slot417ParametricLandingAnimator's longer
 * constructor. Each call to the predicate asks the award zone data provider for the active landing
 * positions at that moment, so the answer follows the current spin's award zone and is not fixed
 * when the component is built.
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Landing
{
    /// <summary>
    /// 417's landing of its coins and scatters on its cell engines: the parametric landing,
    /// only on the cells the spin's award zone holds (a coin on its active coins' cells, a scatter on its scatters'),
    /// as its landing controller dims those landed out of them.
    /// </summary>
    public class Slot417ParametricLandingAnimationComponent : ParametricLandingAnimationComponent<Slot417ParametricLandingAnimator>
    {
        private readonly AwardZoneDataProvider _awardZoneDataProvider;
        private readonly Slot417MainConfig _mainConfig;

        public Slot417ParametricLandingAnimationComponent(IConditionProvider conditionProvider, ISlotSceneProvider sceneProvider,
            IAwardZoneController awardZoneController, AwardZoneDataProvider awardZoneDataProvider, Slot417MainConfig mainConfig,
            ISlotSharedDataStorage sharedDataStorage, IEnumerable<int> engineIndices, bool playLandingAfterStopPressed,
            int numberOfSymbols, int[] numberOfSymbolsInColumns, params int[] iconsIds)
            : base(engineIndices, playLandingAfterStopPressed, numberOfSymbols, numberOfSymbolsInColumns, iconsIds)
        {
            _awardZoneDataProvider = awardZoneDataProvider;
            _mainConfig = mainConfig;
        }

        protected override object[] GetParameters(ReelsEngine.ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, GameComponent soundsScene, IIconModel iconModel,
            bool playLandingAfterStopPressed, int[] iconsIds)
        {
            // The base array is copied into a list so one item can be appended without changing
            // the base's order.
            var parameters = new List<object>(base.GetParameters(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, soundsScene,
                iconModel, playLandingAfterStopPressed, iconsIds));
            // The cast turns the method group into a delegate of exactly Func<int, int, bool>, the
            // type of the animator's isCellLanding argument.
            parameters.Add((Func<int, int, bool>)IsCellLanding);
            return parameters.ToArray();
        }

        private bool IsCellLanding(int engineIndex, int icon)
        {
            // Any icon outside the config's coin icons is checked against scatter positions. For
            // example, a coin icon on engine 3 lands only if 3 is among the active coin positions.
            var cells = _mainConfig.Icons.CoinIcons.Contains(icon)
                ? _awardZoneDataProvider.GetActiveLandingCoinsPositions()
                : _awardZoneDataProvider.GetActiveLandingScatPositions();
            // Null positions mean no cell lands.
            return cells != null && cells.Contains(engineIndex);
        }
    }
}
