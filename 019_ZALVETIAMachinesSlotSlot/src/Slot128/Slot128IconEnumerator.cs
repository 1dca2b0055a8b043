/*
 * Wraps the default icon enumerator and clamps the ids it yields through IIconEnumerator: ids
 * above 11 become 11, except 20, which is passed through unchanged.
 */
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    public class Slot128IconEnumerator : DefaultIconEnumerator, IIconEnumerator
    {
        private System.Random _random = new System.Random();
        public Slot128IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        {
        }

        /// <summary>
        /// These are explicit interface implementations, so the clamping applies only to calls made
        /// through IIconEnumerator.
        /// </summary>
        int IIconEnumerator.GetNext(int reelIndex, uint entityEnumerationIndex)
        {
            var iconIndex = base.GetNext(reelIndex, entityEnumerationIndex);
            return CorrectIconId(iconIndex);
        }

        int IIconEnumerator.GetInitial(int reelIndex, uint entityEnumerationIndex)
        {
            var iconIndex = base.GetInitial(reelIndex, entityEnumerationIndex);
            return CorrectIconId(iconIndex);
        }

        private int CorrectIconId(int index)
        {
            // For example, 12 and 19 become 11, while 20 and any id up to 11 stay as they are.
            if (index > 11 && index != 20)
            {
                index = 11;
            }

            return index;
        }

    }
}
