using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    interface ISecretSymbolSlotParameters
    {
		/// <summary>
        /// Value of the secret symbol from slot config
        /// </summary>
        int SecretIconId { get; }
		/// <summary>
        /// Icon id value in icon set which is used in substituting action
        /// </summary>
        int SecretIconsEntry { get; }
		/// <summary>
        /// Icons count before secret symbol substituting icon
        /// </summary>
        int SecretIconsOffset { get; }
        /// <summary>
        /// Time before substituting uncovered symbol
        /// </summary>
        float SubstituteDelay { get; }
        /// <summary>
        /// Maps a secret symbol value to the icon id shown once it is uncovered.
        /// </summary>
        Func<int, int> SecretToIcon { get; }
    }
}
