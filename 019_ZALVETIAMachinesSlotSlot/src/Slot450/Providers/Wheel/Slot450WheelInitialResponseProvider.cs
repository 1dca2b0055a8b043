/*
 * Copies the view reels of the current spin response into InitialViewReels when
 * SaveInitialResponse is called, and keeps them until the next call; with no current response it
 * stores null.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel
{
    public class Slot450WheelInitialResponseProvider
    {
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        
        public List<List<int>> InitialViewReels { get; private set; }
        
        public Slot450WheelInitialResponseProvider(IResponseProvider<Slot450MaasSpinModel> responseProvider)
        {
            _responseProvider = responseProvider;
        }
        
        public void SaveInitialResponse()
        {
            InitialViewReels = _responseProvider.Current?.ViewReels;
        }
    }
}
