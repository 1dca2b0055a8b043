using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot377.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Providers.Spin
{
    /// <summary>
    /// Slot377's spin answers (its module registers this for 411's cash icons' worker): 417's spin route's answers, whose
    /// module the machine's is, in 377's model.
    /// </summary>
    public class Slot377MaasSpinResponseProvider : IResponseProvider<Slot377MaasSpinModel>
    {
        private readonly IResponseProvider<Slot417MaasSpinModel> _spinResponseProvider;

        public Slot377MaasSpinResponseProvider(IResponseProvider<Slot417MaasSpinModel> spinResponseProvider)
        {
            _spinResponseProvider = spinResponseProvider;
        }

        public Slot377MaasSpinModel Current => Convert(_spinResponseProvider.Current);

        public Slot377MaasSpinModel Previous => Convert(_spinResponseProvider.Previous);

        private static Slot377MaasSpinModel Convert(Slot417MaasSpinModel spin)
        {
            return spin == null
                ? null
                : new Slot377MaasSpinModel
                {
                    CurrentFreeSpinCount = spin.CurrentFreeSpinCount,
                    TotalFreeSpinCount = spin.TotalFreeSpinCount,
                    WinAmount = spin.WinAmount
                };
        }
    }
}
