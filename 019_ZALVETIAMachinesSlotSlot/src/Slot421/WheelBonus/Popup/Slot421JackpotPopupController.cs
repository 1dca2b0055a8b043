/*
 * Queues and shows the jackpot popup after a wheel spin lands on a jackpot. AddJackpotPopupAsync
 * reads the won jackpot id from the wheel data provider and stops early unless the id is one of
 * the configured mapping values. It then works out the amount, puts a popup DTO on the shared
 * queue and, for the social jackpot, plays that win first. Only after that does it ask the popup
 * controller to show the popup. The amount comes from the jackpot panel data for named jackpots
 * and from the current spin response for the social jackpot.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

public class Slot421JackpotPopupController
{
    private readonly IJackpotPopupController _jackpotPopupController;
    private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
    private readonly IJackpotTypeToIdMappingConfig _typeToIdMappingConfig;
    private readonly IJackpotPanelDataProvider _panelDataProvider;
    private readonly ISlot421WheelDataProvider _wheelDataProvider;
    private readonly ISocialJackpotItemController _socialJackpotController;
    private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
    
    public Slot421JackpotPopupController(
        IJackpotPopupController jackpotPopupController,
        JackpotPopupDataQueue jackpotPopupDataQueue,
        IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
        IJackpotPanelDataProvider panelDataProvider,
        ISlot421WheelDataProvider wheelDataProvider,
        ISocialJackpotItemController socialJackpotController,
        IResponseProvider<Slot421MaasSpinModel> responseProvider)
    {
        _jackpotPopupController = jackpotPopupController;
        _jackpotPopupDataQueue = jackpotPopupDataQueue;
        _typeToIdMappingConfig = typeToIdMappingConfig;
        _panelDataProvider = panelDataProvider;
        _wheelDataProvider = wheelDataProvider;
        _socialJackpotController = socialJackpotController;
        _responseProvider = responseProvider;
    }

    public async Task AddJackpotPopupAsync(CancellationToken token, int multiplier = 1)
    {
        var wonJackpotId = _wheelDataProvider.GetWonJackpotId();

        // Ids that are not in the type-to-id mapping queue nothing and show no popup.
        if (!_typeToIdMappingConfig.TypeToIdMapping.Values.Contains(wonJackpotId))
        {
            return;
        }

        var jackpotValue = GetJackpotValue(wonJackpotId, multiplier);
        
        JackpotPopupDto jackpotPopupDto = new(wonJackpotId, multiplier, jackpotValue);
        // The DTO must be queued before ShowPopupAsync, which shows what is waiting in the queue.
        _jackpotPopupDataQueue.Put(jackpotPopupDto);

        if (GetNamedJackpotType(wonJackpotId) == NamedJackpot.SocialJackpot)
        {
            // The social jackpot win animation is awaited to its end, so the popup appears only
            // after it.
            await _socialJackpotController.PlayCurrentWinAsync(jackpotValue, token);
        }
        
        await _jackpotPopupController.ShowPopupAsync(token);
    }
    
    /// <summary>
    /// Named jackpots scale the panel amount by the multiplier: an amount of 5000 with a multiplier
    /// of 3 gives 15000. The social jackpot value is taken from the current spin response and is
    /// not multiplied. If that response has no social jackpot data, the value is 0.
    /// </summary>
    private long GetJackpotValue(int jackpotId, int multiplier = 1)
    {
        var jackpotType = GetNamedJackpotType(jackpotId);
        
        if (jackpotType != NamedJackpot.SocialJackpot)
        {
            return _panelDataProvider.GetDataForType(jackpotType).Amount * multiplier;
        }

        var jackpotData = _responseProvider.Current!.SocialJackpot;

        if (jackpotData != null)
        {
            return jackpotData.JackpotWin;
        }

        return 0;
    }
    
    
    /// <summary>
    /// Reverse lookup from id to jackpot type, taking the first pair whose value matches. If
    /// several types share an id, the first one wins. If no pair matches, the Key of the default
    /// pair is returned, which is the default NamedJackpot value.
    /// </summary>
    private NamedJackpot GetNamedJackpotType(int jackpotId)
    {
        return _typeToIdMappingConfig.TypeToIdMapping
            .FirstOrDefault(p => p.Value == jackpotId).Key;
    }
}
