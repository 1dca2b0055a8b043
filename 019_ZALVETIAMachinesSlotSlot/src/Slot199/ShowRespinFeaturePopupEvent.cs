/*
 * Holds an Awaiter and an integer feature id, both set once by the constructor and exposed only
 * through read-only properties.
 */
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot199
{
    public class ShowRespinFeaturePopupEvent
    {
        public Awaiter Awaiter { get; }
        public int FeatureId { get; }
        
        public ShowRespinFeaturePopupEvent(Awaiter awaiter, int featureId)
        {
            Awaiter = awaiter;
            FeatureId = featureId;
        }
    }
}
