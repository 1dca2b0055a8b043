/*
 * Builds the animation that flies every scatter symbol on the current spin grid at once, with a
 * trail sound. Scatter positions come from the data provider, and each symbol id is mapped to its
 * colour from the icons config. Each per-cell flight is built by the single-scatter controller,
 * and all of them are joined into one parallel interval action.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic
{
    public class Slot409ScatController
    {
        private readonly Slot409SoundController _soundController;
        private readonly Slot409IconsConfig _iconsConfig;
        private readonly Slot409SingleScatController _singleScatController;
        private readonly Slot409ScatDataProvider _scatDataProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public Slot409ScatController(Slot409SoundController soundController,
            Slot409IconsConfig iconsConfig,
            Slot409SingleScatController singleScatController,
            Slot409ScatDataProvider scatDataProvider,
            IResponseProvider<SpinResponse> responseProvider)
        {
            _soundController = soundController;
            _iconsConfig = iconsConfig;
            _singleScatController = singleScatController;
            _scatDataProvider = scatDataProvider;
            _responseProvider = responseProvider;
        }

        public AbstractIntervalAction GetFlyAction()
        {
            IList<IconIndex> icons = _scatDataProvider.GetIcons();

            if (icons.IsNullOrEmpty())
            {
                // With no scatters, a zero-length empty action is returned, so no sound plays and
                // callers can still sequence the result.
                return new EmptyIntervalAction(0);
            }

            var actions = new List<AbstractIntervalAction>();

            Dictionary<int, string> reverseLookup = CreateReverseLookup(_iconsConfig.ScatIconsByColor);

            // The sound step is a member of the parallel set, so it starts together with the
            // flights.
            actions.Add(new FuncIntervalAction(_soundController.PlayTrailSound, true));

            foreach (IconIndex iconIndex in icons)
            {
                // Reel and line become a flat position through the current spin response's view
                // reels. A DrawableIndex missing from the lookup throws KeyNotFoundException.
                actions.Add(_singleScatController.GetFlyAction(_responseProvider.Current.ViewReels.GetPosition(iconIndex.Reel, iconIndex.Line),
                    reverseLookup[iconIndex.DrawableIndex]));
            }

            return new ParallelInterval(actions);
        }

        /// <summary>
        /// Inverts colour-to-ids into id-to-colour; for example, {red: [1, 2], blue: [3]} becomes
        /// {1: red, 2: red, 3: blue}. An id listed under two colours keeps the one enumerated last.
        /// </summary>
        private static Dictionary<int, string> CreateReverseLookup(
            IDictionary<string, IList<int>> scatIconsByColor)
        {
            var reverseLookup = new Dictionary<int, string>();

            foreach (KeyValuePair<string, IList<int>> kvp in scatIconsByColor)
            {
                string color = kvp.Key;
                foreach (int scatId in kvp.Value)
                {
                    reverseLookup[scatId] = color;
                }
            }

            return reverseLookup;
        }
    }
}
