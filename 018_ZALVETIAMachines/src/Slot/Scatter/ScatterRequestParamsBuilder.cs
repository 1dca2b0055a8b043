using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.ServiceFacade;

namespace ZALVETIA.Machines.Slot.Scatter
{
    /// <summary>A scatter selection's request for the machine's sub game: the selection and the total bet played.</summary>
    public class ScatterRequestParamsBuilder
    {
        private readonly GameFeatureManager _betManager;
        private readonly int _subGameId;

        public ScatterRequestParamsBuilder(GameFeatureManager betManager, int subGameId)
        {
            _betManager = betManager;
            _subGameId = subGameId;
        }

        public ScatterRequestParams Build(int selection)
        {
            return new ScatterRequestParams(_subGameId, selection, _betManager.TotalFeatureValue);
        }
    }
}
