/*
 * At startup, shows the wheel screen at once when the start-game response routes to the wheel. The
 * check runs only after the base InitializeAsync completes. The show call does not wait for the
 * animation to finish.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.UI;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;

public class Slot421WheelShowComponent : SlotComponent
{
    private readonly Slot421WheelScreenUiControl _wheelScreenUiController;
    private readonly IResponseProvider<Slot421MaasStartGameModel> _responseProvider;
    
    public Slot421WheelShowComponent(Slot421WheelScreenUiControl wheelScreenUiController, IResponseProvider<Slot421MaasStartGameModel> responseProvider)
    {
        _wheelScreenUiController = wheelScreenUiController;
        _responseProvider = responseProvider;
    }

    public override async Task InitializeAsync(CancellationToken token)
    {
        await base.InitializeAsync(token);

        // A missing response, or any route other than "wheel", leaves the wheel hidden.
        if (_responseProvider.Current?.NextRoute == "wheel")
        {
            _wheelScreenUiController.ShowWheel();
        }
    }
}
