using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {
    /// <summary>
    /// The reels' icons with those above 11 replaced by a random one from 3 to 10, as the start answer's reels are
    /// (Slot111StartGameResponseProvider): the machine shows none above 11.
    /// </summary>
    internal class Slot111IconEnumerator : DefaultIconEnumerator, IIconEnumerator {
        private readonly System.Random _random = new System.Random();

        public Slot111IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount) {
        }

        int IIconEnumerator.GetNext(int reelIndex, uint enumerationIndex) {
            return CorrectIconId(base.GetNext(reelIndex, enumerationIndex));
        }

        int IIconEnumerator.GetInitial(int reelIndex, uint enumerationIndex) {
            return CorrectIconId(base.GetInitial(reelIndex, enumerationIndex));
        }

        private int CorrectIconId(int index) {
            return index > 11 ? _random.Next(3, 11) : index;
        }
    }
}
