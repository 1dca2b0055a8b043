/*
 * Takes a snapshot of the current spin response's view reels and belt awards when
 * SaveInitialResponse is called. Before that call, both properties are null.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;

public class WheelInitialResponseProvider
{
    private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;

    public List<List<int>>? InitialViewReels { get; private set; }
    public List<Slot421PrizeModel>? InitialBeltAwards { get; private set; }

    public WheelInitialResponseProvider(IResponseProvider<Slot421MaasSpinModel> responseProvider)
    {
        _responseProvider = responseProvider;
    }
    
    public void SaveInitialResponse()
    {
        InitialViewReels = _responseProvider.Current?.ViewReels;
        // A missing response or null belt awards are stored as an empty list, so InitialBeltAwards
        // is never null after saving, while InitialViewReels may still be null.
        InitialBeltAwards = _responseProvider.Current?.BeltAwards ?? new List<Slot421PrizeModel>();
    }
}
