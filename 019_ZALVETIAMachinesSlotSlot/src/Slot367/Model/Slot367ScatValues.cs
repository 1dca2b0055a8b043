using System.Collections.Generic;
using Evtero;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Model
{
    /// <summary>The coins on the re-spins' board, each with its prizes by the lions' sides.</summary>
    public class Slot367ScatValues
    {
        public Slot367ScatValues(List<Slot367ScatValue> scatIconsValues)
        {
            ScatIconsValues = scatIconsValues;
        }

        public List<Slot367ScatValue> ScatIconsValues { get; }
    }

    /// <summary>A coin: its cell and its prize for each side.</summary>
    public class Slot367ScatValue
    {
        public Slot367ScatValue(Dictionary<Slot367ScatPrizeSide, long> prizesByScatSide, Point position)
        {
            PrizesByScatSide = prizesByScatSide;
            Position = position;
        }

        public Dictionary<Slot367ScatPrizeSide, long> PrizesByScatSide { get; }

        public Point Position { get; }
    }
}
