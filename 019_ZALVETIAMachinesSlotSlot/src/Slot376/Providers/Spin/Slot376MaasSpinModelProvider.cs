using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Providers.Spin
{
    /// <summary>Slot376's spin models among the spin models kept (424's): a free spin's, read as 424's, is none.</summary>
    public class Slot376MaasSpinModelProvider : IResponseProvider<Slot376MaasSpinModel>
    {
        private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;

        public Slot376MaasSpinModelProvider(IResponseProvider<Slot424MaasSpinModel> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public Slot376MaasSpinModel Current => _responseProvider.Current as Slot376MaasSpinModel;

        public Slot376MaasSpinModel Previous => _responseProvider.Previous as Slot376MaasSpinModel;
    }
}
