/*
 * Supplies the game's initial reels from the start-game response with every expanding-wild id
 * replaced by the RandomLowIcon, so the first screen never shows an expanding wild. All other
 * icons pass through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;
namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaIconEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        private readonly DiamondSantaSlotParameters _parameters;

        public DiamondSantaIconEnumeratorComponent(DiamondSantaSlotParameters parameters)
            : base(null)
        {
            _parameters = parameters;
        }

        protected override List<List<int>> GetInitialReels
        {
            get
            {
                // Builds new nested lists on each read, leaving the response's InitialReels as
                // they were.
                return _responseWrapper.REStartGameResponse.InitialReels
                                       .Select(line => line.Select(icon => icon == _parameters.ExpandengWildId ? _parameters.RandomLowIcon : icon)
                                                           .ToList())
                                       .ToList();
            }
        }
    }
}
