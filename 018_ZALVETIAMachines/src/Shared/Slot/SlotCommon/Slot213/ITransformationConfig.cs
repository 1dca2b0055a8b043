using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213
{
    /// <summary>A slot's icon transformations: the icon each transforming icon turns into, and its kind of transformation.</summary>
    internal interface ITransformationConfig
    {
        IReadOnlyDictionary<int, int> TransformationIconsMapping { get; }

        IReadOnlyDictionary<int, int> TransformationIconsTypeMapping { get; }
    }
}
