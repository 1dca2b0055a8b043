using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>
    /// The denomination feature's bet tiers, lowest first as they are added, and the tier the bet stands in.
    /// </summary>
    internal class Slot213DenominationModel
    {
        private readonly List<Slot213BetDenominationModel> _bets = new List<Slot213BetDenominationModel>();

        /// <summary>The tier the bet stands in; null until a value sets it.</summary>
        public Slot213BetDenominationModel Current { get; private set; }

        /// <summary>The highest tier; null while there is none.</summary>
        public Slot213BetDenominationModel MaxBetDenominationModel => _bets.LastOrDefault();

        public void AddBet(Slot213BetDenominationModel bet)
        {
            _bets.Add(bet);
        }

        /// <summary>The tier whose values hold the bet value.</summary>
        public bool TryGetBetDenominationModel(double value, out Slot213BetDenominationModel model)
        {
            model = _bets.FirstOrDefault(b => b.MinValue <= value && value <= b.MaxValue);
            return model != null;
        }

        /// <summary>The tier that holds the value becomes the current one; a value out of every tier changes nothing.</summary>
        public void SetCurrentDenominationByValue(double value)
        {
            if (TryGetBetDenominationModel(value, out var model))
            {
                Current = model;
            }
        }

        /// <summary>The next tier up becomes the current one; false where the current one is the highest (or none is set).</summary>
        public bool TryIncrease()
        {
            var index = _bets.IndexOf(Current);
            if (index < 0 || index + 1 >= _bets.Count)
            {
                return false;
            }
            Current = _bets[index + 1];
            return true;
        }
    }
}
