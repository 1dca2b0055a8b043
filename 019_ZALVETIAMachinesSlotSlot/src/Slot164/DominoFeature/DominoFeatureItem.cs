using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    /// <summary>
    /// The domino feature's value in a spin's features (trigger "DOMINO_FEATURE"): the path's dominoes so far (ids of
    /// the shared storage's dominoes; the last ones are the spin's new ones) and the dominoes the spin generated, those
    /// not on the path shown without flying (the feature component is its only reader).
    /// </summary>
    public class DominoFeatureItem
    {
        public List<int> dominoPath;

        public List<int> generatedValues;
    }
}
